/*
 * Drives the page where the user picks an installation source, a product and a version, and then
 * starts a fresh install, an upgrade or downgrade, or goes to customization. UserControlLoaded
 * fills the source list, subscribes InstallNewSoftwareViewModel_PropertyChanged to this object's
 * own change notifications and selects the first source. That handler then cascades: a source
 * change reloads products and versions through the facade, a product change reloads versions, and
 * a version change compares the choice with installed versions. NavigateNextLogic runs its checks
 * in order inside a task and then hands off to another state. The handler is detached before each
 * such handoff.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Helper;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = JaldeMex.Installer.Utilities.MessageBoxResult;
using Timer = System.Threading.Timer;
using UserControl = System.Windows.Controls.UserControl;

namespace JaldeMex.Installer.ViewModels
{
    using Environment = System.Environment;
    /// <summary>
    /// Inherits ShowNavigationView, EnableNextBtn, WaitLabelStatus, StateService and the
    /// NavigateNext/NavigateBack hooks overridden below from StateViewModel.
    /// </summary>
    public class InstallNewSoftwareViewModel : StateViewModel
    {
        #region private fields

        /// <summary>
        /// Every source, product, version and installation operation on this page goes through this
        /// facade.
        /// </summary>
        private readonly IFacade _facade;
        /// <summary>
        /// Shows warnings, errors and info boxes and returns the clicked button; several branches
        /// below depend on that result.
        /// </summary>
        private readonly IPopUp _popUp;
        private ObservableCollection<Source> _sourceList;
        private ObservableCollection<ProductInfoDto> _productList;
        private ObservableCollection<VersionInfoDto> _versionList;
        private Source _selectedSource;
        private ProductInfoDto _selectedProduct;
        private VersionInfoDto _selectedVersion;
        private bool _isFieldTestVersionWarningDisplayed;
        private bool _isBusy;
        private bool _isDifferentBuildInstalled;
        private bool _isReleaseNotesVisible;
        /// <summary>
        /// Set by SelectedVersionPropertyChanged when the chosen version and build are exactly what
        /// is installed; the handler's finally block keeps Next disabled while it is true.
        /// </summary>
        private bool _isInstalledVersionSelected;
        /// <summary>
        /// The installed entry that matched the current product and version; SwitchToCustomizePage
        /// passes its Label to the facade.
        /// </summary>
        private VersionInfoDto _installedProductInfo;
        private RelayCommand _openReleaseNotes;
        /// <summary>
        /// Both offline fields are written together at the end of UpdateSelectedSource: true with
        /// the chosen folder for a browsed source, false with an empty path for every other source.
        /// </summary>
        private bool _showOfflineMediumSelectedPath;
        private string _offlineMediumSourcePath;
        private RelayCommand _selectPath;
        private RelayCommand _customization;
        private RelayCommand _viewLoaded;

        #endregion

        #region constructor

        /// <summary>
        /// Only stores the dependencies; nothing is loaded until the ViewLoaded command runs
        /// UserControlLoaded.
        /// </summary>
        public InstallNewSoftwareViewModel(IFacade facade, IPopUp popUp)
        {
            _facade = facade;
            _popUp = popUp;
        }

        #endregion

        #region bindings
        public ObservableCollection<Source> SourceList
        {
            // The list setters replace whole collections and raise a notification even for the
            // same instance; only the Selected* setters feed the cascading handler.
            get => _sourceList;
            set
            {
                _sourceList = value;
                RaisePropertyChanged(() => SourceList);
            }
        }

        public ObservableCollection<ProductInfoDto> ProductList
        {
            get => _productList;

            set
            {
                _productList = value;
                RaisePropertyChanged(() => ProductList);
            }
        }

        public ObservableCollection<VersionInfoDto> VersionList
        {
            get => _versionList;

            set
            {
                _versionList = value;
                RaisePropertyChanged(() => VersionList);
            }
        }

        public Source SelectedSource
        {
            get => _selectedSource;
            set
            {
                // We use a RelayCommand to manually open file explorer and let the
                // user select the card and then we automatically select
                // Local source after closing the RelayCommand, and this causes
                // SelectedSource to become null. In this case, we need to prevent
                // that this propety is set to null, otherwise it will trigger
                // SelectedSource_PropertyChanged function and this will result
                // in a FALL to start file explorer for the second time.
                if (value?.Name == null)
                    return;

                // Without this equality guard, re-assigning the current source would re-run the
                // handler and reload every list.
                if (_selectedSource == value)
                    return;

                _selectedSource = value;
                RaisePropertyChanged(() => SelectedSource);
            }
        }

        public ProductInfoDto SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                // A null value or a null Id is ignored, so ClearProductList's null assignment
                // leaves the previous product in place.
                if (value?.Id == null) return;

                // Since at InstallNewSoftware.xaml.cs - UserControl_LOADED
                // this information is have to be adjusted at the same time,
                // but at InstallNewSoftware.xaml.cs -
                // SourceProduct_SelectionChanged
                // only if the current value updates so this check
                // has to be done twice.
                if (_selectedProduct == value) return;
                _selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);
            }
        }

        public VersionInfoDto SelectedVersion
        {
            get => _selectedVersion;
            set
            {
                // Same guard as SelectedProduct, so ClearVersionList does not reset the stored
                // version.
                if (value?.Id == null) return;

                if (_selectedVersion == value) return;
                _selectedVersion = value;

                // Keeps the field-test warning in step with the version, set before the version
                // notification fires.
                IsFieldTestVersionWarningDisplayed = _selectedVersion.IsFieldTestVersion;

                RaisePropertyChanged(() => SelectedVersion);
            }
        }

        public bool IsFieldTestVersionWarningDisplayed
        {
            get => _isFieldTestVersionWarningDisplayed;
            set
            {
                _isFieldTestVersionWarningDisplayed = value;
                RaisePropertyChanged(() => IsFieldTestVersionWarningDisplayed);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;

            set
            {
                // The equality check skips redundant notifications when nested handler runs set
                // IsBusy repeatedly.
                if (_isBusy == value) return;

                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsDifferentBuildInstalled
        {
            get => _isDifferentBuildInstalled;
            set
            {
                // Set when the same product and version are installed with a different build.
                if (_isDifferentBuildInstalled == value) return;

                _isDifferentBuildInstalled = value;
                RaisePropertyChanged(() => IsDifferentBuildInstalled);
            }
        }

        public bool IsReleaseNotesVisible
        {
            get => _isReleaseNotesVisible;
            set
            {
                _isReleaseNotesVisible = value;
                RaisePropertyChanged(() => IsReleaseNotesVisible);
            }
        }

        public bool IsInstalledVersionSelected
        {
            get => _isInstalledVersionSelected;
            set
            {
                _isInstalledVersionSelected = value;
                RaisePropertyChanged(() => IsInstalledVersionSelected);
            }
        }

        public VersionInfoDto InstalledProductInfo
        {
            get => _installedProductInfo;
            set
            {
                // Null is ignored, so the last matched installed entry persists even when a later
                // version selection finds no match.
                if (value == null) return;

                if (_installedProductInfo == value) return;

                _installedProductInfo = value;
                RaisePropertyChanged(() => InstalledProductInfo);
            }
        }

        public RelayCommand OpenReleaseNotes
        {
            // Created lazily on first access; the async lambda is not awaited by the command, and
            // ReleaseNotes logs its own exceptions.
            get => _openReleaseNotes ?? (_openReleaseNotes = new RelayCommand(async () => { await ReleaseNotes(); }));
            set => _openReleaseNotes = value;
        }

        public bool ShowOfflineMediumSelectedPath
        {
            get => _showOfflineMediumSelectedPath;
            set
            {
                _showOfflineMediumSelectedPath = value;
                RaisePropertyChanged(() => ShowOfflineMediumSelectedPath);
            }
        }

        public string OfflineMediumSourcePath
        {
            get => _offlineMediumSourcePath;
            set
            {
                if (_offlineMediumSourcePath == value) return;

                _offlineMediumSourcePath = value;
                RaisePropertyChanged(() => OfflineMediumSourcePath);
            }
        }

        public RelayCommand SelectLocalSourcePath
        {
            // Runs ChangeInstallationPath, which assigns a brand-new browse Source and so passes
            // the SelectedSource equality guard every time.
            get => _selectPath ?? (_selectPath = new RelayCommand(ChangeInstallationPath));
            set => _selectPath = value;
        }

        public RelayCommand CustomizePage
        {
            get => _customization ?? (_customization = new RelayCommand(SwitchToCustomizePage));
            set => _customization = value;
        }

        public RelayCommand ViewLoaded
        {
            // The view binds its Loaded event to this command, which makes UserControlLoaded the
            // entry point of the page.
            get => _viewLoaded ?? (_viewLoaded = new RelayCommand(UserControlLoaded));
            set => _viewLoaded = value;
        }
        #endregion

        #region main page elements' logic

        /// <summary>
        /// A function that runs when the user control (View) loaded
        /// </summary>
        public void UserControlLoaded()
        {
            ShowNavigationView = true;
            IsReleaseNotesVisible = true;
            // Source list comes from the facade; First() below throws if it is empty.
            SourceList = new ObservableCollection<Source>(_facade.GetSourceListTypeSource());
            // Removing before adding keeps exactly one subscription when the view is loaded again;
            // a doubled subscription would run every reload and dialog twice.
            PropertyChanged -= InstallNewSoftwareViewModel_PropertyChanged;
            PropertyChanged += InstallNewSoftwareViewModel_PropertyChanged;
            // Setting the first source starts the chain: the source handler loads products, which
            // selects a product and a version, each raising its own handler run.
            SelectedSource = SourceList.First();
        }

        /// <summary>
        /// Reacts only to the three Selected* properties and ignores all others. Because the
        /// product and version setters are called from inside UpdateSelectedSource and
        /// SelectedProductPropertyChanged, this handler re-enters synchronously, and each nested
        /// run clears IsBusy in its finally before the outer run ends. Exceptions from any branch
        /// are swallowed, and the finally block always runs.
        /// </summary>
        internal async void InstallNewSoftwareViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("SelectedSource") && !e.PropertyName.Equals("SelectedProduct") &&
                !e.PropertyName.Equals("SelectedVersion")) return;

            IsBusy = true;
            EnableNextBtn = false;
            try
            {
                // Only the source branch is awaited; the product and version branches run
                // synchronously.
                if (e.PropertyName.Equals("SelectedSource")) await SelectedSourcePropertyChanged();
                if (e.PropertyName.Equals("SelectedProduct")) SelectedProductPropertyChanged();
                if (e.PropertyName.Equals("SelectedVersion")) SelectedVersionPropertyChanged();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                IsBusy = false;
                // Next stays off only when the selected version and build are exactly the
                // installed ones; otherwise the user may continue.
                EnableNextBtn = !IsInstalledVersionSelected;
            }
        }

        internal async Task SelectedSourcePropertyChanged()
        {
            // Clearing first empties the bound collections before UpdateSelectedSource replaces
            // them with the new source's data.
            ClearProductList();
            ClearVersionList();
            await UpdateSelectedSource();
        }

        public void SelectedProductPropertyChanged()
        {
            // Replaces the version list with the selected product's versions, and then marks which
            // of them are installed.
            VersionList = new ObservableCollection<VersionInfoDto>(_facade.GetAvailableVersions(SelectedProduct.Id));
            UpdateVersionListInstallationStatus();
            if (VersionList.Count > 0)
            {
                // Choosing the first version raises SelectedVersion, which triggers
                // SelectedVersionPropertyChanged through the handler.
                SelectedVersion = VersionList.First();
            }
        }

        public void SelectedVersionPropertyChanged()
        {
            // Reset first, so a version with no installed match ends with both flags false.
            IsDifferentBuildInstalled = false;
            IsInstalledVersionSelected = false;

            var installedVersions = _facade.GetInstalledVersions();
            foreach (var version in installedVersions)
            {
                // Same version, different build.
                if (version.IsInstalled &&
                    version.Id == SelectedProduct.Id &&
                    SelectedVersion != null &&
                    new Version(version.Version) == new Version(SelectedVersion.Version) &&
                    new Version(version.Build) != new Version(SelectedVersion.Build))
                {
                    IsDifferentBuildInstalled = true;
                    IsInstalledVersionSelected = false;
                    InstalledProductInfo = version;
                    break;
                }
                // Same version and same build: the chosen version is already installed.
                if (version.IsInstalled &&
                    version.Id == SelectedProduct.Id &&
                    SelectedVersion != null &&
                    new Version(version.Version) == new Version(SelectedVersion.Version) &&
                    new Version(version.Build) == new Version(SelectedVersion.Build))
                {
                    IsDifferentBuildInstalled = false;
                    IsInstalledVersionSelected = true;
                    InstalledProductInfo = version;
                    break;
                }
            }
        }

        public void ClearProductList()
        {
            // Clear empties the bound collection itself; the null assignment that follows is
            // dropped by the setter guard.
            ProductList?.Clear();
            SelectedProduct = null;
        }

        public void ClearVersionList()
        {
            VersionList?.Clear();
            SelectedVersion = null;
        }

        /// <summary>
        /// Copies InstallationStatus and IsInstalled from each installed entry onto the matching
        /// item in VersionList. The count test matches on VersionBuild and Id, but the lookup takes
        /// the first item with the same VersionBuild. Any exception is swallowed, so items updated
        /// before it keep their new values.
        /// </summary>
        private void UpdateVersionListInstallationStatus()
        {
            try
            {
                // The for loop de-reference this object and internal version list has been updated, which can lead to NullReferenceException
                var installedVersions = _facade.GetInstalledVersions();
                foreach (var installedVersion in installedVersions)
                {
                    // Version list is not null, because it is generated during the .xaml.cs MainWindow_Loaded method and user can't do anything until not loaded.
                    // But version build (Major.Minor.Build.Revision) is introduced starting from 20.7.3206.0 and the old ones don't know the Build
                    // and the Revision numbers so the IsInstalled properties are initialized with wrong values and we get an exeption.
                    if (VersionList.Count(ver => ver.VersionBuild.Equals(installedVersion.VersionBuild) && ver.Id.Equals(installedVersion.Id)) > 0)
                    {
                        var detectedVersion = VersionList.First(ver => ver.VersionBuild.Equals(installedVersion.VersionBuild));
                        detectedVersion.InstallationStatus = installedVersion.InstallationStatus;
                        detectedVersion.IsInstalled = installedVersion.IsInstalled;
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Applies the selected source to the facade inside a task, and then rebuilds products and
        /// versions. It restores the facade's previously selected product by Id and version by
        /// Label when they exist in the new lists, and falls back to the first entries otherwise.
        /// It always returns 1, and errors are logged instead of thrown.
        /// </summary>
        public async Task<int> UpdateSelectedSource()
        {
            // Host applications catching and handling exceptions thrown in the Main Thread's Dispatcher can interfere with the 
            // processing of such exceptions by the Installer.The MainWindow_DispatcherUnhandledException will not
            // process the exception if the application handles it before it reaches the Dispatcher level.
            // To ensure that the exception is handled correctly we have to catch it inside here as well.
            try
            {
                // Shown while the lists reload and cleared on both the success path and the error
                // path.
                WaitLabelStatus = SharedStrings.UpdatingProductList;

                // Filled inside the task and applied to bound properties only after it completes.
                var sourcePath = string.Empty;
                var showSelectedPath = false;

                // await task.Delay(1) not works and UI not refreshed
                // use Task.Factory.StartNew
                await Task.Factory.StartNew(() =>
                {
                    switch (SelectedSource.SourceModeType)
                    {
                        case SourceMode.Online:
                            try
                            {
                                // Up to 80 one-second tries; if they fail the user is asked, and
                                // Retry allows 600 more tries. Cancel or a second failure breaks
                                // out without calling SetSelectedSource, so the facade keeps its
                                // previous source.
                                if (!IsDownloadServerAvailable(80))
                                {
                                    var clickedButton = _popUp.Warning(InstallProductStrings.DownloadServerNotReachableMessage, MessageBoxOption.RetryCancel);
                                    if (clickedButton != MessageBoxResult.Retry || !IsDownloadServerAvailable(600)) break;
                                }
                            }
                            catch (InvalidOperationException)
                            {
                                break;
                            }

                            _facade.SetSelectedSource(SourceMode.Online);
                            break;

                        case SourceMode.LocalRepository:
                            // A local repository source is passed to the facade by its Name rather
                            // than by a mode.
                            _facade.SetSelectedSource(SelectedSource.Name);
                            break;

                        case SourceMode.BrowseFromLocalOrNetworkFolder:
                            // Opens the file dialog and validates checksums; an empty result means
                            // the user cancelled or rejected an invalid medium.
                            var localRepositoryPath = GetAndVerifyOfflineSourcePath();

                            if (string.IsNullOrEmpty(localRepositoryPath))
                            {
                                // Revert back to default
                                SelectedSource = SourceList.First();
                                break;
                            }

                            showSelectedPath = true;
                            sourcePath = localRepositoryPath;

                            _facade.SetSelectedSource(localRepositoryPath);

                            break;

                        // Any other mode falls back to Online but skips the server availability
                        // check.
                        default:
                            _facade.SetSelectedSource(SourceMode.Online);
                            break;
                    }
                });

                ShowOfflineMediumSelectedPath = showSelectedPath;
                OfflineMediumSourcePath = sourcePath;

                // in case of changing source only after selecting to prevent wrong initialization
                ProductList = new ObservableCollection<ProductInfoDto>(_facade.GetAvailableProducts());

                // Example: if the facade's selected product Id is in the new list, that product is
                // re-selected; otherwise the first product is. First() throws on an empty list,
                // which the catch below logs.
                var selectedProductId = _facade.GetSelectedProduct().Id;
                if (ProductList.Count(x => x.Id == selectedProductId) > 0)
                {
                    SelectedProduct = ProductList.First(x => x.Id == selectedProductId);
                }
                else
                {
                    SelectedProduct = ProductList.First();
                }

                // Built again here even though the nested SelectedProduct handler run has already
                // built one for the same product.
                VersionList = new ObservableCollection<VersionInfoDto>(_facade.GetAvailableVersions(SelectedProduct.Id));

                // Versions are matched by Label, not by Id.
                var selectedProductVersion = _facade.GetSelectedVersion().Label;

                if (VersionList.Count(x => x.Label == selectedProductVersion) > 0)
                {
                    SelectedVersion = VersionList.First(x => x.Label == selectedProductVersion);
                }
                else
                {
                    SelectedVersion = VersionList.First();
                }

                // Runs again on the final VersionList so the installation flags apply to the
                // instances now bound.
                UpdateVersionListInstallationStatus();
                
                WaitLabelStatus = string.Empty;
            }
            catch (Exception exception)
            {
                // Logs the message and the stack trace, and the method still returns 1 to its
                // caller.
                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                WaitLabelStatus = string.Empty;
            }

            return 1;
        }

        /// <summary>
        /// Points the facade at the installed version's Label and then switches to the modify page.
        /// A signature failure disables Next and shows an error, but the state switch still
        /// happens.
        /// </summary>
        internal void SwitchToCustomizePage()
        {
            try
            {
                // Mandatory for running package's correct customization page!
                // e.g: Installing version 2.0.2 of a product then upgrading it to 2.2.1
                // then starting its client - does not work correctly
                _facade.SetSelectedVersion(InstalledProductInfo.Label);
            }
            catch (SignatureOrChecksumException)
            {
                EnableNextBtn = false;
                _popUp.Error(InstallProductStrings.SignatureOfProductSpecificationFilesNotCorrect);
            }

            // Detached before leaving so this instance no longer reacts to selection changes.
            PropertyChanged -= InstallNewSoftwareViewModel_PropertyChanged;
            StateService.State = Ioc.Default.GetService<ModifyInstalledSoftwareViewModel>();
        }

        internal void ChangeInstallationPath()
        {
            // A fresh Source instance each time, so even a repeated browse request passes the
            // equality guard and opens the dialog again.
            SelectedSource = new Source(InstallProductStrings.BrowseFromLocalOrNetworkFolder, SourceMode.BrowseFromLocalOrNetworkFolder);
        }

        /// <summary>
        /// Fetches the selected version's release notes inside a task and then opens the resulting
        /// path with the shell. IsBusy is cleared in finally on every path.
        /// </summary>
        public async Task ReleaseNotes()
        {
            // Host applications catching and handling exceptions thrown in the Main Thread's Dispatcher can interfere with the 
            // processing of such exceptions by the Installer.The MainWindow_DispatcherUnhandledException will not
            // process the exception if the application handles it before it reaches the Dispatcher level.
            // To ensure that the exception is handled correctly we have to catch it inside here as well.
            IsBusy = true;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    _facade.DownloadOrCopyReleaseNotes(SelectedVersion.Label);
                });
                var releaseNotesPath = _facade.GetReleaseNotesPath(SelectedVersion.Label);
                
                // The path is opened only when it is an existing directory; with UseShellExecute
                // set, Windows shows that folder.
                if (Directory.Exists(releaseNotesPath))
                {
                    var process = new Process
                    {
                        StartInfo = {FileName = releaseNotesPath, UseShellExecute = true}
                    };
                    process.Start();
                }
            }
            catch (Exception exception)
            {
                // Failures in the download or the process start are logged only, and no message is
                // shown to the user.
                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the folder that holds the chosen ProductList.sepl, or an empty string when the
        /// dialog is cancelled or the medium is rejected. When a checksum file exists, an invalid
        /// checksum asks the user: Yes keeps the path, and No or a SignatureOrChecksumException
        /// clears it.
        /// </summary>
        private string GetAndVerifyOfflineSourcePath()
        {
            var localRepositoryPath = string.Empty;
            var productListPath = string.Empty;
            // Open file explorer depending of the chosen system language
            System.Windows.Application.Current.Dispatcher?.Invoke(() =>
            {
                // ABOUT System.Windows.Application: using is required because there is a conflict with System.Windows.Application and System.Windows.
                var dialog = new OpenFileDialog
                {
                    DefaultExt = ".sepl",
                    Filter = "Sepl files|ProductList.sepl"
                };

                // The filter admits only files named ProductList.sepl, and the file must still
                // exist after the dialog closes.
                if (dialog.ShowDialog().Equals(DialogResult.OK) &&
                    File.Exists(dialog.FileName))
                {
                    // The repository root is the directory that contains ProductList.sepl.
                    localRepositoryPath = Directory.GetParent(dialog.FileName).ToString();
                    productListPath = dialog.FileName;
                }
            });

            // Test if the ProductList.sepl and ProductVersionList.sepl files do not have invalid checksums
            if (_facade.ChecksumFileExists(productListPath))
            {
                try
                {
                    if (!_facade.IsProductListAndProductVersionListChecksumValid(productListPath))
                    {
                        var messageResult = _popUp.Warning(
                            InstallProductStrings
                                .SignatureOfOfflineMediumProductSpecificationFilesNotCorrect,
                            MessageBoxOption.YesNo);

                        // Continuing on Yes is logged so an invalid checksum accepted by the user
                        // leaves a trace.
                        if (messageResult == MessageBoxResult.Yes)
                        {
                            UpdateLog.Info(
                                "User chooses to continue even ProductList or ProductVersionList checksum is not valid");
                        }
                        else
                        {
                            localRepositoryPath = string.Empty;
                        }
                    }
                }
                catch (SignatureOrChecksumException)
                {
                    localRepositoryPath = string.Empty;
                }
            }

            return localRepositoryPath;
        }

        /// <summary>
        /// Polls the facade once per attempt, with a one-second sleep between failures, so 80
        /// attempts wait about 80 seconds at most. A zero or negative count skips the loop and
        /// returns false. The source mode is checked after every failed try and again after the
        /// loop, so even a success throws InvalidOperationException if the source is no longer
        /// Online.
        /// </summary>
        public bool IsDownloadServerAvailable(int numberOfSeconds = 120)
        {
            var isServerAvailable = false;
            for (int i = 0; i < numberOfSeconds; i++)
            {
                if (_facade.GetServerResponse())
                {
                    isServerAvailable = true;
                    break;
                }

                // Lets a source change made in the meantime end a long wait early instead of
                // sleeping through the remaining attempts.
                if (!SelectedSource.SourceModeType.Equals(SourceMode.Online))
                    throw new InvalidOperationException(
                        "SourceMode is not Online anymore. It is changed in the meantime so ping to the download server is aborted");

                Thread.Sleep(1000);
            }

            if (!SelectedSource.SourceModeType.Equals(SourceMode.Online))
                throw new InvalidOperationException(
                    "SourceMode is not Online anymore. It is changed in the meantime so ping to the download server is aborted");

            return isServerAvailable;
        }

        /// <summary>
        /// A function that run when goes to next button in the MainWindow
        /// </summary>
        protected override async Task NavigateNext()
        {
            await NavigateNextLogic();
        }

        // NavigateNext for unit test
        internal async Task NavigateNextLogic()
        {
            if (SelectedSource == null ||
                SelectedProduct == null ||
                SelectedVersion == null)
                return;

            IsBusy = true;
            EnableNextBtn = false;

            // The returns inside the lambda end only the task; exceptions not caught inside it,
            // such as those from DownloadOrCopyReleaseNotes, surface at this await.
            await Task.Factory.StartNew(() =>
            {
                _facade.DownloadOrCopyReleaseNotes(SelectedVersion.Label);

                try
                {
                    // A signature or checksum failure gets its own message, while any other
                    // exception shows its raw text.
                    _facade.SetSelectedVersion(SelectedVersion.Label);
                }
                catch (SignatureOrChecksumException)
                {
                    EnableNextBtn = true;
                    IsBusy = false;
                    _popUp.Error(InstallProductStrings.SignatureOfProductSpecificationFilesNotCorrect);
                    return;
                }
                catch (Exception e)
                {
                    EnableNextBtn = true;
                    IsBusy = false;
                    _popUp.Error(e.Message);
                    return;
                }

                // .Result blocks the task until the requirement check finishes, including a
                // possible installer update; the architecture prompt appears only if the
                // requirement passed.
                if (!IsMinRequirementFullFilled().Result ||
                    !IsComputerArchitectureSuitable())
                {
                    IsBusy = false;
                    EnableNextBtn = true;
                    return;
                }

                // Checked only for a browsed folder, which may not contain the chosen version.
                if (SelectedSource.SourceModeType == SourceMode.BrowseFromLocalOrNetworkFolder &&
                    !_facade.CheckVersionAvailabilityAtSelectedSource())
                {
                    _popUp.Error(InstallProductStrings.WarningMessageForOfflineMedium);
                    IsBusy = false;
                    EnableNextBtn = true;
                    return;
                }

                // A single reachability check, unlike the polling done when the source is
                // selected.
                if (SelectedSource.SourceModeType == SourceMode.Online &&
                    !_facade.GetServerResponse())
                {
                    _popUp.Error(InstallProductStrings.DownloadServerNotReachable);
                    IsBusy = false;
                    EnableNextBtn = true;
                    return;
                }

                // True whenever a matching installed product line was found, whether it was
                // replaced, declined or already current, so no fresh install follows.
                if (ExecuteUpOrDowngrade())
                {
                    IsBusy = false;
                    EnableNextBtn = true;
                    return;
                }

                // Fresh install

                try
                {
                    // Registers the version for a fresh install; on failure IsBusy is cleared but
                    // Next stays disabled.
                    _facade.InsertProductInfoIntoDb(SelectedVersion.Label);
                }
                catch (Exception e)
                {
                    UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                    _popUp.Error(e.Message);
                    IsBusy = false;
                    return;
                }

                // Detach before handing over to feature selection, as on every other exit from
                // this page.
                PropertyChanged -= InstallNewSoftwareViewModel_PropertyChanged;
                IsBusy = false;
                StateService.State = Ioc.Default.GetService<FeatureSelectionViewModel>();
            });
        }

        internal bool ExecuteUpOrDowngrade()
        {
            var installedVersions = _facade.GetInstalledVersions();
            foreach (var currInstalledVersion in installedVersions)
            {
                var installedVersion = new Version(currInstalledVersion.Version);
                var selectedVersion = new Version(SelectedVersion.Version);

                #region identification about the need of upgrade

                if (currInstalledVersion.Id == SelectedProduct.Id &&
                    installedVersion.Major == selectedVersion.Major &&
                    installedVersion.Minor == selectedVersion.Minor) // For product is already installed
                {
                    if (new Version(currInstalledVersion.Build) == new Version(SelectedVersion.Build)) // For build the same
                    {
                        return true;
                    }

                    string message;
                    // Equal builds have already returned, so this branch covers strictly lower
                    // installed builds.
                    if (new Version(currInstalledVersion.Build) <= new Version(SelectedVersion.Build))
                    {
                        message = InstallProductStrings.WouldYouLikeToUpgradeTheInstalledProduct +
                                  " (" + currInstalledVersion.Name + " " + currInstalledVersion.VersionBuild + ") ?";
                    }
                    else
                    {
                        message = InstallProductStrings.WouldYouLikeToDowngradeTheInstalledProduct +
                                  " (" + currInstalledVersion.Name + " " + currInstalledVersion.VersionBuild + ") ?";
                    }

                    // There are version updates for a product that was already installed (e.g: a feature pack to upgrade to version 5.6.9)
                    var selectedOption = _popUp.Warning(message, MessageBoxOption.YesNo);
                    // Any answer other than Yes keeps the user on this page.
                    if (selectedOption != MessageBoxResult.Yes) return true;

                    var newComponentsAfterMigration = _facade.GetNewComponentNames(currInstalledVersion.Label);
                    var reinstallNewComponents = false;
                    // New components are asked about only when the list is non-empty. Cancel
                    // aborts, Yes reinstalls them, and No replaces the version without them.
                    if (newComponentsAfterMigration?.Count > 0)
                    {
                        var selectedOpt = _popUp.Info(InstallProductStrings.FollowingComponentsAreNew +
                                                 string.Join(", ", newComponentsAfterMigration), MessageBoxOption.YesNoCancel);
                        switch (selectedOpt)
                        {
                            case MessageBoxResult.Cancel:
                                return true;
                            case MessageBoxResult.Yes:
                                reinstallNewComponents = true;
                                break;
                        }
                    }

                    // We have to remove the PropertyChanged handler because the dialogs would open two times
                    PropertyChanged -= InstallNewSoftwareViewModel_PropertyChanged;
                    try
                    {
                        // The installed Label is replaced with the selected one, and the user's
                        // answer about new components is passed through.
                        _facade.ReplaceVersion(currInstalledVersion.Label, SelectedVersion.Label,
                            reinstallNewComponents);
                    }
                    catch (Exception e)
                    {
                        UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                        _popUp.Error(SharedStrings.InstallationWasNotSuccessful + " " + e.Message);
                        // On failure the app moves to the recovery state; the method still returns
                        // true, so NavigateNextLogic stops.
                        StateService.SwitchState<RecoveryComponentViewModel>();
                    }

                    return true;
                }

                #endregion
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the facade reports the minimum requirement as met. Otherwise it
        /// offers an installer update, shows any update error as info, re-enables Next and returns
        /// false, even after a successful update.
        /// </summary>
        public async Task<bool> IsMinRequirementFullFilled()
        {
            if (_facade.IsProductMinRequirementFullFilled(SelectedVersion.MeiMinimumInstalledVersion)) return true;

            if (_popUp.Warning(InstallProductStrings.MEINotSupportedError + " " +
                               InstallProductStrings.CheckForNewerVersion, MessageBoxOption.YesNo) == MessageBoxResult.Yes)
            {
                IsBusy = true;
                EnableNextBtn = false;
                try
                {
                    await _facade.UpdateInstaller();
                }
                catch (Exception e)
                {
                    _popUp.Info(e.Message);
                }
            }

            EnableNextBtn = true;
            return false;
        }

        /// <summary>
        /// Only 64 bit support
        /// </summary>
        public bool IsComputerArchitectureSuitable()
        {
            if (SelectedVersion.IsInstalled) return true;

            if (_facade.IsComputerArchitectureSuitable()) return true;

            var result = _popUp.Warning(InstallProductStrings.ComputerArchitectureNotSuitableWarning, MessageBoxOption.YesNo) ==
                         MessageBoxResult.Yes;
            // Reached only on the prompt path, so Next is usable again whichever answer was given.
            EnableNextBtn = true;

            return result;
        }

        protected override void NavigateBack()
        {
            // We have to remove the PropertyChanged handler because the dialogs would open two times
            PropertyChanged -= InstallNewSoftwareViewModel_PropertyChanged;
            base.NavigateBack();
        }
        #endregion

        /// <summary>
        /// Nothing is released here; the handler is detached on navigation and in the finalizer.
        /// </summary>
        public override void Cleanup()
        {

        }

        ~InstallNewSoftwareViewModel()
        {
            // Runs only when the instance is garbage-collected, as a last detach of its own
            // handler.
            PropertyChanged -= InstallNewSoftwareViewModel_PropertyChanged;
        }
    }
}
