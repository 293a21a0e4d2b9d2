/*
 * Drives the screen that downloads a full installation into a local folder as an offline medium.
 * On load it proposes a Downloads\OfflineMedium folder, switches the facade to online sources and
 * fills the product list. Choosing a product refills the version list, and choosing a version or
 * toggling help files recomputes the required space. Each selection is pushed into the facade at
 * once, so the facade holds the state that CreateOfflineMedium later works from. Next checks the
 * destination for a partially created medium, runs the creation on a background task and then
 * returns to the landing view.
 */
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace JaldeMex.Installer.ViewModels
{
    using Environment = System.Environment;
    public class CreateOfflineMediumViewModel : StateViewModel
    {
        private RelayCommand _selectPath;
        private RelayCommand _viewLoaded;
        private string _selectedDestinationPath;
        private bool _isBusy;
        private ProductInfoDto _selectedProduct;
        private VersionInfoDto _selectedVersion;
        private double _requiredSpace;
        private ObservableCollection<ProductInfoDto> _productList;
        private ObservableCollection<VersionInfoDto> _versionList;
        private bool _helpVisibility;
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        private readonly IFileSystemManager _fileSystemManager;
        private bool _isHelpInstallationSelected;

        public RelayCommand SelectLocalStoragePath
        {
            // The command is created on first read and cached; the setter replaces it.
            get => _selectPath ?? (_selectPath = new RelayCommand(SelectPath));
            set => _selectPath = value;
        }

        public ObservableCollection<ProductInfoDto> ProductList
        {
            get => _productList;

            set
            {
                _productList = value;
                RaisePropertyChanged(nameof(ProductList));
            }
        }

        public ObservableCollection<VersionInfoDto> VersionList
        {
            get => _versionList;

            set
            {
                _versionList = value;
                RaisePropertyChanged(nameof(VersionList));
            }
        }

        public ProductInfoDto SelectedProduct
        {
            get => _selectedProduct;

            set
            {
                // Null values, entries without an Id and re-selecting the current instance are
                // ignored, so the facade and the version list change only on a real change.
                if (value?.Id == null || _selectedProduct == value)
                {
                    return;
                }

                _selectedProduct = value;
                // The facade is told first because UpdateVersionList asks it for this product's
                // versions, and that call in turn selects the first version.
                _facade.SetSelectedProduct(value.Id);
                UpdateVersionList();
                RaisePropertyChanged(nameof(SelectedProduct));
            }
        }

        public VersionInfoDto SelectedVersion
        {
            get => _selectedVersion;

            set
            {
                if (value?.Id == null || _selectedVersion == value)
                {
                    return;
                }

                _selectedVersion = value;
                // The facade is given the Label while the guard above checks the Id; the required
                // space is read back afterwards, so it reflects the new version.
                _facade.SetSelectedVersion(value.Label);
                RequiredSpace = Engine.Utility.ConvertBytesToGigabytes(_facade.GetComponentsRequiredSpace());
                // The help option is only offered when the chosen version has online help.
                HelpVisibility = _selectedVersion.OnlineHelpAvailable;
                RaisePropertyChanged(nameof(SelectedVersion));
            }
        }

        public string SelectedDestinationPath
        {
            get => _selectedDestinationPath;
            set
            {
                _selectedDestinationPath = value;
                RaisePropertyChanged(nameof(SelectedDestinationPath));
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

        public double RequiredSpace
        {
            get => _requiredSpace;
            set
            {
                _requiredSpace = value;
                RaisePropertyChanged(nameof(RequiredSpace));
            }
        }

        public bool HelpVisibility
        {
            get => _helpVisibility;
            set
            {
                _helpVisibility = value;
                RaisePropertyChanged(nameof(HelpVisibility));
            }
        }

        public RelayCommand ViewLoaded
        {
            // The async lambda becomes an async void delegate for RelayCommand, so the command
            // does not wait; UserControlLoaded catches its own exceptions.
            get => _viewLoaded ?? (_viewLoaded = new RelayCommand(async () => { await UserControlLoaded(); }));
            set => _viewLoaded = value;
        }

        internal async Task UserControlLoaded()
        {
            try
            {
                ShowNavigationView = true;
                IsBusy = true;
                NextBtnContent = CreateOfflineMediumStrings.DownloadFullInstallation;
                // Next stays disabled until the product and version lists are filled.
                EnableNextBtn = false;

                try
                {
                    // For a Personal folder of C:\Users\name\Documents this gives C:\Users\name,
                    // and the next step makes it C:\Users\name\Downloads\OfflineMedium; a null
                    // parent leaves the path null.
                    SelectedDestinationPath = System.IO.Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    if (SelectedDestinationPath != null)
                    {
                        SelectedDestinationPath = System.IO.Path.Combine(SelectedDestinationPath, "Downloads", "OfflineMedium");
                        if (!_fileSystemManager.DirectoryExists(SelectedDestinationPath))
                        {
                            _fileSystemManager.CreateDirectory(SelectedDestinationPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here is only logged, and loading goes on with whatever path was
                    // set.
                    UpdateLog.Info(e.Message + Environment.NewLine + e.StackTrace);
                }

                // Switching the source runs off the UI thread, and the product list is read only
                // after it has finished.
                await Task.Factory.StartNew(() =>
                {
                    _facade.SetSelectedSource(SourceMode.Online);
                });

                // An empty product list makes First throw; the outer catch then shows the message
                // and returns to the landing view.
                ProductList = new ObservableCollection<ProductInfoDto>(_facade.GetAvailableProducts());
                SelectedProduct = ProductList.First();
                // Called explicitly because the SelectedProduct setter returns early when the same
                // instance was already selected on an earlier load.
                UpdateVersionList();
                // Help files are excluded again on every load, which also recomputes the required
                // space.
                ResetProperties();
                IsBusy = false;
                EnableNextBtn = true;
            }
            catch (Exception e)
            {
                // Any load failure re-enables the buttons, shows the message and leaves this
                // screen for the landing view.
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                IsBusy = false;
                EnableNextBtn = true;
                _popUp.Info(e.Message);
                StateService.SwitchState<LandingViewModel>();
            }
        }

        public CreateOfflineMediumViewModel(IFacade facade, IPopUp popUp, IFileSystemManager fileSystemManager)
        {
            _facade = facade;
            _popUp = popUp;
            _fileSystemManager = fileSystemManager;
        }

        internal void SelectPath()
        {
            var path = _popUp.FormsFolderBrowserDialog();
            // A cancelled dialog returns null or empty, which keeps the current path.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            SelectedDestinationPath = path;
        }

        internal void UpdateVersionList()
        {
            // Each call replaces the whole collection; when there are no versions, SelectedVersion
            // keeps its previous value.
            VersionList = new ObservableCollection<VersionInfoDto>(_facade.GetAvailableVersions(SelectedProduct.Id));
            if (VersionList.Count > 0)
            {
                SelectedVersion = VersionList.First();
            }
        }

        protected override async Task NavigateNext()
        {
            await NavigateNextLogic();
        }

        internal async Task NavigateNextLogic()
        {
            IsBusy = true;
            EnableNextBtn = false;
            await Task.Factory.StartNew((() =>
            {
                if (SelectedVersion == null)
                {
                    return;
                }

                var promptForOverWrite = false;

                //check if offline medium exists
                if (_facade.IsPartiallyCreatedOfflineMediumExisting(SelectedDestinationPath, SelectedVersion.Label))
                {
                    // If the facade finds a partial medium for this path and version label, the
                    // user is asked: Continue sets the overwrite flag passed to
                    // CreateOfflineMedium, while the other button shows a hint and keeps the user
                    // on this screen.
                    if (GetResponse(CreateOfflineMediumStrings.DestinationFolderNotValidData + " " + CreateOfflineMediumStrings.CleanUpDestinationFolder))
                    {
                        promptForOverWrite = true;
                    }
                    else
                    {
                        _popUp.Info(CreateOfflineMediumStrings.DestinationFolderNotValidData + " " + CreateOfflineMediumStrings.SelectAnotherFolder);
                        IsBusy = false;
                        EnableNextBtn = true;
                        return;
                    }
                }


                try
                {
                    // An exception is logged and shown; the finally block clears the busy state
                    // and goes to the landing view whether creation worked or not.
                    _facade.CreateOfflineMedium(SelectedDestinationPath, promptForOverWrite);
                }
                catch (Exception e)
                {
                    UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                    _popUp.Info(e.Message);
                }
                finally
                {
                    IsBusy = false;
                    EnableNextBtn = true;
                    StateService.SwitchState<LandingViewModel>();
                }
            }));
        }

        internal bool GetResponse(string message)
        {
            // Returns the dialog's answer for an OK/Cancel warning whose buttons are labelled
            // Continue and select other medium.
            return _popUp.WarningWithButtonName(message, SharedStrings.Continue,
                InstallProductStrings.SelectOtherMedium,
                MessageBoxOption.OkCancel);
        }

        public override void Cleanup()
        {
        }

        public bool IsHelpInstallationSelected
        {
            get => _isHelpInstallationSelected;
            set
            {
                _isHelpInstallationSelected = value;
                // The facade is updated before the space is read, so the figure includes or
                // excludes the help files.
                _facade.SetIncludeHelpFilesOfflineMediumCreation(_isHelpInstallationSelected);
                RequiredSpace = Engine.Utility.ConvertBytesToGigabytes(_facade.GetComponentsRequiredSpace());
                RaisePropertyChanged(nameof(IsHelpInstallationSelected));
            }
        }

        public void ResetProperties()
        {
            // Clears the help option, and through its setter refreshes the required space in the
            // facade.
            IsHelpInstallationSelected = false;
        }
    }
}
