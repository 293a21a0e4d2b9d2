/*
 * Backs the installer's help menu. On load it shows the connection as online, starts its timers,
 * and shuts the application down if the process lacks administrator rights. A one-second
 * dispatcher tick reads the current StateService.State to set which page is active and which
 * entries (offer code, export) are visible, and reassigns every menu caption from HelpMenuStrings.
 * A 30-second tick asks the facade whether the server answers and switches the status color and
 * tooltip between online and offline. The commands open dialogs, switch pages by assigning
 * StateService.State, or hand work such as updating, log collection and export to IFacade,
 * reporting results through IPopUp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using JaldeMex.BrandIdentity.AboutBox;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowPopUp;
using MessageBoxResult = JaldeMex.Installer.Utilities.MessageBoxResult;

namespace JaldeMex.Installer.ViewModels
{
    /// <summary>
    /// Dispose and Cleanup release different timers: Dispose frees the System.Timers timer, and
    /// Cleanup unhooks and stops the one-second dispatcher timer.
    /// </summary>
    public class HelpMenuViewModel : StateViewModel, IDisposable
    {
        /// <summary>
        /// Checks the server every 30 seconds; OnTimerTick stops it while a check runs and restarts
        /// it after either result.
        /// </summary>
        private DispatcherTimer _internetConnectionStatusTimer;
        /// <summary>
        /// One-second poll that refreshes the page flags and captions; it is the only timer that
        /// Cleanup stops.
        /// </summary>
        private DispatcherTimer _advancedSettingsShowTimer;
        /// <summary>
        /// Thread-pool timer started with a one-second interval; it is the only member released by
        /// Dispose.
        /// </summary>
        private Timer _offlineMediumObserverTimer;
        /// <summary>
        /// Lazily created command behind ViewLoaded; like every command field here, the property
        /// builds it on first read, and the setter can replace it.
        /// </summary>
        private RelayCommand _viewLoaded;
        private RelayCommand _checkForUpdatesOfInstaller;
        /// <summary>
        /// Backing field for LabelColor; it is protected, so derived view models can read the
        /// current brush.
        /// </summary>
        protected Brush Color;
        private string _tooltip;
        private bool _isLandingPage;
        private bool _isCustomizePage;
        private bool _localOfferCodeVisibility;
        private bool _exportVisibility;
        private bool _isSettingsPage;
        private RelayCommand _downloadFullSoftware;
        private RelayCommand _aboutBoxCommand;
        private RelayCommand _openHelpCommand;
        private RelayCommand _openSettings;
        private RelayCommand _showOpenSourceLicenses;
        private RelayCommand _enterLocalOfferCode;
        private RelayCommand _collectLogFiles;

        private RelayCommand _getExportPath;
        private RelayCommand _getImportFilePath;
        private bool _isInternetConnectionAvailable;
        private bool _isReleaseVersion;
        private string _settingsTranslation;
        private string _downloadFullSoftwareVersionTranslation;
        private string _localOfferCodeTranslation;
        private string _helpTranslation;
        private string _openSourceLicensesTranslation;
        private string _aboutTranslation;
        /// <summary>
        /// Engine entry point used for server checks, version lookup, the installer update, log
        /// collection and component export.
        /// </summary>
        private readonly IFacade _facade;
        /// <summary>
        /// Shows error, warning and info messages and the save and open file dialogs.
        /// </summary>
        private readonly IPopUp _popUp;
        private string _collectAndZipLogFilesTranslation;
        private string _exportConfiguration;
        private string _importConfiguration;
        private string _checkForUpdatesTranslation;

        /// <summary>
        /// Only stores the dependencies; no timer runs until UserControlLoaded is executed through
        /// ViewLoaded.
        /// </summary>
        public HelpMenuViewModel(IFacade facade, IPopUp popUp)
        {
            _facade = facade;
            _popUp = popUp;
        }

        public RelayCommand ViewLoaded
        {
            get { return _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded)); }
            set { _viewLoaded = value; }
        }

        internal void UserControlLoaded()
        {
            // The connected state is shown at once, but the first real server check only runs on
            // the first 30-second tick, so a missing connection shows up after up to 30 seconds.
            IsInternetConnectionAvailable = true;
            LabelColor = Brushes.LawnGreen;
            ToolTip = HelpMenuStrings.ConnectedCloudServer;

            StartTimers();
            //check if the user is admin. If not, show a message box and shutdown the application.
            if (!IsAdmin())
            {
                _popUp.Error(JaldeMex.Installer.Translations.HelpMenuStrings.NoAdminRights);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Check if the user is admin or not.
        /// The installer requires admin privileges to install software.
        /// </summary>
        /// <returns></returns>
        public static bool IsAdmin()
        {
            // Checks the token of the current process. Under UAC, an administrator account that is
            // not running elevated fails this check, so the installer must be started elevated.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Each call creates new timer instances. The page timer first fires after one second and
        /// the server timer after 30 seconds.
        /// </summary>
        private void StartTimers()
        {
            // Setting Enabled to true already starts a System.Timers timer; the Start call has the
            // same effect.
            _offlineMediumObserverTimer = new Timer {Interval = 1000, Enabled = true};
            _offlineMediumObserverTimer.Start();

            _internetConnectionStatusTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(30)};
            _internetConnectionStatusTimer.Tick += OnTimerTick;
            _internetConnectionStatusTimer.Start();

            _advancedSettingsShowTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
            _advancedSettingsShowTimer.Tick += AdvancedSettingsShowTimer_Tick;
            _advancedSettingsShowTimer.Start();
        }

        /// <summary>
        /// Returns early when the view never loaded, because StartTimers has then not created the
        /// page timer.
        /// </summary>
        public override void Cleanup()
        {
            if (_advancedSettingsShowTimer == null)
            {
                return;
            }

            _advancedSettingsShowTimer.Tick -= AdvancedSettingsShowTimer_Tick;
            _advancedSettingsShowTimer.Stop();
        }

        /// <summary>
        /// Pages are matched by exact runtime type, so a subclass of one of these view models
        /// counts as none of them. Example: when State is a FeatureSelectionViewModel,
        /// IsCustomizePage and ExportVisibility become true, and LocalOfferCodeVisibility takes the
        /// selected version's LocalOfferCodeAvailable; on any other page all three are false.
        /// </summary>
        internal void AdvancedSettingsShowTimer_Tick(object sender, EventArgs e)
        {
            // Before any page is set, the tick changes nothing, so the flags and captions keep
            // their previous values.
            if (StateService.State == null)
            {
                return;
            }

            IsLandingPage = StateService.State.GetType() == typeof(LandingViewModel);
            IsSettingsPage = StateService.State.GetType() == typeof(SettingsViewModel);
            IsCustomizePage = StateService.State.GetType() == typeof(FeatureSelectionViewModel);
            // Because && short-circuits, GetSelectedVersion is only called while the
            // feature-selection page is current.
            LocalOfferCodeVisibility = IsCustomizePage && _facade.GetSelectedVersion().LocalOfferCodeAvailable;
            // The captions are reassigned on every tick, so any change in HelpMenuStrings reaches
            // the menu within about a second.
            SettingsTranslation = HelpMenuStrings.Settings;
            DownloadFullSoftwareVersionTranslation = HelpMenuStrings.DownloadFullSoftwareVersion;
            LocalOfferCodeTranslation = HelpMenuStrings.LocalOfferCode;
            HelpTranslation = HelpMenuStrings.Help;
            OpenSourceLicensesTranslation = HelpMenuStrings.OpenSourceLicenses;
            AboutTranslation = HelpMenuStrings.About;
            CollectAndZipLogFilesTranslation = HelpMenuStrings.CollectAndZipLogFiles;
            ExportConfigurationTranslation = HelpMenuStrings.ExportConfiguration;
            ImportConfigurationTranslation = HelpMenuStrings.ImportConfiguration;
            CheckForUpdatesTranslation = HelpMenuStrings.CheckForUpdatesOfInstaller;
            ExportVisibility = IsCustomizePage;
        }

        /// <summary>
        /// Like the other flag and caption setters, this one raises PropertyChanged on every
        /// assignment, even when the value is unchanged, so bindings are notified on each tick.
        /// </summary>
        public bool IsLandingPage
        {
            get { return _isLandingPage; }
            set
            {
                _isLandingPage = value;
                RaisePropertyChanged("IsLandingPage");
            }
        }

        public bool IsSettingsPage
        {
            get { return _isSettingsPage; }
            set
            {
                _isSettingsPage = value;
                RaisePropertyChanged("IsSettingsPage");
            }
        }

        public bool IsCustomizePage
        {
            get { return _isCustomizePage; }
            set
            {
                _isCustomizePage = value;
                RaisePropertyChanged("IsCustomizePage");
            }
        }

        public bool LocalOfferCodeVisibility
        {
            get { return _localOfferCodeVisibility; }
            set
            {
                _localOfferCodeVisibility = value;
                RaisePropertyChanged("LocalOfferCodeVisibility");
            }
        }

        public bool ExportVisibility
        {
            get { return _exportVisibility; }
            set
            {
                _exportVisibility = value;
                RaisePropertyChanged("ExportVisibility");
            }
        }

        /// <summary>
        /// The async lambda is wrapped in a plain RelayCommand, so Execute returns at the first
        /// await. Exceptions are handled inside CheckForUpdates rather than by the command.
        /// </summary>
        public RelayCommand CheckForUpdatesOfInstaller
        {
            get
            {
                return _checkForUpdatesOfInstaller ??
                       (_checkForUpdatesOfInstaller = new RelayCommand(async () => await CheckForUpdates()));
            }
            set { _checkForUpdatesOfInstaller = value; }
        }

        /// <summary>
        /// The main view model stays busy for the whole update. Any exception is caught and shown
        /// as an info message, so IsBusy is cleared after both success and failure.
        /// </summary>
        private async Task CheckForUpdates()
        {
            var mainViewModel = Ioc.Default.GetService<MainViewModel>();
            mainViewModel.IsBusy = true;

            try
            {
                await _facade.UpdateInstaller();
            }
            catch (Exception e)
            {
                _popUp.Info(e.Message);
            }

            mainViewModel.IsBusy = false;
        }

        /// <summary>
        /// Unlike the other setters, this one skips the notification when an equal brush is
        /// assigned again.
        /// </summary>
        public Brush LabelColor
        {
            get { return Color; }
            set
            {
                if (Equals(Color, value))
                {
                    return;
                }

                Color = value;
                RaisePropertyChanged("LabelColor");
            }
        }

        public string ToolTip
        {
            get { return _tooltip; }
            set
            {
                _tooltip = value;
                RaisePropertyChanged("ToolTip");
            }
        }

        public bool IsInternetConnectionAvailable
        {
            get { return _isInternetConnectionAvailable; }
            set
            {
                _isInternetConnectionAvailable = value;
                RaisePropertyChanged("IsInternetConnectionAvailable");
            }
        }

        /// <summary>
        /// The check runs as a separate task so that a slow server answer does not hold up the
        /// dispatcher. The timer stops during the check and restarts afterwards, so the next check
        /// begins 30 seconds after this one finishes.
        /// </summary>
        internal void OnTimerTick(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                _internetConnectionStatusTimer.Stop();

                // True restores the green state and the connected tooltip; false goes through
                // Offline.
                if (_facade.GetServerResponse())
                {
                    IsInternetConnectionAvailable = true;

                    LabelColor = Brushes.LawnGreen;
                    ToolTip = HelpMenuStrings.ConnectedCloudServer;

                    _internetConnectionStatusTimer.Start();
                }
                else
                {
                    Offline();
                    _internetConnectionStatusTimer.Start();
                }
            });
        }

        public RelayCommand OpenOnlineHelp
        {
            get { return _openHelpCommand ?? (_openHelpCommand = new RelayCommand(OpenHelp)); }
            set { _openHelpCommand = value; }
        }

        public RelayCommand OpenAbout
        {
            get { return _aboutBoxCommand ?? (_aboutBoxCommand = new RelayCommand(OpenAboutBox)); }
            set { _aboutBoxCommand = value; }
        }

        /// <summary>
        /// Command for Button Download Software
        /// </summary>
        public RelayCommand DownloadFullSoftware
        {
            get
            {
                return _downloadFullSoftware ?? (_downloadFullSoftware = new RelayCommand(DownloadSoftware));
            }
            set { _downloadFullSoftware = value; }
        }

        public RelayCommand EnterLocalOfferCode
        {
            get
            {
                return _enterLocalOfferCode ?? (_enterLocalOfferCode = new RelayCommand(EnterLoc));
            }
            set { _enterLocalOfferCode = value; }
        }

        public RelayCommand OpenSettings
        {
            get { return _openSettings ?? (_openSettings = new RelayCommand(OpenSettingsPage)); }
            set { _openSettings = value; }
        }

        public RelayCommand CollectLogFiles
        {
            get { return _collectLogFiles ?? (_collectLogFiles = new RelayCommand(CollectAndZipLogFiles)); }
            set { _collectLogFiles = value; }
        }

        public RelayCommand ShowOpenSourceLicenses
        {
            get
            {
                return _showOpenSourceLicenses ?? (_showOpenSourceLicenses =
                           new RelayCommand(ShowOpenSourceLicenseInformationHtml));
            }
            set { _showOpenSourceLicenses = value; }
        }

        public bool IsReleaseVersion
        {
            get { return _isReleaseVersion; }
            set
            {
                _isReleaseVersion = value;
                RaisePropertyChanged("IsReleaseVersion");
            }
        }

        /// <summary>
        /// Shows LocViewModel inside the shared popup with OK and Cancel; Cancel or a dialog closed
        /// without a choice (None) ends the method here.
        /// </summary>
        private static void EnterLoc()
        {
            var locModel = Ioc.Default.GetService<LocViewModel>();
            var popupModel = Ioc.Default.GetService<PopupWindowViewModel>();
            popupModel.UpdateState(locModel);
            popupModel.UpdateView(MessageBoxOption.OkCancel);
            popupModel.DialogTitle = SharedStrings.EnterLocalOfferCode;

            var result = WindowPoPUpService.Service.OpenDialog(popupModel);
            if (result == MessageBoxResult.Cancel || result == MessageBoxResult.None)
            {
                return;
            }

            // Components are unlocked with ValidLoc only when the current page is the
            // feature-selection view model; on any other page, OK has no further effect.
            if (StateService.State is FeatureSelectionViewModel state)
            {
                state.UnlockComponents(locModel.ValidLoc);
            }
        }

        /// <summary>
        /// Navigation depends on a fresh server check made now, not on the status kept by the
        /// 30-second timer.
        /// </summary>
        internal void DownloadSoftware()
        {
            if (_facade.GetServerResponse())
            {
                // Pages are switched by assigning StateService.State; the next one-second tick
                // then updates the page flags.
                StateService.State = Ioc.Default.GetService<CreateOfflineMediumViewModel>();
            }
            else
            {
                _popUp.Warning(HelpMenuStrings.UnableToConnectToServerDownloadNotPossible);
            }
        }

        internal void OpenAboutBox()
        {
            var copyrightInfo = new CopyrightInfo("Contoso Automation Ltd", DateTime.Now.Year.ToString());
            var meiInstalledVersion = _facade.GetMeiInstalledVersion();
            var swInfo = new SoftwareInfo(SharedStrings.SoMachineTitle, meiInstalledVersion,
                new Uri("pack://application:,,,/BrandIdentity.DemoViews;component/Resources/sample-logo-1.png"),
                copyrightInfo)
            {
                Description = "This application is protected by copyright law and international treaties.",
                ProductImageUri = new Uri("pack://application:,,,/Resources/resources-productimage-3.png")
            };
            var model = new AboutViewModel(swInfo);
            // LogoUri is cleared on the model's SoftwareInfo after construction, and LicenseInfo
            // is also set to null.
            model.SoftwareInfo.LogoUri = null;
            model.LicenseInfo = null;
            // The dialog is owned by the main window, has a fixed size of 450 by 450, and is shown
            // modally, so this call blocks until it closes.
            var box = new AboutDialog();
            box.SetModel(model);
            box.Title = HelpMenuStrings.About;
            box.Height = 450;
            box.Width = 450;
            box.ShowInTaskbar = false;
            box.Owner = Application.Current.MainWindow;
            box.ShowDialog();
        }

        private void OpenHelp()
        {
            Process.Start("https://product-help.vendor.example/Machine%20Expert/V2.2/en/Installer/index.htm?rhmapid=D_SE_0087996");
        }

        internal void OpenSettingsPage()
        {
            // Only switches the page; IsSettingsPage follows on the next tick.
            StateService.State = Ioc.Default.GetService<SettingsViewModel>();
        }

        internal void CollectAndZipLogFiles()
        {
            var path = _popUp.FormsSaveFileDialog();
            // An empty path from the save dialog is treated as a cancel, and nothing is collected.
            if (path == "")
            {
                return;
            }

            try
            {
                _facade.CollectZipAndSaveLogFiles(path);
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                _popUp.Error(HelpMenuStrings.ErrorWhileSavingLogFiles);
            }
        }

        /// <summary>
        /// The path is the folder of the calling assembly plus a fixed relative path. A missing
        /// file or a failed start is only logged, and no message is shown to the user.
        /// </summary>
        private void ShowOpenSourceLicenseInformationHtml()
        {
            try
            {
                Process.Start(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location)
                              + "\\Release Documents\\OpenSourceLicenses\\OpenSourceLicenses.html");
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Counterpart to the online branch in OnTimerTick: it sets the red color and the
        /// not-connected tooltip.
        /// </summary>
        private void Offline()
        {
            IsInternetConnectionAvailable = false;

            LabelColor = Brushes.Red;
            ToolTip = HelpMenuStrings.NotConnectedCloudServer;
        }

        /// <summary>
        /// Forward navigation is part of the StateViewModel contract, but this view model rejects
        /// it, so nothing should route NavigateNext here.
        /// </summary>
        protected override Task NavigateNext()
        {
            throw new InvalidOperationException();
        }

        public string SettingsTranslation
        {
            get { return _settingsTranslation; }
            set
            {
                _settingsTranslation = value;
                RaisePropertyChanged("SettingsTranslation");
            }
        }

        public string DownloadFullSoftwareVersionTranslation
        {
            get { return _downloadFullSoftwareVersionTranslation; }
            set
            {
                _downloadFullSoftwareVersionTranslation = value;
                RaisePropertyChanged("DownloadFullSoftwareVersionTranslation");
            }
        }

        public string LocalOfferCodeTranslation
        {
            get { return _localOfferCodeTranslation; }
            set
            {
                _localOfferCodeTranslation = value;
                RaisePropertyChanged("LocalOfferCodeTranslation");
            }
        }

        public string HelpTranslation
        {
            get { return _helpTranslation; }
            set
            {
                _helpTranslation = value;
                RaisePropertyChanged("HelpTranslation");
            }
        }

        public string OpenSourceLicensesTranslation
        {
            get { return _openSourceLicensesTranslation; }
            set
            {
                _openSourceLicensesTranslation = value;
                RaisePropertyChanged("OpenSourceLicensesTranslation");
            }
        }

        public string AboutTranslation
        {
            get { return _aboutTranslation; }
            set
            {
                _aboutTranslation = value;
                RaisePropertyChanged("AboutTranslation");
            }
        }

        public string CollectAndZipLogFilesTranslation
        {
            get { return _collectAndZipLogFilesTranslation; }
            set
            {
                _collectAndZipLogFilesTranslation = value;
                RaisePropertyChanged("CollectAndZipLogFilesTranslation");
            }
        }

        /// <summary>
        /// Despite its name, this command runs the whole export, not only the choice of path.
        /// </summary>
        public RelayCommand GetExportPath
        {
            get
            {
                return _getExportPath ?? (_getExportPath = new RelayCommand(GetExportFolderPath));
            }
            set { _getExportPath = value; }
        }

        public RelayCommand GetImportFile
        {
            get
            {
                return _getImportFilePath ?? (_getImportFilePath = new RelayCommand(GetImportFilePath));
            }
            set { _getImportFilePath = value; }
        }

        /// <summary>
        /// The result of GetInstalledVersions is discarded; the call only makes the configuration
        /// load before the selected version is read.
        /// </summary>
        public void GetExportFolderPath()
        {
            try
            {
                //force load of configuration files
                _facade.GetInstalledVersions();

                var product = _facade.GetSelectedVersion();
                // An empty product Id ends the export without any message.
                if (string.IsNullOrEmpty(product.Id))
                {
                    return;
                }

                // Example: Id A, Version 2 and Build 7 give the suggested name
                // ComponentList_A_2_7.json.
                var defaultFileName = "ComponentList_" + product.Id + "_" + product.Version + "_" + product.Build +
                                      ".json";

                var exportFilePath = _popUp.FormsSaveFileDialogJson(defaultFileName);
                if (!string.IsNullOrEmpty(exportFilePath))
                {
                    // The outcome depends only on the facade's boolean result: true shows the
                    // success message, false shows the export-failed error.
                    var successStatus = true;

                    //export installed components
                    if (!_facade.ExportComponentsToJson(product.Id, product.Version, product.Build, exportFilePath))
                    {
                        successStatus = false;
                    }

                    if (successStatus)
                    {
                        _popUp.Info(HelpMenuStrings.ConfigurationExportedSuccessfully);
                    }
                    else
                    {
                        _popUp.Error(HelpMenuStrings.ExportConfigurationFailed);
                    }
                }
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                _popUp.Error(e.Message);
            }
        }

        /// <summary>
        /// The import target is the FeatureSelectionViewModel resolved from the container, not the
        /// current StateService.State. A cancelled dialog returns without a message.
        /// </summary>
        internal void GetImportFilePath()
        {
            try
            {
                var path = _popUp.FormsOpenFileDialog();
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                var featureSelectionViewModel = Ioc.Default.GetService<FeatureSelectionViewModel>();
                featureSelectionViewModel.OnImportConfiguration(path);
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                _popUp.Error(e.Message);
            }
        }

        public string ExportConfigurationTranslation
        {
            get { return _exportConfiguration; }
            set
            {
                _exportConfiguration = value;
                RaisePropertyChanged("ExportConfigurationTranslation");
            }
        }

        public string ImportConfigurationTranslation
        {
            get { return _importConfiguration; }
            set
            {
                _importConfiguration = value;
                RaisePropertyChanged("ImportConfigurationTranslation");
            }
        }

        public string CheckForUpdatesTranslation
        {
            get { return _checkForUpdatesTranslation; }
            set
            {
                _checkForUpdatesTranslation = value;
                RaisePropertyChanged("CheckForUpdatesTranslation");
            }
        }

        /// <summary>
        /// Only the thread-pool timer is released here; the dispatcher timers are left to Cleanup.
        /// </summary>
        public void Dispose()
        {
            _offlineMediumObserverTimer?.Dispose();
        }
    }
}
