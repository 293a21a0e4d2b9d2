/*
 * Drives the installer's landing screen with two commands that switch the shared state to the
 * new-install or modify view model, each resolved from the Ioc container. Each switch runs through
 * the dispatcher wrapper, with IsBusy set around it. Customizing happens only when the facade
 * reports at least one installed version; otherwise a warning is shown.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace JaldeMex.Installer.ViewModels
{
    public class LandingViewModel : StateViewModel
    {
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        /// <summary>
        /// Backing field for IsBusy, which each navigation sets true before switching state and
        /// false afterwards.
        /// </summary>
        private bool _isBusy;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        public LandingViewModel(IFacade facade, IPopUp popUp, IDispatcherWrapper dispatcherWrapper)
        {
            this._facade = facade;
            this._popUp = popUp;
            this._dispatcherWrapper= dispatcherWrapper;
            this.NavigateToInstallCommand = new RelayCommand(this.NavigateToInstall);
            this.NavigateToCustomizeCommand = new RelayCommand(this.NavigateToCustomize);
            // The landing screen hides the navigation view.
            this.ShowNavigationView = false;
        }

        public RelayCommand NavigateToInstallCommand { get; set; }

        public RelayCommand NavigateToCustomizeCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        internal void NavigateToInstall() {
            // Here IsBusy is raised before the work is handed to the dispatcher wrapper, and the
            // queued action clears it after the state switch.
            IsBusy = true;
            _dispatcherWrapper.StartNew(() =>
            {
                StateViewModel.StateService.State = Ioc.Default.GetService<InstallNewSoftwareViewModel>();
                IsBusy = false;
            });
        }

        internal void NavigateToCustomize()
        {
            _dispatcherWrapper.StartNew(() =>
            {
                IsBusy = true;

                // With zero installed versions the warning is shown and the current state stays as
                // it was; with one or more, the modify view model becomes the state.
                if (_facade.GetInstalledVersions().Count > 0)
                {
                    StateViewModel.StateService.State = Ioc.Default.GetService<ModifyInstalledSoftwareViewModel>();
                }
                else
                {
                    _popUp.Warning(LandingStrings.CustomizationIsNotPossible);
                }

                IsBusy = false;
            });
        }

        public override void Cleanup()
        {
        }

        /// <summary>
        /// Navigation from this screen goes only through the two commands, so calling this throws.
        /// </summary>
        protected override Task NavigateNext()
        {
            throw new InvalidOperationException();
        }
    }
}
