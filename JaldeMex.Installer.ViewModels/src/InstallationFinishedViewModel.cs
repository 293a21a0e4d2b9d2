/*
 * Drives the installer's final page. When the view loads, it enables only the cancel button, whose
 * caption reads back to start, shows the navigation bar, and fills Product and Version from the
 * facade's selected version. The commands either open that version's release notes or shut the
 * whole application down.
 */
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace JaldeMex.Installer.ViewModels
{
    using Environment = System.Environment;
    public class InstallationFinishedViewModel : StateViewModel
    {
        private string _product;
        private string _version;
        private RelayCommand _openReleaseNotes;
        private RelayCommand _finishInstallation;
        private RelayCommand _userControlLoaded;

        private readonly IFacade _facade;
        /// <summary>
        /// The cancel button's caption is set here, at construction, before the view has loaded.
        /// </summary>
        public InstallationFinishedViewModel(IFacade facade)
        {
            _facade = facade;
            CancelBtnContent = InstallationFinishedStrings.BackToStart;
        }

        public RelayCommand ControlLoaded
        {
            get { return _userControlLoaded ?? (_userControlLoaded = new RelayCommand(UserControlLoaded)); }
            set { _userControlLoaded = value; }
        }

        internal void UserControlLoaded()
        {
            // The button states are set before the facade is queried, so they stay in effect even
            // when reading the selected version fails. That failure is only logged.
            try
            {
                EnableCancelBtn = true;
                EnableBackBtn = false;
                EnableNextBtn = false;
                ShowNavigationView = true;
                var product = _facade.GetSelectedVersion();
                Product = product.DisplayName;
                Version = product.VersionBuild;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public string Product
        {
            get { return _product; }
            set
            {
                _product = value;
                RaisePropertyChanged("Product");
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                RaisePropertyChanged("Version");
            }
        }

        public RelayCommand OpenReleaseNotes
        {
            get { return _openReleaseNotes ?? (_openReleaseNotes = new RelayCommand(ReleaseNotes)); }
            set { _openReleaseNotes = value; }
        }

        public RelayCommand FinishInstallation
        {
            get { return _finishInstallation ?? (_finishInstallation = new RelayCommand(CloseSoftware)); }
            set { _finishInstallation = value; }
        }

        private static void CloseSoftware()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Does something only when the facade's path for the selected version's label is an
        /// existing directory. That folder is then opened through the shell; otherwise the command
        /// does nothing.
        /// </summary>
        private void ReleaseNotes()
        {
            var releaseNotesPath = _facade.GetReleaseNotesPath(_facade.GetSelectedVersion().Label);
            if (Directory.Exists(releaseNotesPath))
            {
                Process p = new Process { StartInfo = { FileName = releaseNotesPath, UseShellExecute = true } };
                p.Start();
            }
        }

        /// <summary>
        /// There are no timers or handlers here, so Cleanup has nothing to release.
        /// </summary>
        public override void Cleanup()
        {
        }
    }
}
