/*
 * Drives an installer wizard screen where the user picks an installed product, one of its
 * installed versions, a source and a modify action. UserControlLoaded fills the product, version
 * and source lists from the facade, preferring what the facade already reports as selected. Only
 * after that does it subscribe to its own PropertyChanged, so later product changes refill the
 * versions and version changes push the new version into the facade and refresh the sources.
 * NavigateNextLogic runs the chosen action on a background task: customize, add-on or repair point
 * the facade at a source, check it and move on, while uninstall asks for confirmation first.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace JaldeMex.Installer.ViewModels
{
    using Environment = System.Environment;
    public class ModifyInstalledSoftwareViewModel : StateViewModel
    {
        /// <summary>
        /// The facade holds the engine-side state this view model reads and writes: installed
        /// products and versions, the selected version, the selected source and the actions
        /// themselves.
        /// </summary>
        private readonly IFacade _facade;
        private readonly IPopUp _popUp;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IDispatcherProcess _dispatcherProcess;
        /// <summary>
        /// Backing stores for the combo box lists; each refill replaces the whole collection and
        /// raises a change notification rather than editing items in place.
        /// </summary>
        private ObservableCollection<Source> _sourceList;
        private ObservableCollection<ProductInfoDto> _productList;
        private ObservableCollection<VersionInfoDto> _versionList;
        private Source _selectedSource;
        private ProductInfoDto _selectedProduct;
        private VersionInfoDto _selectedVersion;
        private bool _isBusy;
        private RelayCommand _openReleaseNotes;
        private bool _showOfflineMediumSelectedPath;
        private string _offlineMediumSourcePath;
        private RelayCommand<object> _action;
        private bool _showInstalledProductSourceList;
        private RelayCommand _viewLoaded;
        private RelayCommand _selectPath;

        public ModifyInstalledSoftwareViewModel(IFacade facade, IPopUp popUp, IFileSystemManager fileSystemManager, IDispatcherWrapper dispatcherWrapper, IDispatcherProcess dispatcherProcess)
        {
            _facade = facade;
            _popUp = popUp;
            _fileSystemManager = fileSystemManager;
            _dispatcherWrapper = dispatcherWrapper;
            _dispatcherProcess = dispatcherProcess;
        }

        public ObservableCollection<Source> SourceList
        {
            get => _sourceList;
            set
            {
                _sourceList = value;
                RaisePropertyChanged(nameof(SourceList));
            }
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

        public Source SelectedSource
        {
            get => _selectedSource;
            set
            {
                try
                {
                    // A source without a name is ignored with no change notification, because
                    // returning inside the try leaves the setter before RaisePropertyChanged runs.
                    if (value?.Name is null)
                    {
                        return;
                    }

                    // Online and local repository sources hide the folder path box; every other
                    // mode, such as BrowseFromLocalOrNetworkFolder, shows it.
                    switch (value.SourceModeType)
                    {
                        case SourceMode.Online:
                        case SourceMode.LocalRepository:
                            ShowOfflineMediumSelectedPath = false;
                            _selectedSource = value;
                            break;
                        default:
                            _selectedSource = value;
                            ShowOfflineMediumSelectedPath = true;
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // A failure is only logged, and the notification below is still raised.
                    UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                }

                RaisePropertyChanged(nameof(SelectedSource));
            }
        }

        public ProductInfoDto SelectedProduct
        {
            get => _selectedProduct;

            set
            {
                // A product without an Id is ignored, so null can never clear the selection and
                // the previous product stays selected.
                if (value?.Id == null)
                {
                    return;
                }

                _selectedProduct = value;
                // Once the view has loaded, this notification reaches
                // ModifyInstalledSoftwareViewModel_PropertyChanged, which refills VersionList for
                // the new product.
                RaisePropertyChanged(nameof(SelectedProduct));
            }
        }

        public VersionInfoDto SelectedVersion
        {
            get => _selectedVersion;
            set
            {
                // Same rule as SelectedProduct: a version without an Id keeps the old selection.
                if (value?.Id == null)
                {
                    return;
                }

                _selectedVersion = value;
                // After loading, this notification makes SelectedVersionPropertyChanged push the
                // version into the facade and refresh the sources.
                RaisePropertyChanged(nameof(SelectedVersion));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Skipping equal values avoids repeated notifications when nested operations set
                // the busy flag more than once.
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public RelayCommand OpenReleaseNotes
        {
            // The command is created lazily on first read; the setter can replace it, and a null
            // value makes the getter build a fresh one next time.
            get => _openReleaseNotes ?? (_openReleaseNotes = new RelayCommand(async () => await ReleaseNotes()));
            set => _openReleaseNotes = value;
        }

        public bool ShowOfflineMediumSelectedPath
        {
            get => _showOfflineMediumSelectedPath;
            set
            {
                _showOfflineMediumSelectedPath = value;
                RaisePropertyChanged(nameof(ShowOfflineMediumSelectedPath));
            }
        }

        public string OfflineMediumSourcePath
        {
            get => _offlineMediumSourcePath;
            set
            {
                if (_offlineMediumSourcePath == value)
                {
                    return;
                }

                _offlineMediumSourcePath = value;
                RaisePropertyChanged(nameof(OfflineMediumSourcePath));
            }
        }

        /// <summary>
        /// No change notification: it is written by ActionChanged, reset on load, and read only
        /// when NavigateNextLogic picks the branch to run.
        /// </summary>
        public string SelectedAction { get; set; }

        public RelayCommand<object> CustomActionChanged
        {
            get => _action ?? (_action = new RelayCommand<object>(ActionChanged));
            set => _action = value;
        }

        public bool ShowInstalledProductSourceList
        {
            get => _showInstalledProductSourceList;
            set
            {
                _showInstalledProductSourceList = value;
                RaisePropertyChanged(nameof(ShowInstalledProductSourceList));
            }
        }

        public RelayCommand ViewLoaded
        {
            get => _viewLoaded ?? (_viewLoaded = new RelayCommand(async () => await UserControlLoaded()));
            set => _viewLoaded = value;
        }

        public RelayCommand SelectLocalSourcePath
        {
            get => _selectPath ?? (_selectPath = new RelayCommand(ChangeOfflineSourcePath));
            set => _selectPath = value;
        }
#pragma warning disable S3168
        internal async Task UserControlLoaded()
        {
            // Next stays disabled until ActionChanged runs or the user accepts an invalid
            // signature prompt during load.
            IsBusy = true;
            EnableNextBtn = false;
            ShowNavigationView = true;
            SelectedAction = null;
            ShowInstalledProductSourceList = false;
            // Fill Product selection combo box.
            VersionInfoDto selectedProduct = _facade.GetInstalledVersions().First();
            if (_facade.GetSelectedVersion() != null && _facade.GetSelectedVersion().IsInstalled)
                selectedProduct = _facade.GetSelectedVersion();
            ProductList = new ObservableCollection<ProductInfoDto>(_facade.GetInstalledProducts());
            // Products are matched to the preferred version by Name, not Id, falling back to the
            // first product when no name matches.
            if (ProductList?.Count(x => x.Name.Equals(selectedProduct.Name)) > 0)
            {
                SelectedProduct = ProductList.First(x => x.Name.Equals(selectedProduct.Name));
            }
            else
            {
                SelectedProduct = ProductList.First();
            }
            // Fill Releases combo box.
            VersionList = new ObservableCollection<VersionInfoDto>(_facade.GetInstalledVersions().Where(x => x.Id.Equals(SelectedProduct.Id)));
            // Matched by Label against the facade's selection; when the facade has none,
            // Equals(null) is false for every label, so the first version is chosen.
            if (VersionList.Count(x => x.Label.Equals(_facade.GetSelectedVersion()?.Label)) > 0)
            {
                SelectedVersion = VersionList.First(x => x.Label.Equals(_facade.GetSelectedVersion()?.Label));
            }
            else
            {
                SelectedVersion = VersionList.First();
            }

            // Setting the version in the facade runs off the UI thread; a signature or checksum
            // failure asks the user, and the answer decides whether Next is enabled.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    _facade.SetSelectedVersion(SelectedVersion.Label);
                }
                catch (SignatureOrChecksumException)
                {
                    bool flag = _popUp.Warning(HelpMenuStrings.SpecificationFile + SharedStrings.ComponentDoesNotContainValidSignatureAskUserToContinue, MessageBoxOption.YesNo) == MessageBoxResult.Yes;
                    EnableNextBtn = flag;
                    if (flag)
                        UpdateLog.Info("User accepted wrong signature of specification file :" + SelectedVersion.Label);
                }
                catch (Exception)
                {
                }
            });
            // The source list and selected source are read only after the background call has
            // completed.
            SourceList = new ObservableCollection<Source>(_facade.GetSourceListTypeSource());
            // Fill Installation mode combo box.
            Source tempSource = _facade.GetSelectedSource();
            // Sources are matched by SourceModeType, so a facade source with the same mode but a
            // different path still selects the list entry of that mode.
            if (SourceList.Count(x => x.SourceModeType == tempSource.SourceModeType) > 0)
            {
                SelectedSource = SourceList.First(x => x.SourceModeType == tempSource.SourceModeType);
            }
            else
            {
                SelectedSource = SourceList.First();
            }

            // The path box starts from the chosen source's LocalPath.
            OfflineMediumSourcePath = SelectedSource.LocalPath;
            // Removing before adding keeps a single subscription when the view loads more than
            // once, and subscribing last keeps the selections above from triggering the handler.
            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
            PropertyChanged += ModifyInstalledSoftwareViewModel_PropertyChanged;
            IsBusy = false;
        }

        internal void ChangeOfflineSourcePath()
        {
            // A cancelled or invalid browse yields an empty path, and a browse source is still
            // created with that empty path.
            OfflineMediumSourcePath = GetAndVerifyOfflineSourcePath();
            SelectedSource = new Source(InstallProductStrings.BrowseFromLocalOrNetworkFolder, SourceMode.BrowseFromLocalOrNetworkFolder, OfflineMediumSourcePath);
        }

        internal void ActionChanged(object commandParameter)
        {
            // A null parameter keeps the previous action, so the visibility rules below are simply
            // re-applied.
            if (commandParameter != null)
            {
                SelectedAction = commandParameter.ToString();
            }

            // Only these three actions need a source, so only they show the source list, and the
            // path box appears only for a browsed folder. For example, choosing "Repair" with a
            // BrowseFromLocalOrNetworkFolder source shows both, while "Uninstall Product" hides
            // both.
            if (SelectedAction == "AddOn" || SelectedAction == "Customize Product" || SelectedAction == "Repair")
            {
                ShowInstalledProductSourceList = true;
                if (SelectedSource.SourceModeType == SourceMode.BrowseFromLocalOrNetworkFolder)
                {
                    ShowOfflineMediumSelectedPath = true;
                }
            }
            else
            {
                ShowInstalledProductSourceList = false;
                ShowOfflineMediumSelectedPath = false;
            }

            // Next is enabled for any action, including one that NavigateNextLogic does not
            // recognise.
            EnableNextBtn = true;
        }

        /// <summary>
        /// As an async void event handler, nothing can observe its failures, so every exception,
        /// including those from the awaited version change, is caught and logged here.
        /// </summary>
        internal async void ModifyInstalledSoftwareViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("SelectedProduct"))
                {
                    // Setting SelectedVersion inside this call raises another notification, so one
                    // product change also runs the version handler through a second invocation.
                    SelectedProductPropertyChanged();
                }

                if (e.PropertyName.Equals("SelectedVersion"))
                {
                    await SelectedVersionPropertyChanged();
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
            }
        }

        internal void SelectedProductPropertyChanged()
        {
            if (SelectedProduct == null)
            {
                return;
            }
            // Version list filling.
            VersionList = new ObservableCollection<VersionInfoDto>(_facade.GetInstalledVersions().Where(x => x.Id.Equals(SelectedProduct?.Id)).ToList());
            if (VersionList != null && VersionList.Count > 0)
            {
                SelectedVersion = VersionList.First();
            }
        }

        internal async Task SelectedVersionPropertyChanged()
        {
            // When the facade already has this label, nothing is reloaded; this also stops the
            // refresh loop when a selection merely repeats the current version.
            if (_facade.GetSelectedVersion() is not null && _facade.GetSelectedVersion().Label == SelectedVersion.Label)
            {
                return;
            }

            IsBusy = true;
            await Task.Factory.StartNew(() =>
            {
                // Checked inside the task so the facade is not touched while any of the three
                // selections is missing; the source refresh below still runs.
                if (SelectedSource is null || SelectedProduct is null || SelectedVersion is null)
                {
                    return;
                }

                try
                {
                    _facade.SetSelectedVersion(SelectedVersion.Label);
                }
                catch (SignatureOrChecksumException)
                {
                    bool flag = _popUp.Warning(HelpMenuStrings.SpecificationFile + SharedStrings.ComponentDoesNotContainValidSignatureAskUserToContinue, MessageBoxOption.YesNo) == MessageBoxResult.Yes;
                    EnableNextBtn = flag;
                    if (flag)
                        UpdateLog.Info("User accepted wrong signature of specification file :" + SelectedVersion.Label);
                }
                catch (Exception exception)
                {
                    // Unlike during load, any other failure is shown to the user instead of being
                    // swallowed.
                    _popUp.Error(exception.Message, MessageBoxOption.Ok);
                }
            });
            // Same source refresh as on load, so the source choice follows the newly selected
            // version.
            SourceList = new ObservableCollection<Source>(_facade.GetSourceListTypeSource());
            // Fill Installation mode combo box.
            Source tempSource = _facade.GetSelectedSource();
            if (SourceList.Count(x => x.SourceModeType == tempSource.SourceModeType) > 0)
            {
                SelectedSource = SourceList.First(x => x.SourceModeType == tempSource.SourceModeType);
            }
            else
            {
                SelectedSource = SourceList.First();
            }

            OfflineMediumSourcePath = SelectedSource.LocalPath;
            IsBusy = false;
        }

        internal string GetAndVerifyOfflineSourcePath()
        {
            string localRepositoryPath = string.Empty;
            // The file dialog must run on the UI thread, so it is marshalled through the
            // dispatcher and its result is passed back through the captured local.
            _dispatcherWrapper.Invoke(() =>
            {
                localRepositoryPath = InternalGetAndVerifyOfflineSourcePath();
            });
            return localRepositoryPath;
        }

        private string InternalGetAndVerifyOfflineSourcePath()
        {
            string localRepositoryPath = string.Empty;
            var extensionFilter = ".sepl";
            var description = "Sepl files|ProductList.sepl";
            // The dialog is filtered to the ProductList.sepl file; the returned value is the
            // chosen file path, or empty when cancelled.
            string culturInfo = _popUp.FormsOpenFileDialogWithParameters(extensionFilter, description);
            if (!string.IsNullOrEmpty(culturInfo))
            {
                if (_fileSystemManager.FileExists(culturInfo))
                {
                    // The repository root is the folder containing that file: picking
                    // D:\media\ProductList.sepl yields D:\media. A missing file leaves the result
                    // empty.
                    localRepositoryPath = _fileSystemManager.DirectoryGetParent(culturInfo)?.ToString();
                }
            }

            return localRepositoryPath;
        }

        internal async Task ReleaseNotes()
        {
            IsBusy = true;
            try
            {
                // Release notes are fetched in the background, then the folder is opened only if
                // it exists, so a failed fetch just opens nothing.
                await Task.Factory.StartNew(() =>
                {
                    _facade.DownloadOrCopyReleaseNotes(SelectedVersion.Label);
                });
                string htmlFolderPath = _facade.GetReleaseNotesPath(SelectedVersion.Label);
                if (_fileSystemManager.DirectoryExists(htmlFolderPath))
                {
                    var hideWindow = true;
                    _dispatcherProcess.StartProcess(htmlFolderPath, hideWindow);
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                IsBusy = false;
            }
            finally
            {
                // The finally block clears the busy flag on every path, including after an
                // exception has been logged.
                IsBusy = false;
            }
        }

        protected override async Task NavigateNext()
        {
            // The logic lives in an internal method so it can be invoked and awaited directly.
            await NavigateNextLogic();
        }

        internal async Task NavigateNextLogic()
        {
            // Nothing happens until an action and all three selections exist; the busy flag and
            // Next button stay untouched in that case.
            if (SelectedAction == null || SelectedSource is null || SelectedProduct is null || SelectedVersion is null)
            {
                return;
            }

            IsBusy = true;
            EnableNextBtn = false;
            // The entire action, including popups and the switch to the next wizard state, runs on
            // a background task.
            await Task.Factory.StartNew(() =>
            {
                bool isSourceValid;
                switch (SelectedAction)
                {
                    case "Customize Product":
                        if (SelectedSource.SourceModeType != SourceMode.Online)
                        {
                            // A local repository source carries its location in Name; a browsed
                            // folder uses the path chosen in the path box.
                            string path = SelectedSource.SourceModeType == SourceMode.LocalRepository ? SelectedSource.Name : OfflineMediumSourcePath;
                            _facade.SetSelectedSource(path);
                            // When the version is not found at the source, the user can continue
                            // anyway; a false answer re-enables the screen and stops here.
                            isSourceValid = _facade.CheckVersionAvailabilityAtSelectedSource();
                            if (!isSourceValid && !GetResponse())
                            {
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                            // The handler is detached before leaving this state so later changes
                            // to the shared selections no longer trigger reloads here.
                            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
                            StateService.State = Ioc.Default.GetService<FeatureSelectionViewModel>();
                        }
                        else
                        {
                            try
                            {
                                // A failure to switch to the online source is only logged, and the
                                // availability check below still runs.
                                _facade.SetSelectedSource(SourceMode.Online);
                            }
                            catch (Exception exception)
                            {
                                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                            }

                            if (!_facade.CheckVersionAvailabilityAtSelectedSource() && !GetResponse(InstallProductStrings.VersionDoesnotExistOnServer))
                            {
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            try
                            {
                                _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                            }
                            catch (FileNotFoundException)
                            {
                                // A missing file while recording the product is reported as the
                                // version not being available, and the screen is re-enabled.
                                _popUp.Error(InstallProductStrings.VersionNotAvailable, MessageBoxOption.Ok);
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
                            StateService.State = Ioc.Default.GetService<FeatureSelectionViewModel>();
                        }

                        break;
                    case "Uninstall Product":
                        // Uninstall does its own confirmation and restores the busy flag and Next
                        // button itself when it stops early or fails.
                        UninstallProduct(SelectedVersion.Label);
                        break;
                    case "AddOn":
                        if (SelectedSource.SourceModeType != SourceMode.Online)
                        {
                            string path = SelectedSource.SourceModeType == SourceMode.LocalRepository ? SelectedSource.Name : OfflineMediumSourcePath;
                            _facade.SetSelectedSource(path);
                            isSourceValid = _facade.CheckVersionAvailabilityAtSelectedSource();
                            if (!isSourceValid && !GetResponse())
                            {
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
                            StateService.State = Ioc.Default.GetService<AddOnViewModel>();
                        }
                        else
                        {
                            _facade.SetSelectedSource(SourceMode.Online);
                            if (!_facade.CheckVersionAvailabilityAtSelectedSource() && !GetResponse(InstallProductStrings.VersionDoesnotExistOnServer))
                            {
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
                            StateService.State = Ioc.Default.GetService<AddOnViewModel>();
                        }

                        break;
                    case "Repair":
                        if (SelectedSource.SourceModeType != SourceMode.Online)
                        {
                            string path = SelectedSource.SourceModeType == SourceMode.LocalRepository ? SelectedSource.Name : OfflineMediumSourcePath;
                            _facade.SetSelectedSource(path);
                            isSourceValid = _facade.CheckVersionAvailabilityAtSelectedSource();
                            if (!isSourceValid && !GetResponse())
                            {
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
                            RepairVersionProduct();
                        }
                        else
                        {
                            try
                            {
                                _facade.SetSelectedSource(SourceMode.Online);
                            }
                            catch (Exception exception)
                            {
                                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                            }

                            // For an online repair the user gets no option to continue: an
                            // unavailable version ends the action with an error.
                            if (!_facade.CheckVersionAvailabilityAtSelectedSource())
                            {
                                _popUp.Error(InstallProductStrings.VersionNotAvailable, MessageBoxOption.Ok);
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            try
                            {
                                _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                            }
                            catch (Exception ex)
                            {
                                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                                // Recording failures are reported as a failed repair and logged
                                // with the stack trace.
                                _popUp.Error(InstallProductStrings.RepairFailed + " " + ex.Message, MessageBoxOption.Ok);
                                IsBusy = false;
                                EnableNextBtn = true;
                                return;
                            }

                            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
                            RepairVersionProduct();
                        }

                        break;
                    default:
                        // An unrecognised action just re-enables the screen without touching the
                        // facade.
                        IsBusy = false;
                        EnableNextBtn = true;
                        return;
                }

                // Reached only after a branch completes without returning early, so release notes
                // are fetched for the version after a successful customize, add-on, repair or
                // uninstall path.
                _facade.DownloadOrCopyReleaseNotes(SelectedVersion.Label);
            });
        }

        internal void RepairVersionProduct()
        {
            try
            {
                // Failures are logged, shown as a repair failure and re-enable the screen; on
                // success the busy flag and Next button are left as they are.
                _facade.RepairInstallation();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                _popUp.Error(InstallProductStrings.RepairFailed + " " + ex.Message, MessageBoxOption.Ok);
                IsBusy = false;
                EnableNextBtn = true;
            }
        }

        internal void UninstallProduct(string productLabel)
        {
            string dialog = InstallProductStrings.UninstallCompleteProduct;
            // The first prompt confirms removing the whole product; answering No re-enables the
            // screen without uninstalling.
            if (_popUp.Warning(dialog, MessageBoxOption.YesNo) == MessageBoxResult.Yes)
            {
                List<string> sharedComponentUninstallList = _facade.IsSharedComponentSelectedForUninstallation(productLabel);
                bool shouldUninstallSharedComponent = false;
                // Shared components are listed one per line. Yes removes them with the product, No
                // removes the product but keeps them, and any other answer cancels everything.
                if (sharedComponentUninstallList.Any())
                {
                    MessageBoxResult result = _popUp.Warning(HelpMenuStrings.SharedComponentUninstallation + Environment.NewLine + string.Join(Environment.NewLine, sharedComponentUninstallList), MessageBoxOption.YesNoCancel);
                    if (result == MessageBoxResult.Yes)
                    {
                        shouldUninstallSharedComponent = true;
                    }

                    // Cancel is selected. Do not uninstall anything.
                    else if (result != MessageBoxResult.Yes && result != MessageBoxResult.No)
                    {
                        EnableNextBtn = true;
                        IsBusy = false;
                        return;
                    }
                }

                try
                {
                    // Failures are logged and shown, and the screen is re-enabled; on success the
                    // busy flag and Next button are left unchanged.
                    _facade.UninstallProduct(productLabel, shouldUninstallSharedComponent);
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                    _popUp.Error(InstallProductStrings.UninstallationFailed + ex.Message, MessageBoxOption.Ok);
                    IsBusy = false;
                    EnableNextBtn = true;
                }
            }
            else
            {
                IsBusy = false;
                EnableNextBtn = true;
            }
        }

        internal bool GetResponse(string changeMessage = null)
        {
            // Without a message the warning says the folder does not exist; the two buttons let
            // the user continue or pick another medium, and the popup's boolean answer is returned
            // as is.
            string message = changeMessage is null ? InstallProductStrings.FolderDoesNotExist : changeMessage;
            return _popUp.WarningWithButtonName(message, SharedStrings.Continue, InstallProductStrings.SelectOtherMedium, MessageBoxOption.YesNo);
        }
#pragma warning restore S3168

        protected override void NavigateBack()
        {
            // Going back behaves as a cancel of the wizard, via the base class's NavigateCancel.
            base.NavigateCancel();
        }

        public override void Cleanup()
        {
            // Detaches the self-subscription made on load so the selection handlers stop running
            // once the screen is cleaned up.
            PropertyChanged -= ModifyInstalledSoftwareViewModel_PropertyChanged;
        }
    }
}
