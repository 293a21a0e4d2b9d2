/*
 * Shows the license agreement and starts the installation once it is accepted. On load it reads a
 * language id from the 32-bit view of the local machine registry, reduces it to a neutral culture
 * and puts either an add-on package's HTML EULA, converted to RTF, or a local RTF file into
 * Conditions. Accepting the license enables Next. Next then either installs the add-on package or
 * runs the facade's advertisement step and component execution on a background task. For add-on
 * packages the AddOnViewModel's wait handle is set after a successful install and on Back and
 * Cancel.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using System.Windows.Forms;

using Microsoft.Win32;

using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace JaldeMex.Installer.ViewModels
{
    public class EulaViewModel : StateViewModel
    {
        private string _conditions;
        private RelayCommand _viewLoaded;
        private bool _acceptedLicense;
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        private readonly IFileSystemManager _fileSystemManager;
        private bool _isBusy;

        public EulaViewModel(IFacade facade, IPopUp popUp, IFileSystemManager fileSystemManager)
        {
            _facade = facade;
            _popUp = popUp;
            _fileSystemManager = fileSystemManager;
            // The regular EULA path is the default; the add-on path is taken only when
            // IsCdsPackage is set to true from outside.
            IsCdsPackage = false;
        }

        public RelayCommand ViewLoaded
        {
            get => _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded));
            set => _viewLoaded = value;
        }

        public bool IsCdsPackage { get; set; }

        public string CdsPackageLabel { get; set; }

        internal void UserControlLoaded()
        {
            ShowNavigationView = true;
            // Acceptance is cleared on every load, so the license has to be accepted again each
            // time the view appears.
            EnableNextBtn = false;
            AcceptedLicense = false;
            NextBtnContent = SharedStrings.StartInstallation;

            try
            {
                var languageRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .OpenSubKey(@"Software\JaldeMex\DaldeVan");

                // A missing key or an empty SCM_Language value falls back to 9; a non-numeric
                // value throws, which is caught below and only logged.
                var lcid = languageRegistryKey != null
                    ? !string.IsNullOrEmpty(languageRegistryKey.GetValue("SCM_Language")?.ToString()) ? Convert.ToInt32(languageRegistryKey.GetValue("SCM_Language").ToString()) : 9
                    : 9;

                var worker = new CultureInfo(lcid);

                // Walks up to the neutral culture, stopping below the invariant culture whose name
                // is empty: de-DE becomes de.
                while (!string.IsNullOrEmpty(worker.Parent.Name))
                {
                    worker = worker.Parent;
                }

                if (IsCdsPackage)
                {
                    var cdsPackageDirectory = _facade.ExtractCdsPackageFromPackageRepositoryToTempDirectory(CdsPackageLabel) + @"\Html";
                    var directoryInfo = _fileSystemManager.DirectoryInfo(cdsPackageDirectory);
                    // For the neutral culture de the pattern is *_de.*, and the first matching
                    // file is used.
                    var pattern = "*_" + worker.Name + ".*";
                    var fileInfos = _fileSystemManager.GetFiles(directoryInfo, pattern);

                    if (fileInfos.Length == 0)
                    {
                        // This exception is caught below and only logged, so Conditions is left
                        // unchanged.
                        throw new Exception(EulaStrings.NoEulaAvailableForCoDeSysPackage + CdsPackageLabel + " " + worker.Name);
                    }

                    string eula;

                    using (var streamReader = new StreamReader(new FileStream(fileInfos[0].FullName, FileMode.Open, FileAccess.Read), Encoding.UTF8))
                    {
                        eula = streamReader.ReadToEnd();
                    }

                    // The HTML is rendered in a WebBrowser, selected and copied through the
                    // clipboard, then pasted into a RichTextBox to obtain RTF text.
                    var wb = new WebBrowser();
                    wb.Navigate("about:blank");
                    wb.Document?.Write(eula);
                    wb.Document?.ExecCommand("SelectAll", false, null);
                    wb.Document?.ExecCommand("Copy", false, null);
                    var textControl = new RichTextBox();
                    textControl.SelectAll();
                    textControl.Paste();
                    Conditions = textControl.Rtf;
                }
                else
                {
                    // For de this looks for EULA.de.rtf beside the calling assembly and falls back
                    // to EULA.EN.rtf when it is missing.
                    var todir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + @"\Release Documents\EULA\EULA." + worker.Name + ".rtf";
                    if (!File.Exists(todir))
                    {
                        todir = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + @"\Release Documents\EULA\EULA.EN.rtf";
                    }

                    string eula;
                    using (var streamReader = new StreamReader(new FileStream(todir, FileMode.Open, FileAccess.Read), Encoding.UTF8))
                    {
                        eula = streamReader.ReadToEnd();
                    }

                    Conditions = eula;
                }
            }
            catch (Exception e)
            {
                // Load errors are only logged; Next still stays disabled until the license is
                // accepted.
                UpdateLog.Error(e.Message + "\n" + e.StackTrace);
            }
        }

        public bool AcceptedLicense
        {
            get => _acceptedLicense;
            set
            {
                _acceptedLicense = value;
                // Next is enabled exactly while the license is accepted.
                EnableNextBtn = _acceptedLicense;
                RaisePropertyChanged(nameof(AcceptedLicense));
            }
        }

        public string Conditions
        {
            get => _conditions;
            set
            {
                _conditions = value;
                RaisePropertyChanged(nameof(Conditions));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        protected override async Task NavigateNext()
        {
            await NavigateNextLogic();
        }

        internal async Task NavigateNextLogic()
        {
            EnableNextBtn = false;
            IsBusy = true;

            // Because the delegate is async, StartNew returns a Task<Task>, and awaiting it waits
            // only until the delegate reaches its first await.
            await Task.Factory.StartNew(async () =>
            {
                if (AcceptedLicense)
                {
                    if (IsCdsPackage)
                    {
                        try
                        {
                            _facade.InstallCdsPackageForSelectedProduct(CdsPackageLabel);
                            // Signals the add-on screen's wait handle only after the package has
                            // installed.
                            Ioc.Default.GetService<AddOnViewModel>().CdsPackageEulaWaitHandle.Set();
                        }
                        catch (Exception exc)
                        {
                            UpdateLog.Error(exc.ToString());
                            _popUp.Error(SharedStrings.InstallationWasNotSuccessful + " " + exc.Message);
                            // On failure the user goes back to the add-on screen without the
                            // handle being set here.
                            StateService.SwitchState<AddOnViewModel>();
                        }
                    }
                    else
                    {
                        try
                        {
                            await _facade.DownloadOrCopyAdvertisement();
                            _facade.ExecuteComponents();
                        }
                        catch (Exception exc)
                        {
                            UpdateLog.Error(exc.ToString());
                            _popUp.Error(SharedStrings.InstallationWasNotSuccessful + " " + exc.Message);
                            // A failed regular installation leads to the recovery view.
                            StateService.SwitchState<RecoveryComponentViewModel>();
                        }
                    }
                }

                // Runs after either branch, failures included, and also when the license was not
                // accepted.
                EnableNextBtn = true;
                IsBusy = false;
            });
        }

        protected override void NavigateCancel()
        {
            // The handle is set before leaving, so the add-on screen is not left waiting after a
            // cancel.
            Ioc.Default.GetService<AddOnViewModel>().CdsPackageEulaWaitHandle.Set();
            base.NavigateCancel();
        }

        protected override void NavigateBack()
        {
            // The handle is set on Back for the same reason as on Cancel.
            Ioc.Default.GetService<AddOnViewModel>().CdsPackageEulaWaitHandle.Set();
            base.NavigateBack();
        }

        public override void Cleanup()
        {
        }
    }
}
