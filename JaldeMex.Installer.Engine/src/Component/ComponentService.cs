/*
 * Coordinates choosing, fetching, extracting, installing, uninstalling, repairing and replacing
 * the components of a product version, and re-raises the progress of that work as its own events.
 * Callers mark components through the selection methods. ExecuteComponents then turns those marks
 * into uninstall, install and repair lists held by the install/uninstall handler and stores them
 * as pending actions. It then locates or downloads the package files and runs uninstallation,
 * repair and installation in that order. The version handler's selected version and selected
 * source are shared state read by most methods, so they must be set before selecting or executing.
 * Pending actions stored in the database let SelectPendingActions rebuild the lists of an
 * interrupted run, and JSON export and import write a selection to a file and read it back.
 */
namespace JaldeMex.Installer.Engine.Component
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Data.Structures;
    using Database;
    using DiskSpace;
    using Download;
    using Extractor;
    using Logging;
    using Manifest.CDSPackage;
    using Microsoft.Win32;
    using MsiSeviceHandler;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using CDSPackage;
    using Cryptography;
    using Environment;
    using LocalOfferCode;
    using Manifest;
    using Manifest.SecoPackage;
    using OnlineHelp;
    using Properties;
    using RequiredComponents;
    using RepositoryService.Client;
    using Utilities;
    using VersionAndProduct;
    using WindowsApi;

    /// <summary>
    ///     The main component management class to keep track of the selection, installation, uninstallation and reparation of all independent components.
    /// </summary>
    public class ComponentService : IComponentService
    {
        /// <summary>
        ///     The database service.
        /// </summary>
        private readonly IDatabaseService _databaseService;

        /// <summary>
        ///     The disk space service.
        /// </summary>
        private readonly IDiskSpaceService _diskSpaceService;

        /// <summary>
        ///     The required component service.
        /// </summary>
        private readonly RequiredComponentService _requiredComponentService;

        /// <summary>
        ///     The local offer code service.
        /// </summary>
        private readonly ILocalOfferCodeService _localOfferCodeService;

        /// <summary>
        ///     The version handling service.
        /// </summary>
        private readonly IVersionHandler _versionHandler;

        /// <summary>
        ///     The component selection handler.
        /// </summary>
        private readonly ComponentSelectionHandler _componentSelectionHandler;

        /// <summary>
        ///     The pending actions handler.
        /// </summary>
        private readonly PendingActionsHandler _pendingActionsHandler;

        /// <summary>
        ///     The download service.
        /// </summary>
        private readonly IDownloadService _downloadService;

        /// <summary>
        ///     The add on handler.
        /// </summary>
        private readonly AddOnHandler _addOnHandler;

        /// <summary>
        ///     The install/uninstall handler.
        /// </summary>
        private readonly InstallUninstallHandler _installUninstallHandler;

        /// <summary>
        ///     The extraction service.
        /// </summary>
        private readonly IExtractorService _extractionService;

        /// <summary>
        ///     The CDS package handler.
        /// </summary>
        private readonly CdsPackageHandler _cdsPackageHandler;

        /// <summary>
        ///     The dependency extractor.
        /// </summary>
        private readonly ComponentDependencyExtractor _componentDependencyExtractor;

        /// <summary>
        ///     The online help service.
        /// </summary>
        private readonly IOnlineHelpService _onlineHelpService;

        /// <summary>
        ///     The file system manager.
        /// </summary>
        private readonly IFileSystemManager _fileSystemManager;


        /// <summary>
        ///     Disposition flag.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Stores the injected services and builds the internal handlers on top of them, so the
        /// selection, pending-action, add-on, install/uninstall and package handlers all share one
        /// version handler and one database service. A change to the selected version is therefore
        /// seen by all of them at once. The add-on handler is passed into the install/uninstall
        /// handler and also kept here. Event wiring runs last because it needs both handlers to
        /// exist.
        /// </summary>
        public ComponentService(IVersionHandler versionHandler, IDatabaseService databaseService,
            IDownloadService downloadService, IBasicComponentHandler basicComponentHandler,
            RequiredComponentService requiredComponentService, DiskSpaceService diskSpaceService,
            ILocalOfferCodeService localOfferCodeService, IOnlineHelpService onlineHelpService,
            IMsiHandler msiHandler, IExtractorService extractorService, IFileSystemManager fileSystemManager)
        {
            _diskSpaceService = diskSpaceService;
            _requiredComponentService = requiredComponentService;
            _versionHandler = versionHandler;
            _databaseService = databaseService;
            _localOfferCodeService = localOfferCodeService;
            _onlineHelpService = onlineHelpService;
            _downloadService = downloadService;
            _fileSystemManager = fileSystemManager;
            // The selection handler receives only the version handler; SelectComponent,
            // UnselectComponent, CleanUpSelection and AutoSelectInstalledComponentsDependencies
            // all go through this one instance.
            _componentSelectionHandler = new ComponentSelectionHandler(_versionHandler);
            _pendingActionsHandler = new PendingActionsHandler(_databaseService, _versionHandler, downloadService);
            _addOnHandler = new AddOnHandler(_versionHandler, _databaseService, downloadService, _fileSystemManager);
            _extractionService = extractorService;
            // The copy/paste handler is created only to be handed to the install/uninstall
            // handler; this class keeps no reference of its own to it.
            CopyPasteComponentHandler copyPasteComponentHandler =
                new CopyPasteComponentHandler(_databaseService, fileSystemManager);
            _installUninstallHandler = new InstallUninstallHandler(_versionHandler, _extractionService,
                _databaseService, basicComponentHandler, _onlineHelpService, msiHandler, fileSystemManager,
                copyPasteComponentHandler, _addOnHandler);
            // Two package layers are stacked here: the repository client handler is built from the
            // basic component handler's repository service handler and wrapped in an installer,
            // which the CDS handler then uses. Every CDS method further down delegates to this
            // single instance.
            _cdsPackageHandler = new CdsPackageHandler(_databaseService, _versionHandler, basicComponentHandler,
                new CdsPackageInstaller(basicComponentHandler,
                    new RepositoryService.Client.CDSPackageHandler(basicComponentHandler.RepositoryServiceHandler)));
            _componentDependencyExtractor = new ComponentDependencyExtractor();
            // Starts as an empty list so the property is not null before DownloadComponents
            // replaces it with the caller's list.
            ComponentsToDownload = new List<ComponentInfo>();
            // Must follow the construction above, since it attaches to events of the
            // install/uninstall handler, the add-on handler and the download service;
            // UnsubscribeEvents detaches them again in Dispose.
            SubScribeEvents();
        }

        /// <summary>
        ///     Occurs when [execution started event].
        /// </summary>
        #region Events

        public event EventHandler ExecutionStartedEvent;

        /// <summary>
        ///     Occurs when [execution completed event].
        /// </summary>
        public event EventHandler<ActionCompletedEventArgs> ExecutionCompletedEvent;

        /// <summary>
        ///     Occurs when download manager progress event.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadManagerProgressEvent;

        /// <summary>
        ///     Occurs when [installer progress event].
        /// </summary>
        public event EventHandler<InstallerProgressEventArgs> InstallerProgressEvent;

        /// <summary>
        ///     Occurs when [download action start event].
        /// </summary>
        public event EventHandler<InstallerActionEventArgs> DownloadActionStartEvent;

        /// <summary>
        ///     Occurs when [external component installation event].
        /// </summary>
        public event EventHandler<InstallerActionEventArgs> InstallActionStartEvent;


        /// <summary>
        ///     Occurs when [reboot required component event].
        /// </summary>
        public event EventHandler<RebootRequiredEventArgs> RebootRequiredComponentEvent;

        /// <summary>
        ///     Occurs when component pack wrong checksum.
        /// </summary>
        public event EventHandler<WrongChecksumOrSignatureEventArgs> WrongChecksumOrSignatureEvent;

        /// <summary>
        ///     Occurs when msi installer progress event.
        /// </summary>
        public event EventHandler<MsiProgressEventArgs> MsiInstallerProgressEvent;

        #endregion Events

        /// <summary>
        ///     Gets or sets the components which will be downloaded.
        /// </summary>
        public List<ComponentInfo> ComponentsToDownload { get; set; }

        /// <summary>
        ///     Gets or sets the installable components.
        /// </summary>
        /// <value>
        ///     The installable components.
        /// </value>
        public List<ComponentInfo> InstallableComponents
        {
            // The three action lists are stored in the install/uninstall handler, not in this
            // class. Reading or assigning through these properties acts on the same lists that the
            // next StartUninstallation, StartReparation and StartInstallation calls process.
            get => _installUninstallHandler.InstallableComponents;
            set => _installUninstallHandler.InstallableComponents = value;
        }

        /// <summary>
        ///     Gets or sets the unInstallable components.
        /// </summary>
        /// <value>
        ///     The unInstallable components.
        /// </value>
        public List<ComponentInfo> UninstallableComponents
        {
            get => _installUninstallHandler.UnInstallableComponents;
            set => _installUninstallHandler.UnInstallableComponents = value;
        }

        /// <summary>
        ///     Gets or sets the repair components.
        /// </summary>
        /// <value>
        ///     The repair components.
        /// </value>
        public List<ComponentInfo> RepairComponents
        {
            get => _installUninstallHandler.RepairComponents;
            set => _installUninstallHandler.RepairComponents = value;
        }

        /// <summary>
        /// When true, GetInstallableComponents also appends each installed component that has an
        /// upgrade code, supports language feature changes, is not external, not an add-on, not
        /// bound to another product label and not marked for uninstall. A language-only change can
        /// therefore send those components through installation again.
        /// </summary>
        public bool UpdateLanguages { get; set; }

        /// <summary>
        ///     Selects all not yet installed, unlocked components of the selected version and executes the installation.
        /// </summary>
        public void InstallFullProduct()
        {
            // Marks each component of the selected version that is not installed and is not an
            // add-on, and that either carries no local offer id or has been unlocked. Locked offer
            // components and add-ons stay unmarked. ExecuteComponents then runs with its defaults,
            // so the lists are rebuilt from these marks plus their dependencies.
            InstallerProductConfiguration selectedProduct = _versionHandler.SelectedVersion;
            foreach (var component in selectedProduct.Components)
            {
                if (!component.IsInstalled && (component.LocalOfferId == null || component.IsLocalOfferCodeUnlocked))
                {
                    if (!component.IsAddOn)
                    {
                        // Latest-version selection is requested here, the same as for name-based
                        // selection in SelectLatestComponents.
                        SelectComponent(selectedProduct.Label, component.Label, true);
                    }
                }
            }

            ExecuteComponents();
        }

        /// <summary>
        ///     Uninstall the product
        /// </summary>
        /// <param name="productLabel"></param>
        public void UninstallProduct(string productLabel, bool forceUninstallationOfSharedComponents = false)
        {
            // The version handler's list replaces the uninstall list directly. ExecuteComponents
            // is told to keep the prepared lists instead of rebuilding them from marks, and to
            // pass the product-uninstall flag on to StartUninstallation.
            List<ComponentInfo> productComponents =
                _versionHandler.GetListOfUninstallableComponents(productLabel,
                    forceUninstallationOfSharedComponents);
            _installUninstallHandler.UnInstallableComponents = productComponents;
            ExecuteComponents(true, true);

            // After execution the list is queried again with forcing on. Only when nothing is left
            // for the label is the selected version marked not installed, on the object and in the
            // database, and the handler refreshed. A null list does not qualify, because null
            // compared with 0 is false.
            if (_versionHandler.GetListOfUninstallableComponents(productLabel, true)?.Count == 0)
            {
                _versionHandler.SelectedVersion.IsInstalled = false;
                _databaseService.UpdateProductStatus(_versionHandler.SelectedVersion, false, _versionHandler.SelectedVersion.InstallationPath);
                _versionHandler.UpdateVersionHandler();
            }

            // Returns only after a fixed two-second pause that follows the status update.
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        ///     Repairs the product.
        /// </summary>
        public void RepairSelectedVersion()
        {
            InstallerProductConfiguration selectedInstalledProduct = _versionHandler.SelectedVersion;
            // The repair list is replaced rather than appended to, so earlier repair candidates do
            // not carry over. Qualifying components are installed ones that are not add-ons, not
            // external, not bound to another product label, not skipped on full uninstallation and
            // not excluded from repair.
            _installUninstallHandler.RepairComponents = new List<ComponentInfo>();
            foreach (ComponentInfo component in selectedInstalledProduct.Components.Where(x =>
                x.IsInstalled && !x.IsAddOn && !x.SkipComponentOnFullUninstallation && !x.IsExternalComponent &&
                x.CorrespondingProductLabel == null && !x.ExcludeFromRepairOperation))
            {
                // Prerequisites are inserted at index 0 so they are repaired first. Because each
                // new one goes in front, several prerequisites end up in reverse order. Example:
                // candidates A, P1, B, P2, where P1 and P2 are prerequisites, give the order P2,
                // P1, A, B.
                if (component.IsPrerequisite)
                {
                    _installUninstallHandler.RepairComponents.Insert(0, component);
                }
                else
                {
                    _installUninstallHandler.RepairComponents.Add(component);
                }
            }

            // Passing true makes ExecuteComponents use the lists as they stand, instead of
            // clearing the install and uninstall lists and rebuilding them from the selection
            // marks.
            ExecuteComponents(true);
        }

        /// <summary>
        ///     Executes the selected components.
        /// </summary>
        public void ExecuteComponents(bool ignoreCleanUpInstallerComponents = false, bool uninstalProduct = false)
        {
            // Captured once at entry and used for logging, the other-build check, uninstallation
            // and the final CleanUpSelection.
            string productLabel = _versionHandler.SelectedVersion.Label;

            // The architecture and .NET 3.5 checks run before the try block. When they throw, no
            // start or completion event is raised and the selection is not cleaned up; the caller
            // receives the exception directly. Both checks read the current marks through
            // GetInstallableComponents, not the handler's lists.
            List<string> componentArchitectures = CheckArchitectureOfSelectedComponents();
            if (componentArchitectures.Count > 0)
            {
                UpdateLog.Error(Resources.ComputerArchtictureNotSuitableError +
                                string.Join(", ", componentArchitectures));
                throw new ComponentServiceException(Resources.ComputerArchtictureNotSuitableError +
                                                    string.Join(", ", componentArchitectures));
            }

            // Throws only when .NET 3.5 is missing and at least one installable component requires
            // it; the message ends with the component names joined by commas.
            List<ComponentInfo> dotNet35Components = GetSelectedComponentsWhichNeedDotNet35();
            if (dotNet35Components.Count > 0)
            {
                var dotNet35ComponentNames = dotNet35Components.Select(x => x.Name);

                UpdateLog.Error(Resources.DotNetRequired +
                                string.Join(", ", dotNet35ComponentNames));
                throw new RequiredComponentException(Resources.DotNetRequired +
                                                     string.Join(", ", dotNet35ComponentNames));
            }

            // Set only by the outer catch. The finally block needs it because a run can fail after
            // some components have already reached their target state.
            bool executionFailed = false;
            try
            {
                UpdateLog.Info("Execute components; selected product: " + productLabel + "; source is " +
                               _versionHandler.SelectedSource.SourceModeType);
                // This check sits inside the try, so a shortage surfaces as a
                // ComponentServiceException wrapping the DiskSpaceException, and the finally block
                // still reports completion as failed. GetRequiredSpace itself reports installation
                // as possible when its calculation fails.
                if (!GetRequiredSpace().IsInstallationPossible)
                {
                    throw new DiskSpaceException(Resources.InstallationIsNotPossibleDueToRequiredSpace);
                }

                // Raised after the space check, so a run refused for lack of space reports a
                // failed completion without any start event before it.
                RaiseExecutionStartedEvent();
                // With the default false, both lists are emptied in place and rebuilt.
                // Dependencies of installed components are auto-selected first so that
                // GetInstallableComponents, which reads the marks, includes them. Repair, product
                // uninstall and version replacement prepare the lists themselves and pass true to
                // keep them.
                if (!ignoreCleanUpInstallerComponents)
                {
                    ClearInstallComponents();
                    ClearUnInstallComponents();
                    AutoSelectInstalledComponentsDependencies(productLabel);
                    _installUninstallHandler.InstallableComponents = GetInstallableComponents();
                    _installUninstallHandler.UnInstallableComponents = GetUnInstallableComponents();
                }

                // The lists are written to the database as pending actions before any work starts,
                // which is what SelectPendingActions later reads back to resume an interrupted
                // run.
                AddPendingActions(_installUninstallHandler.UnInstallableComponents,
                    _installUninstallHandler.InstallableComponents, _installUninstallHandler.RepairComponents);

                try
                {
                    UpdateLog.Info("Installer version: " + MsiHandlerUtilityMethods.GetMeiInstalledVersion());
                    UpdateLog.Info("Selected components for uninstallation: " +
                                   string.Join(", ", _installUninstallHandler.UnInstallableComponents.Select(x => x.Label)));
                    UpdateLog.Info("Selected components for installation: " +
                                   string.Join(", ", _installUninstallHandler.InstallableComponents.Select(x => x.Label)));
                    UpdateLog.Info("Selected components for reparation: " +
                                   string.Join(", ", _installUninstallHandler.RepairComponents.Select(x => x.Label)));
                    if (_onlineHelpService.SelectedLanguagesForInstallation != null)
                    {
                        UpdateLog.Info("selected help languages for installation: " +
                                       string.Join(", ", _onlineHelpService.SelectedLanguagesForInstallation));
                    }

                    if (_onlineHelpService.SelectedLanguagesForUninstallation != null)
                    {
                        UpdateLog.Info("selected help languages for uninstallation: " +
                                       string.Join(", ", _onlineHelpService.SelectedLanguagesForUninstallation));
                    }
                }
                catch (Exception)
                {
                    // Logging failures must not stop the execution.
                }

                Func<InstallerProductConfiguration, bool> isOtherBuildOfSelectedVersion = x =>
                    x.Id == _versionHandler.SelectedVersion.Id && x.Label != productLabel &&
                    new Version(x.Version).Major == new Version(_versionHandler.SelectedVersion.Version).Major &&
                    new Version(x.Version).Minor == new Version(_versionHandler.SelectedVersion.Version).Minor;

                string installedBuildLabel = string.Empty;
                // When several installed builds match, only the first one is used.
                if (_versionHandler.InstalledVersions.Count(isOtherBuildOfSelectedVersion) > 0)
                {
                    installedBuildLabel = _versionHandler.InstalledVersions.First(isOtherBuildOfSelectedVersion).Label;
                }

                // Install work takes precedence over repair: the files fetched and extracted
                // belong to the install list when it has entries, otherwise to the repair list.
                // For an uninstall-only run the list stays empty and nothing is fetched.
                List<ComponentInfo> componentsToProcess = new List<ComponentInfo>();
                if (_installUninstallHandler.InstallableComponents?.Count > 0)
                {
                    componentsToProcess = _installUninstallHandler.InstallableComponents;
                }
                else if (_installUninstallHandler.RepairComponents?.Count > 0)
                {
                    componentsToProcess = _installUninstallHandler.RepairComponents;
                }

                try
                {
                    // Registers the installer executable under the 32-bit view of the machine-wide
                    // RunOnce key, whose values Windows runs once at the next logon, so a reboot
                    // during execution starts the installer again. The value is deleted after
                    // installation. A missing key is skipped by the null-conditional call, and any
                    // other failure is ignored so it cannot block the run.
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true)
                        ?.SetValue("StartSEInstaller",
                            "C:\\Program Files (x86)\\JaldeMex\\JaldeMex Software Installer\\JaldeMexSoftwareInstaller.exe");
                }
                catch (Exception)
                {
                }

                // StartDownload and StartExtraction each return a task running in the background,
                // and neither is awaited here, so uninstallation can proceed while files are
                // fetched. Extraction starts only when parallel extraction is enabled in the
                // settings. Each component's ComponentFileResponse carries the download outcome to
                // the later steps.
                StartDownload(componentsToProcess);
                if (SettingsSerializer.Settings.ParallelExtractionModeEnabled)
                {
                    StartExtraction(componentsToProcess);
                }

                // When another build of the same version is installed, that build's label is
                // uninstalled instead of the selected label, with the product flag forced to
                // false. The database's basic installed items are then updated with the old and
                // new labels.
                if (!string.IsNullOrEmpty(installedBuildLabel))
                {
                    _installUninstallHandler.StartUninstallation(installedBuildLabel, _cdsPackageHandler, false);
                    _databaseService.UpdateBasicInstalledItems(installedBuildLabel, productLabel);
                }
                else
                {
                    _installUninstallHandler.StartUninstallation(productLabel, _cdsPackageHandler, uninstalProduct);
                }

                // The order is fixed: uninstallation, then repair, then installation.
                _installUninstallHandler.StartReparation();
                _installUninstallHandler.StartInstallation();

                try
                {
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                        .OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true)
                        ?.DeleteValue("StartSEInstaller");
                }
                catch (Exception)
                {
                }

                try
                {
                    // Only in online mode is the secos subfolder of the download path deleted;
                    // local modes take package files from the source path directly. A failed
                    // delete is logged as information and does not fail the run.
                    if (_versionHandler.SelectedSource.SourceModeType == SourceMode.Online)
                    {
                        Utility.DeleteDirectory(Path.Combine(SettingsSerializer.Settings.DownloadPath, "secos"));
                    }
                }
                catch (Exception deleteException)
                {
                    UpdateLog.Info(deleteException.Message + Environment.NewLine + deleteException.StackTrace);
                }
            }
            catch (Exception exception)
            {
                // Any exception from the try, including the disk space check, is logged with its
                // stack trace and rethrown as a ComponentServiceException that keeps the original
                // as inner exception.
                executionFailed = true;
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
                throw new ComponentServiceException(exception.Message, exception);
            }
            finally
            {
                // Runs on success and on failure. The version handler is refreshed, then the
                // install/uninstall handler is disposed and resubscribed so the same instance is
                // ready for the next execution. Errors in that cleanup are logged and swallowed so
                // the completion event is still raised.
                _versionHandler.UpdateVersionHandler();
                try
                {
                    _versionHandler.WriteVersionInstallationInformationForSesu();
                    _installUninstallHandler.Dispose();
                    _installUninstallHandler.SubscribeEvents();
                }
                catch (Exception cleanUpException)
                {
                    UpdateLog.Error(cleanUpException.Message + "\n" + cleanUpException.StackTrace);
                }

                // Success requires every uninstall entry to be no longer installed, every install
                // entry to be installed, and no exception. Example: three installable components
                // of which two report installed give 2 != 3, so false is reported. Two empty lists
                // count as success. The repair list is not part of this check. The lists are read
                // here, before CleanUpSelection empties them.
                if (_installUninstallHandler.UnInstallableComponents.Count(x => !x.IsInstalled) ==
                    _installUninstallHandler.UnInstallableComponents.Count &&
                    _installUninstallHandler.InstallableComponents.Count(x => x.IsInstalled) ==
                    _installUninstallHandler.InstallableComponents.Count && !executionFailed)
                {
                    RaiseExecutionCompletedEvent(true);
                }
                else
                {
                    RaiseExecutionCompletedEvent(false);
                }

                // Clears the marks for the captured label, resets the download cancellation status
                // and empties both lists, after subscribers have been told the outcome.
                CleanUpSelection(productLabel);
            }
        }


        /// <summary>
        ///     Replaces the version.
        /// </summary>
        /// <param name="oldProductLabel">The old product label.</param>
        /// <param name="newProductLabel">The new product label.</param>
        /// <param name="installNewComponents">if set to <c>true</c> [install new components].</param>
        public void ReplaceVersion(string oldProductLabel, string newProductLabel, bool installNewComponents)
        {
            // Both labels are validated first: the old one must be installed and the new one
            // available, otherwise an ArgumentException is thrown before anything is written to
            // the database.
            if (_versionHandler.InstalledVersions.Count(x => x.Label == oldProductLabel) < 1)
            {
                throw new ArgumentException(oldProductLabel + " is not installed");
            }

            if (_versionHandler.AvailableVersions.Count(x => x.Label == newProductLabel) < 1)
            {
                throw new ArgumentException(newProductLabel + " is not available");
            }

            InstallerProductConfiguration newVersion = _versionHandler.AvailableVersions.First(
                x => x.Label == newProductLabel);
            // The new version object comes from AvailableVersions by label, independent of which
            // version is selected, and the selected version information is stored before any list
            // is built.
            _versionHandler.InsertSelectedVersionInfoIntoDb();
            // Replacement candidates are the old product's installed components that are not
            // add-ons, not external and not bound to another product label.
            List<ComponentInfo> installedComponents =
                _versionHandler.InstalledVersions.Where(x => x.Label.Equals(oldProductLabel))
                    .First()
                    .Components.Where(
                        component =>
                            component.IsInstalled && !component.IsAddOn && !component.IsExternalComponent &&
                            string.IsNullOrEmpty(component.CorrespondingProductLabel)).Select(component => component)
                    .ToList();
            List<ComponentInfo> installableComponents = new List<ComponentInfo>();
            List<ComponentInfo> installedComponentsToRemove = new List<ComponentInfo>();
            foreach (ComponentInfo installedComponent in installedComponents)
            {
                // Every same-named, non-add-on, non-external entry of the new version is compared
                // with the installed component; one name may match several entries.
                List<ComponentInfo> componentsFromTheNewVersion = newVersion.Components.Where(x =>
                        x.Name == installedComponent.Name && !x.IsAddOn && !x.IsExternalComponent &&
                        string.IsNullOrEmpty(x.CorrespondingProductLabel))
                    .ToList();
                List<ComponentInfo> installableComponentsFromTheNewVersion = new List<ComponentInfo>();
                bool uninstallInstalledComponent = false;

                foreach (ComponentInfo component in componentsFromTheNewVersion)
                {
                    // A non-shared component whose Version and Build both equal the installed ones
                    // sets the flag, which keeps the installed copy off the removal list. Another
                    // same-named entry in the loop can still be picked for installation.
                    if (!installedComponent.IsSharedComponent() && new Version(component.Version) ==
                        new Version(installedComponent.Version) &&
                        new Version(component.Build) == new Version(installedComponent.Build))
                    {
                        uninstallInstalledComponent = true; //In this case, the component shouldn't be installed nor uninstalled
                    }
                    else if (!(installedComponent.IsSharedComponent() || installedComponent.IsPrerequisite) ||
                             !(installedComponent.MsiVersionString != null &&
                               new Version(installedComponent.MsiVersionString) >
                               new Version(component.MsiVersionString) ||
                               installedComponent.Version != null && installedComponent.Build != null &&
                               new Version(installedComponent.Version) >= new Version(component.Version) &&
                               new Version(installedComponent.Build) >= new Version(component.Build)))
                    {
                        // Only the first qualifying entry per name is taken.
                        if (installableComponentsFromTheNewVersion.Count(x => x.Name == installedComponent.Name) == 0)
                        {
                            installableComponentsFromTheNewVersion.Add(component);
                        }
                    }
                }

                // The installed component is queued for removal only when a replacement was chosen
                // and no identical non-shared entry was found.
                if (!uninstallInstalledComponent &&
                    installableComponentsFromTheNewVersion.Count(x => x.Name == installedComponent.Name) > 0)
                {
                    installedComponentsToRemove.Add(installedComponent);
                }

                foreach (ComponentInfo installableComponent in installableComponentsFromTheNewVersion)
                {
                    // Reference equality keeps one entry per object across all installed
                    // components. Prerequisites with an upgrade code go to the front so they
                    // install first, in reverse order of discovery when there are several.
                    if (!installableComponents.Any(component => component == installableComponent))
                    {
                        if (installableComponent.UpgradeCode != null && installableComponent.IsPrerequisite)
                        {
                            installableComponents.Insert(0, installableComponent);
                        }
                        else
                        {
                            installableComponents.Add(installableComponent);
                        }
                    }
                }
            }

            // The version handler turns the removal candidates into the uninstall list for the old
            // label, and the install list is replaced outright.
            _installUninstallHandler.UnInstallableComponents =
                _versionHandler.GetUninstallationList(oldProductLabel, installedComponentsToRemove);
            _installUninstallHandler.InstallableComponents = installableComponents;
            /* Keeping what was already installed in terms of languages.
             * => we are not assiging installable/uninstallabel system when installing a new version. Therefore, we keep already the same languages.
             * However for the fun4plants we need to keep the already installed languages even if they are added as per the new version.
             */
            InstallerProductConfiguration oldInstallerProductVersion = _versionHandler.InstalledVersions
                .Where(x => x.Label.Equals(oldProductLabel)).First();
            // With installNewComponents, components whose names are new in the target version are
            // added when GetNewComponents finds them in the counterpart of a set that was
            // installed in the old version.
            if (installNewComponents)
            {
                List<ComponentInfo> newComponents = GetNewComponents(oldInstallerProductVersion, newVersion);
                foreach (ComponentInfo newComponent in newComponents.Where(newComponent =>
                    !_installUninstallHandler.InstallableComponents.Contains(newComponent)))
                {
                    _installUninstallHandler.InstallableComponents.Add(newComponent);
                }
            }

            // Installed components whose names no longer exist in the new version are inserted at
            // the front of the uninstall list, ahead of the replaced ones.
            List<ComponentInfo> previouslyInstalledComponents =
                oldInstallerProductVersion.Components.Where(n =>
                    n.IsInstalled && !newVersion.Components.Select(n1 => n1.Name).Contains(n.Name)).ToList();
            _installUninstallHandler.UnInstallableComponents.InsertRange(0, previouslyInstalledComponents);
            // Dependencies are auto-selected for the new label. Any component that
            // GetInstallableComponents then reports and the install list lacks is appended;
            // GetInstallableComponents reads the marks on the selected version's components.
            AutoSelectInstalledComponentsDependencies(newVersion.Label);
            List<ComponentInfo> checkRequiredComponents = GetInstallableComponents();
            foreach (ComponentInfo requiredComponent in checkRequiredComponents.Where(
                installedComponentDependency =>
                    !_installUninstallHandler.InstallableComponents.Contains(installedComponentDependency)))
            {
                _installUninstallHandler.InstallableComponents.Add(requiredComponent);
            }

            // Pending actions are recorded for both lists before any status change, with
            // uninstalls under the old label, installs under the new one, and the selected
            // source's local path on all of them.
            if (_installUninstallHandler.UnInstallableComponents != null)
            {
                foreach (ComponentInfo component in _installUninstallHandler.UnInstallableComponents)
                {
                    _databaseService.AddPendingAction(oldProductLabel, component,
                        _versionHandler.SelectedSource.LocalPath, InstallerAction.Uninstall);
                }
            }

            if (_installUninstallHandler.InstallableComponents != null)
            {
                foreach (ComponentInfo component in _installUninstallHandler.InstallableComponents)
                {
                    _databaseService.AddPendingAction(newVersion.Label, component,
                        _versionHandler.SelectedSource.LocalPath, InstallerAction.Install);
                }
            }

            // The database is switched to the new version, including the old version's installed
            // languages, before execution. ExecuteComponents(true) keeps the prepared lists, and
            // the old product is deleted from the database only after it returns. If execution
            // throws, the delete and the final refresh are skipped.
            newVersion.IsInstalled = true;
            _databaseService.UpdateProductStatus(newVersion, true, newVersion.InstallationPath);
            newVersion.InstalledLanguages = oldInstallerProductVersion.InstalledLanguages;
            _databaseService.UpdateProductLanguages(newVersion.Label, oldInstallerProductVersion.InstalledLanguages);
            _databaseService.UpdateProductStatus(oldInstallerProductVersion, false);
            ExecuteComponents(true);
            _databaseService.DeleteProduct(oldProductLabel);
            _versionHandler.UpdateVersionHandler();
        }

        /// <summary>
        ///     Selects the set for installation.
        /// </summary>
        /// <param name="setName">Name of the set.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">@The specified set could not be found</exception>
        public void SelectSetForInstallation(string setName)
        {
            // Sets are matched by their name translated into the currently selected language, so
            // setName must be given in that language. An unknown name throws
            // ArgumentOutOfRangeException before any flag changes.
            List<SetInfo> sets =_versionHandler.SelectedVersion.Sets;

            if (sets.Count(x => x.Name.GetTranslationForCurrentlySelectedLanguage() == setName) == 0)
            {
                throw new ArgumentOutOfRangeException(Resources.SpecifiedSetCouldNotBeFound + setName);
            }

            SetInfo selectedSet = sets.First(x => x.Name.GetTranslationForCurrentlySelectedLanguage() == setName);


            // The set is flagged for install and its required components are selected one by one
            // with latest-version selection; each component's uninstall mark is cleared after its
            // selection.
            selectedSet.IsInstall = true;
            selectedSet.Uninstall = false;
            foreach (ComponentInfo component in selectedSet.RequiredComponentList)
            {
                SelectComponent(_versionHandler.SelectedVersion.Label, component.Label, true);
                component.IsUninstall = false;
            }
        }

        /// <summary>
        ///     Selects the set for uninstallation.
        /// </summary>
        /// <param name="setName">Name of the set.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">@The specified set could not be found</exception>
        public void SelectSetForUninstallation(string setName)
        {
            List<SetInfo> sets =
                _versionHandler.SelectedVersion.Sets;
            if (sets.Count(x => x.Name.GetTranslationForCurrentlySelectedLanguage() == setName) == 0)
            {
                throw new ArgumentOutOfRangeException(Resources.SpecifiedSetCouldNotBeFound + setName);
            }

            SetInfo selectedSet = sets.First(x => x.Name.GetTranslationForCurrentlySelectedLanguage() == setName);
            // These flags must be set before the loop. With IsInstall false and Uninstall true,
            // the set itself no longer passes the filter in IsComponentRequiredByOtherSets, so
            // only other sets can keep a component selected.
            selectedSet.IsInstall = false;
            selectedSet.Uninstall = true;

            foreach (ComponentInfo component in selectedSet.RequiredComponentList)
            {
                // A component is unselected only when no other active set of the same license kind
                // lists it, either among its required components or by name.
                if (!IsComponentRequiredByOtherSets(sets, selectedSet, component))
                    UnselectComponent(_versionHandler.SelectedVersion.Label, component.Label);
            }
        }

        /// <summary>
        ///     Unselects and resets the set.
        /// </summary>
        /// <param name="setName">Name of the set.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">@The specified set could not be found</exception>
        public void UnselectSet(string setName)
        {
            List<SetInfo> sets = _versionHandler.SelectedVersion.Sets;
            // An unknown name makes First throw InvalidOperationException, since no count check
            // precedes this lookup.
            SetInfo selectedSet = sets.First(x => x.Name.GetTranslationForCurrentlySelectedLanguage() == setName);

            selectedSet.IsInstall = false;
            selectedSet.Uninstall = false;
            foreach (ComponentInfo component in selectedSet.RequiredComponentList)
            {
                // Components still needed by another active set, and prerequisites, keep their
                // actions; the rest have their actions reset rather than being marked for
                // uninstall.
                if (!IsComponentRequiredByOtherSets(sets, selectedSet, component) && !component.IsPrerequisite)
                {
                    component.ResetActions();
                }
            }
        }

        /// <summary>
        /// Checks sets contains any component in other sets with Installstatus = Installed
        /// </summary>
        /// <param name="availableSets"> List of components in the product</param>
        /// <param name="componentsSet"> Selected component</param>
        /// <param name="component"> Component requiring a List of components in the product</param>
        /// <returns></returns>
        private bool IsComponentRequiredByOtherSets(IReadOnlyCollection<SetInfo> availableSets,
            SetInfo componentsSet, IComponentInfo component)
        {
            // A set counts as active when it is installed and not flagged for uninstall, or is
            // flagged for install. Only sets with the same IsLicenseSet value as componentsSet are
            // considered, and the component matches by list membership or by name. componentsSet
            // itself is not excluded, so the result depends on the flags the caller set on it
            // beforehand.
            return availableSets.ToList().Where(x => (x.InstallationStatus == InstallationStatus.Installed && 
            !(x.Uninstall) || x.IsInstall) && x.IsLicenseSet == componentsSet.IsLicenseSet).Count
                         (x => x.RequiredComponentList.Contains(component) || x.ComponentNameList.Contains(component.Name)) > 0;
        }

        /// <summary>
        ///     Selects the component for install or uninstall.
        /// </summary>
        /// <param name="productLabel">The product label.</param>
        /// <param name="componentLabel">The component label.</param>
        /// <param name="useLatestVersionComponents"></param>
        /// <returns>
        ///     The list of selected component labels.
        /// </returns>
        /// <exception cref="System.NullReferenceException"></exception>
        public void SelectComponent(string productLabel, string componentLabel, bool useLatestVersionComponents)
        {
            // The work is done by the selection handler; this class always passes false as the
            // fourth argument.
            _componentSelectionHandler.SelectComponent(productLabel, componentLabel, useLatestVersionComponents, false);
        }

        /// <summary>
        ///     Unselects the component for uninstall.
        /// </summary>
        /// <param name="productLabel">The product label.</param>
        /// <param name="componentLabel">The component label.</param>
        /// <returns>
        ///     list of ALL components which will be uninstalled.
        /// </returns>
        public void UnselectComponent(string productLabel, string componentLabel)
        {
            // A label that is not part of the selected version is ignored without error, which
            // also ends the recursion below for children that are not listed.
            if (_versionHandler.SelectedVersion.Components.Count(c => c.Label == componentLabel) == 0)
            {
                return;
            }

            // After the component itself is unselected, each of its contained components is
            // visited and may be unselected recursively.
            _componentSelectionHandler.UnselectComponent(componentLabel);

            foreach (ComponentInfo childComponent in _versionHandler.SelectedVersion.Components.First(c => c.Label == componentLabel).ContainedComponents)
            {
                List<string> packagesWhichContainsChildComponent =
                    GetPackagesWhichContainsComponent(childComponent.Label, childComponent.Name);
                // A child found in at most one package is unselected directly. Otherwise it is
                // unselected only when every package containing it is a component marked for
                // uninstall. Example: a child contained in three packages of which two are marked
                // gives 2 != 3, so it stays selected.
                if (packagesWhichContainsChildComponent.Count <= 1)
                {
                    UnselectComponent(productLabel, childComponent.Label);
                }
                else
                {
                    int numberOfPackagesToUninstall = 0;
                    foreach (var otherPackageLabel in packagesWhichContainsChildComponent)
                    {
                        if (_versionHandler.SelectedVersion.Components.Count(x =>
                                x.Label == otherPackageLabel && x.IsUninstall) > 0)
                        {
                            numberOfPackagesToUninstall++;
                        }
                    }


                    if (numberOfPackagesToUninstall == packagesWhichContainsChildComponent.Count)
                    {
                        UnselectComponent(productLabel, childComponent.Label);
                    }
                }
            }
        }

        /// <summary>
        ///     Cleans up the selection.
        /// </summary>
        public void CleanUpSelection(string productLabel)
        {
            // A null label returns without touching anything, including the lists and the download
            // cancellation status.
            if (productLabel == null)
            {
                return;
            }

            _componentSelectionHandler.CleanUpSelection(productLabel);

            // Besides clearing the marks, the download cancellation status is reset and both lists
            // are emptied, or created when null, so InstallableComponents is not null after this
            // call.
            _downloadService.ResetCancellationStatus();
            ClearInstallComponents();
            ClearUnInstallComponents();
        }

        /// <summary>
        ///     Selects the latest components.
        /// </summary>
        /// <param name="productLabel">The product label.</param>
        /// <param name="componentNames">name of the components.</param>
        /// <param name="sortType">Type of the sort.</param>
        /// <exception cref="ComponentServiceException"></exception>
        public void SelectLatestComponents(string productLabel, List<string> componentNames, SortType sortType)
        {
            // A null name list returns at once. Names, or labels when not sorting by name, are
            // compared after trimming both sides.
            List<ComponentInfo> components = _versionHandler.SelectedVersion.Components;
            if (componentNames == null)
            {
                return;
            }

            foreach (string component in componentNames)
            {
                List<ComponentInfo> selectedComponents =
                    sortType.Equals(SortType.Name)
                        ? components.Where(c => c.Name.Trim() == component.Trim())
                            .OrderByDescending(y =>
                                y.Name == "ControllerAssistant" && y.MsiVersionString == "431.16.15301.0" &&
                                y.IsExternalComponent || y.Name == "NetmanageServer" &&
                                y.MsiVersionString == "431.16.15905.0" && y.IsExternalComponent
                                    ? new Version("0.0.0.0")
                                    : y.MsiVersionString == null
                                        ? y.Version == null ? new Version("0.0.0.0") : new Version(y.Version)
                                        : new Version(y.MsiVersionString))
                            .ThenByDescending(z => z.Build != null ? new Version(z.Build) : new Version("0.0.0.0"))
                            .Select(c => c)
                            .ToList()
                        : components.Where(c => c.Label.Trim() == component.Trim()).Select(c => c).ToList();

                // The request fails when a name matches nothing, or when any match is still locked
                // by a local offer, even if the newest match is unlocked. Names processed before
                // the failing one stay selected.
                if (selectedComponents.Count <= 0 || selectedComponents.Count(
                        c => c.LocalOfferId != null && !c.IsLocalOfferCodeUnlocked) > 0)
                {
                    throw new ComponentServiceException(Resources.FollowingComponentDoesNotExist + component);
                }

                // An already installed newest entry is skipped rather than selected again.
                // Latest-version selection is requested only when sorting by name.
                if (!selectedComponents[0].IsInstalled)
                {
                    SelectComponent(productLabel, selectedComponents[0].Label, sortType == SortType.Name);
                }
            }
        }

        public void UnselectLatestComponents(string productLabel, IEnumerable<string> components,
            SortType sortType)
        {
            InstallerProductConfiguration version = _versionHandler.SelectedVersion;
            if (components == null)
            {
                return;
            }

            foreach (string component in components)
            {
                // Uses the same ordering as SelectLatestComponents, but names and labels are
                // compared without trimming and local offer locks are not checked.
                List<ComponentInfo> selectedComponents =
                    sortType.Equals(SortType.Name)
                        ? version.Components.Where(c => c.Name == component)
                            .OrderByDescending(y =>
                                y.Name == "ControllerAssistant" && y.MsiVersionString == "431.16.15301.0" &&
                                y.IsExternalComponent || y.Name == "NetmanageServer" &&
                                y.MsiVersionString == "431.16.15905.0" && y.IsExternalComponent
                                    ? new Version("0.0.0.0")
                                    : y.MsiVersionString == null
                                        ? y.Version == null ? new Version("0.0.0.0") : new Version(y.Version)
                                        : new Version(y.MsiVersionString))
                            .ThenByDescending(z => z.Build != null ? new Version(z.Build) : new Version("0.0.0.0"))
                            .Select(c => c)
                            .ToList()
                        : version.Components.Where(c => c.Label == component).Select(c => c).ToList();

                // Unselect only if component is installed
                if (selectedComponents.Count > 0)
                {
                    // Only an installed newest entry is unselected; a non-installed one is left as
                    // it is without error.
                    if (selectedComponents[0].IsInstalled)
                    {
                        UnselectComponent(productLabel, selectedComponents[0].Label);
                    }
                }
                else
                {
                    throw new ComponentServiceException(Resources.FollowingComponentDoesNotExist + component);
                }
            }
        }

        /// <summary>
        ///     Automatics the select installed components dependencies.
        /// </summary>
        /// <param name="productLabel">The product label.</param>
        public void AutoSelectInstalledComponentsDependencies(string productLabel)
        {
            // ExecuteComponents, ReplaceVersion and SelectPendingActions call this before
            // GetInstallableComponents, so dependencies of installed components carry install
            // marks when the list is read.
            _componentSelectionHandler.AutoSelectInstalledComponentsDependencies(productLabel);
        }

        /// <summary>
        ///     Extracts the addon release note.
        /// </summary>
        /// <param name="componentPath">The component path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <returns></returns>
        public string ExtractAddOnReleaseNote(string componentPath, string destinationPath)
        {
            return _extractionService.ExtractAddOnReleaseNote(componentPath, destinationPath);
        }

        /// <summary>
        ///     Adds the local offer code.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>The list of components to install.</returns>
        public IReadOnlyCollection<ComponentInfo> AddLocalOfferCode(string code)
        {
            // Only components that are locked before the call are examined. The code is stored in
            // the database first. Afterwards each locked component whose offer id the offer code
            // service reports as unlocked is flagged and returned. A code that unlocks nothing
            // yields an empty result.
            List<ComponentInfo> availableComponents = new List<ComponentInfo>();
            List<ComponentInfo> components = _versionHandler.SelectedVersion.Components;
            List<ComponentInfo> lockedComponents = components.Where(c =>
                c.LocalOfferId != null && !c.IsLocalOfferCodeUnlocked).Select(c => c).ToList();

            _databaseService.AddLocalOfferCode(code);
            foreach (ComponentInfo node in lockedComponents)
            {
                if (_localOfferCodeService.IsLocalOfferIdUnlocked(node.LocalOfferId))
                {
                    availableComponents.Add(node);

                    // The flag is set on the first component with the same label, which lets
                    // InstallFullProduct and SelectLatestComponents treat it as available from
                    // then on.
                    components.First(c => c.Label == node.Label).IsLocalOfferCodeUnlocked = true;
                }
            }

            return availableComponents;
        }

        #region Internals

        internal void AddPendingActions(IReadOnlyCollection<ComponentInfo> componentsToUninstall,
            IReadOnlyCollection<ComponentInfo> componentsToInstall, IReadOnlyCollection<ComponentInfo> componentsToRepair)
        {
            // ExecuteComponents calls this before any uninstall, repair or install step runs.
            _pendingActionsHandler.AddPendingActions(componentsToUninstall, componentsToInstall, componentsToRepair);
        }

        #endregion Internals

        /// <summary>
        ///     Gets the pending component list.
        /// </summary>
        /// <returns>List of components from database</returns>
        public IReadOnlyCollection<ComponentPendingAction> GetPendingComponentList()
        {
            return _pendingActionsHandler.GetPendingComponentList();
        }

        /// <summary>
        ///     Selects the pending actions.
        /// </summary>
        public string SelectPendingActions()
        {
            // The stored actions are split by kind, and each kind's product label is taken from
            // its first entry; an empty kind yields an empty label.
            IReadOnlyCollection<ComponentPendingAction> pendingComponents = GetPendingComponentList();
            List<ComponentPendingAction> unInstallPendingActions =
                _pendingActionsHandler.GetUninstallPendingActions(pendingComponents);
            List<ComponentPendingAction> repairPendingActions =
                _pendingActionsHandler.GetRepairPendingActions(pendingComponents);
            List<ComponentPendingAction> installPendingActions =
                _pendingActionsHandler.GetInstallPendingActions(pendingComponents);
            string unInstallComponentProductLabel = unInstallPendingActions.Count > 0
                ? unInstallPendingActions.ElementAt(0).ProductLabel
                : string.Empty;
            string repairComponentProductLabel = repairPendingActions.Count > 0
                ? repairPendingActions.ElementAt(0).ProductLabel
                : string.Empty;
            string installComponentProductLabel = installPendingActions.Count > 0
                ? installPendingActions.ElementAt(0).ProductLabel
                : string.Empty;
            // Source and version are restored from install actions first, then uninstall, then
            // repair, and with no pending action at all an exception is thrown. CleanUpSelection
            // then empties both lists; the AddRange further down relies on that, because it needs
            // a non-null InstallableComponents.
            if (installPendingActions.Count > 0)
            {
                _versionHandler.SetSelectedSource(installPendingActions.First().SourcePath);
                _versionHandler.SetSelectedVersion(installComponentProductLabel);
                CleanUpSelection(installComponentProductLabel);
            }
            else if (unInstallPendingActions.Count > 0)
            {
                _versionHandler.SetSelectedSource(unInstallPendingActions.First().SourcePath);
                _versionHandler.SetSelectedVersion(unInstallComponentProductLabel);
                CleanUpSelection(unInstallComponentProductLabel);
            }
            else if (repairPendingActions.Count > 0)
            {
                _versionHandler.SetSelectedSource(repairPendingActions.First().SourcePath);
                _versionHandler.SetSelectedVersion(repairComponentProductLabel);
                CleanUpSelection(repairComponentProductLabel);
            }
            else
            {
                throw new Exception("Unable to execute pending actions.");
            }

            // Uninstall and repair lists are rebuilt only when their product label is still
            // installed, by looking up each action's component label in that version. A label
            // missing from the version makes First throw.
            if (_versionHandler.InstalledVersions.Count(x => x.Label.Equals(unInstallComponentProductLabel)) > 0)
            {
                List<ComponentInfo> unInstallComponents = unInstallPendingActions.Select(unInstallPendingAction =>
                    _versionHandler.InstalledVersions.Where(x => x.Label.Equals(unInstallComponentProductLabel)).First()
                        .Components.Where(x => x.Label == unInstallPendingAction.SecoLabel).First()).ToList();
                _installUninstallHandler.UnInstallableComponents = unInstallComponents;
            }

            if (_versionHandler.InstalledVersions.Count(x => x.Label.Equals(repairComponentProductLabel)) > 0)
            {
                List<ComponentInfo> repairComponents = repairPendingActions.Select(repairPendingAction =>
                    _versionHandler.InstalledVersions.Where(x => x.Label.Equals(repairComponentProductLabel)).First()
                        .Components.Where(x => x.Label == repairPendingAction.SecoLabel).First()).ToList();
                _installUninstallHandler.RepairComponents = repairComponents;
            }

            // Install actions need their product among the available versions. Otherwise the error
            // states whether the earlier run used the online source or a local path that is gone.
            if (installPendingActions.Count > 0 &&
                _versionHandler.AvailableVersions.Count(x => x.Label.Equals(installComponentProductLabel)) <= 0)
            {
                if (_versionHandler.SelectedSource.SourceModeType == SourceMode.Online)
                {
                    throw new ComponentServiceException(
                        Resources
                            .PreviousInstallationProcedureWasDoneViaOnlineSourceMode);
                }

                throw new ComponentServiceException(
                    Resources.ThePreviousSelectedInstallationSourceIsNotAvailableAnymore +
                    _versionHandler.SelectedSource.LocalPath);
            }

            // Install entries are resolved against the available version and appended to the
            // emptied list rather than assigned.
            List<ComponentInfo> installComponents = installPendingActions.Select(installPendingAction =>
                _versionHandler.AvailableVersions.Where(x => x.Label.Equals(installComponentProductLabel)).First()
                    .Components.Where(x => x.Label == installPendingAction.SecoLabel).First()).ToList();

            _installUninstallHandler.InstallableComponents.AddRange(installComponents);
            // With nothing to install, the uninstall product label is returned without dependency
            // handling; it is empty when only repairs were pending.
            if (_installUninstallHandler.InstallableComponents.Count <= 0)
            {
                return unInstallComponentProductLabel;
            }

            AutoSelectInstalledComponentsDependencies(installComponentProductLabel);

            // Dependencies added by auto-selection are stored as new install pending actions with
            // the first install action's source path and appended, so a further interruption
            // resumes with them. The method returns the uninstall product label, not the install
            // one.
            foreach (ComponentInfo dependency in GetInstallableComponents().Where(dependency =>
                _installUninstallHandler.InstallableComponents.Count(c => c.Label == dependency.Label) == 0))
            {
                _databaseService.AddPendingAction(installComponentProductLabel, dependency,
                    installPendingActions[0].SourcePath, InstallerAction.Install);
                _installUninstallHandler.InstallableComponents.Add(dependency);
            }

            return unInstallComponentProductLabel;
        }

        #region internal Methods

        /// <summary>
        ///     Determines whether this instance is pending installation possible.
        /// </summary>
        /// <param name="sourceMode">The source mode type.</param>
        /// <param name="installationPath">The installation path.</param>
        internal void IsPendingInstallationPossible(SourceMode sourceMode, string installationPath)
        {
            // Delegates the check to the pending actions handler with the caller's source mode and
            // installation path; no result is returned to the caller.
            _pendingActionsHandler.IsPendingInstallationPossible(sourceMode, installationPath);
        }

        /// <summary>
        ///     Clears the pending actions.
        /// </summary>
        internal void ClearPendingActions()
        {
            // Removes the stored pending actions through the pending actions handler.
            _pendingActionsHandler.ClearPendingActions();
        }

        /// <summary>
        ///     Starts the download.
        /// </summary>
        /// <returns></returns>
        internal Task<bool> StartDownload(List<ComponentInfo> componentsToDownload)
        {
            // The try only covers starting the task. Exceptions thrown inside the lambda end up in
            // the returned task and are not logged here. A null list yields a task that completes
            // with true.
            try
            {
                // the file of a previous execution is not ready for this one
                componentsToDownload?.ForEach(component => component.ComponentFileResponse = null);
                Task<bool> downloadTask = Task<bool>.Factory.StartNew(() =>
                {
                    if (componentsToDownload == null)
                    {
                        return true;
                    }

                    // Components are handled strictly one after another. The first failure sets
                    // that component's response and ends the task with false, leaving later
                    // components with the null response set above.
                    for (int i = 0; i < componentsToDownload.Count; i++)
                    {
                        ComponentInfo component = componentsToDownload[i];
                        ComponentFileResponse fileResponse;
                        switch (_versionHandler.SelectedSource.SourceModeType)
                        {
                            // In the three local modes nothing is copied: the file is taken from
                            // the source folder or the global repository, and an empty path ends
                            // the task with a FileNotFoundException response.
                            case SourceMode.BrowseFromLocalOrNetworkFolder:
                            case SourceMode.LocalRepository:
                            case SourceMode.Drive:
                                string path = GetComponentFilePath(component);
                                if (string.IsNullOrEmpty(path))
                                {
                                    component.ComponentFileResponse = new ComponentFileResponse(false, string.Empty,
                                        new FileNotFoundException(
                                            Resources.UnableToFindComponentToProceedFurther));
                                    return false;
                                }

                                fileResponse = new ComponentFileResponse(true, path, null);
                                break;
                            // Online mode downloads into the settings' download path, passing the
                            // loop index and the total count for the progress events.
                            case SourceMode.Online:
                                UpdateLog.Info(string.Format("Component {0} is about to be downloaded", component.Label));
                                fileResponse = DownloadComponent(component, i, componentsToDownload.Count,
                                    SettingsSerializer.Settings.DownloadPath);
                                UpdateLog.Info(string.Format("Component {0} is downloaded", component.Label));
                                break;
                            default:
                                // Any other source mode throws inside the task, which faults the
                                // returned task.
                                throw new ArgumentOutOfRangeException();
                        }

                        // Container packages are checked and unpacked as soon as they are
                        // obtained. The manifest inside the archive must carry a valid XML
                        // signature for the selected version's public key.
                        if (component.IsContainerSeco && fileResponse?.Path != null)
                        {
                            ComponentInfo manifest =
                                ComponentInfo.ReadManifestFromString(
                                    ZipHandler.GetManifest(new FileInfo(fileResponse.Path)));
                            if (!Signing.ValidateXmlSignatureOfXmlString(manifest.Manifest,
                                _versionHandler.SelectedVersion.PublicKey))
                            {
                                // A bad signature raises the event, and the run continues only
                                // when a handler set IsSignatureIgnoredByUser. Otherwise the file
                                // is deleted in online mode only, leaving local source files
                                // untouched, and the component fails with a SignatureException.
                                if (!RaiseWrongChecksumOrSignatureEvent(this,
                                    new WrongChecksumOrSignatureEventArgs(manifest.Name)))
                                {
                                    if (_versionHandler.SelectedSource.SourceModeType == SourceMode.Online)
                                    {
                                        try
                                        {
                                            File.Delete(fileResponse.Path);
                                        }
                                        catch (Exception deleteFileException)
                                        {
                                            UpdateLog.Info("failed to delete file " + deleteFileException.Message + "\n" +
                                                           deleteFileException.StackTrace);
                                        }
                                    }

                                    fileResponse = new ComponentFileResponse(false, string.Empty,
                                        new SignatureException(
                                            Resources.SignatureOfCmponentNotCorrect + manifest.Name));
                                    component.ComponentFileResponse = fileResponse;
                                    return false;
                                }

                                UpdateLog.Info("User ignored wrong signature of component " + manifest.Label);
                            }
                            ComponentInfo containerSeco = component;
                            List<ComponentInfo> addOn = new List<ComponentInfo>
                            {
                                containerSeco
                            };
                            // The container's metadata is stored as an add-on before its contents
                            // are extracted into the download path. The directory in that path
                            // named after the container file is then deleted.
                            _databaseService.StoreAddOnMetaData(addOn);
                            _extractionService.ExtractContainerSeco(fileResponse.Path,
                                SettingsSerializer.Settings.DownloadPath);
                            Utility.DeleteDirectory(
                                Path.Combine(SettingsSerializer.Settings.DownloadPath,
                                    Path.GetFileName(fileResponse.Path)));
                        }

                        // The response is stored on the component before the check, so a failure
                        // stays visible to later steps; a response reporting no file ends the task
                        // with false.
                        component.ComponentFileResponse = fileResponse;
                        if (fileResponse != null && !fileResponse.IsFileExisted)
                        {
                            return false;
                        }
                    }

                    return true;
                });
                return downloadTask;
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.InnerException?.Message + Environment.NewLine +
                                exception.InnerException?.StackTrace);
                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                throw exception.InnerException ?? exception;
            }
        }

        /// <summary>
        ///     Downloads the component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="componentIndex">The component index.</param>
        /// <param name="totalComponentsTowDownload">The total components tow download.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <returns></returns>
        public ComponentFileResponse DownloadComponent(ComponentInfo component, int componentIndex,
            int totalComponentsTowDownload, string destinationFolder)
        {
            // Add-ons already present in the global repository as label.seco are returned from
            // there without raising download events. A failure during this check is only logged,
            // and the normal download follows.
            try
            {
                string componentGlobalRepositoryPath = GetComponentGlobalRepositoryPath(component.Label);
                if (component.IsAddOn && File.Exists(componentGlobalRepositoryPath))
                    return new ComponentFileResponse(true, componentGlobalRepositoryPath, null);
            }
            catch (Exception globalException)
            {
                UpdateLog.Error(globalException.Message + Environment.NewLine + globalException.StackTrace);
            }

            // Progress is reported as Paused first, then as Canceled when a cancellation was
            // requested or as Running when the download starts; the index reported is 1-based.
            RaiseDownloadActionStartEvent(this,
                new InstallerActionEventArgs(component.Name, componentIndex + 1, totalComponentsTowDownload,
                    InstallerAction.Download, InstallerStatus.Paused));

            if (IsActionCancelled())
            {
                RaiseDownloadActionStartEvent(this,
                    new InstallerActionEventArgs(component.Name, componentIndex + 1, totalComponentsTowDownload,
                        InstallerAction.Download, InstallerStatus.Canceled));
                return new ComponentFileResponse(false, string.Empty,
                    new TaskCanceledException(Resources.ExecutionCancelled));
            }
            RaiseDownloadActionStartEvent(this,
                new InstallerActionEventArgs(component.Name, componentIndex + 1, totalComponentsTowDownload,
                    InstallerAction.Download, InstallerStatus.Running));

            string appendPath;

            // The server path includes the version folder only when it differs from the product
            // folder. Example: folders P and V with file a.seco give P\V\a.seco, while P and P
            // give P\a.seco.
            if (_versionHandler.SelectedVersion.SpecificationProductFolder != _versionHandler.SelectedVersion.VersionSpecificationFolder)
            {
                appendPath = Path.Combine(_versionHandler.SelectedVersion.SpecificationProductFolder,
                    _versionHandler.SelectedVersion.VersionSpecificationFolder, component.SecoFile);
            }
            else
            {
                appendPath = Path.Combine(_versionHandler.SelectedVersion.SpecificationProductFolder,
                component.SecoFile);
            }
            Uri appendUri = new Uri(_downloadService.GetServerUri(),
                    appendPath);

            // The file is saved under its own file name in destinationFolder, and that local path
            // is what a successful response carries.
            string localUri = Path.Combine(destinationFolder, component.SecoFile);
            Uri destinationUri = new Uri(localUri);

            UpdateLog.Info($"starting download of component from server path: {appendUri} to local path: {destinationUri}");
            DownloadFileResponseEventArgs downloadFileResponse =
                _downloadService.StartDownload(appendUri, destinationUri, component.Name);
            // Any outcome other than ready-to-use or canceled, including a null response from the
            // download service, is reported as a network failure with a WebException.
            if (downloadFileResponse != null && downloadFileResponse.IsFileReadyToUse)
            {
                return new ComponentFileResponse(true, localUri, null);
            }

            if (downloadFileResponse != null && downloadFileResponse.IsProcessCanceled)
            {
                return new ComponentFileResponse(false, string.Empty,
                    new TaskCanceledException(Resources.ExecutionCancelled));
            }

            return new ComponentFileResponse(false, string.Empty,
                new WebException(Resources.UnableToDownloadTheFileDueToNetworkIssues));
        }


        /// <summary>
        ///     Gets the component global repository path.
        /// </summary>
        /// <param name="componentLabel">The component label.</param>
        /// <returns></returns>
        private static string GetComponentGlobalRepositoryPath(string componentLabel)
        {
            // Packages in the global repository are named by component label with a .seco
            // extension; DownloadComponent and GetComponentFilePath both look there.
            return Path.Combine(SpecialFolders.GlobalRepositoryPath.FullName,
                componentLabel + ".seco");
        }

        /// <summary>
        ///     Gets the path of the component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>
        ///     Path of the component
        ///     Empty string if no component could be found
        /// </returns>
        private string GetComponentFilePath(ComponentInfo component)
        {
            // The source path combines the source's local path, the product folder, the version
            // folder and the package file, and is built only when SecoFile is set.
            Uri productLocationUri = null;
            if (!string.IsNullOrEmpty(component.SecoFile))
            {
                productLocationUri = new Uri(Path.Combine(_versionHandler.SelectedSource.LocalPath,
                    _versionHandler.SelectedVersion.SpecificationProductFolder,
                    _versionHandler.SelectedVersion.VersionSpecificationFolder,
                    component.SecoFile));
            }

            Uri globalRepositoryUri = new Uri(GetComponentGlobalRepositoryPath(component.Label));

            // The source path wins over the global repository. An empty string means neither file
            // exists, which StartDownload turns into a FileNotFoundException response.
            return _fileSystemManager.FileExists(productLocationUri?.LocalPath)
                ? productLocationUri?.LocalPath
                : _fileSystemManager.FileExists(globalRepositoryUri.LocalPath)
                    ? globalRepositoryUri.LocalPath
                    : string.Empty;
        }

        /// <summary>
        ///     Starts the Extraction.
        /// </summary>
        /// <returns></returns>
        public Task<bool> StartExtraction(List<ComponentInfo> componentsToExtract)
        {
            try
            {
                // Runs in the background alongside the download task and handles components in
                // list order; each one first blocks in WaitUntilComponentIsReadyToExtract before
                // it is extracted into the download path.
                Task<bool> downloadTask = Task<bool>.Factory.StartNew(() =>
                {
                    if (componentsToExtract == null)
                    {
                        return true;
                    }

                    for (int i = 0; i < componentsToExtract.Count; i++)
                    {
                        ComponentInfo component = componentsToExtract[i];
                        _installUninstallHandler.WaitUntilComponentIsReadyToExtract(component);
                        UpdateLog.Info(string.Format("Component {0} is ready to be extracted", component.Label));
                        _extractionService.StartExtraction(component, SettingsSerializer.Settings.DownloadPath, true);
                        // The unpacked directory is the download path plus the label. The response
                        // is rebuilt from its existing values with the extra true argument, which
                        // relies on the download pass having set ComponentFileResponse; a null
                        // response would fault the task.
                        component.UnpackedDirectoryPath =
                            Path.Combine(SettingsSerializer.Settings.DownloadPath, component.Label);
                        component.ComponentFileResponse = new ComponentFileResponse(
                            component.ComponentFileResponse.IsFileExisted, component.ComponentFileResponse.Path,
                            component.ComponentFileResponse.Exception, true);
                        UpdateLog.Info(string.Format("Component {0} is extracted", component.Label));
                    }

                    return true;
                });
                return downloadTask;
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.InnerException?.Message + Environment.NewLine +
                                exception.InnerException?.StackTrace);
                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                throw exception.InnerException ?? exception;
            }
        }

        /// <summary>
        ///     Imports the external component.
        /// </summary>
        /// <param name="componentPath">The component path.</param>
        /// <param name="checkIfMinProductRequirementFullFilledOrNot">if set to <c>true</c> [check if min product requirement full filled or not].</param>
        /// <returns></returns>
        public Result ImportExternalComponent(string componentPath, bool checkIfMinProductRequirementFullFilledOrNot)
        {
            // The add-on handler does the import; the flag decides whether the minimum product
            // requirement is checked.
            return _addOnHandler.ImportExternalComponent(componentPath, checkIfMinProductRequirementFullFilledOrNot);
        }

        /// <summary>
        ///     Downloads the add on release notes.
        /// </summary>
        /// <param name="addOnLabel">Label of the add on.</param>
        /// <returns></returns>
        public bool DownloadAddOnReleaseNotes(string addOnLabel)
        {
            return _addOnHandler.DownloadAddOnReleaseNotes(addOnLabel);
        }

        /// <summary>
        ///     Gets the packages which contains component.
        /// </summary>
        /// <param name="componentLabel">The component label.</param>
        /// <param name="componentName">Name of the component.</param>
        /// <returns></returns>
        internal List<string> GetPackagesWhichContainsComponent(string componentLabel, string componentName)
        {
            List<string> packagesLabel = new List<string>();
            // The selected version's label is added once for each non-add-on component with the
            // given name whose install mode is priority or Required, so it can appear several
            // times. Example: two such entries give two identical labels and a Count of 2, which
            // UnselectComponent treats as two packages.
            if (_versionHandler.SelectedVersion.Components.Count(x => x.Name == componentName && !x.IsAddOn) > 0)
            {
                foreach (ComponentInfo componentInfo in _versionHandler.SelectedVersion.Components
                    .Where(x => x.Name == componentName && !x.IsAddOn).ToList())
                {
                    if (componentInfo.InstallMode == InstallMode.priority || componentInfo.InstallMode == InstallMode.Required)
                    {
                        packagesLabel.Add(_versionHandler.SelectedVersion.Label);
                    }
                }
            }

            // Installed parent add-ons from the database also count as packages when their child
            // list contains the label. First throws if a parent add-on is not among the selected
            // version's components.
            foreach (ComponentInfo containerSeco in _databaseService.GetParentAddOns(_versionHandler.SelectedVersion))
            {
                ComponentInfo containerSecoComponent =
                    _versionHandler.SelectedVersion.Components.First(x => x.Label == containerSeco.Label);
                if (containerSecoComponent.IsInstalled)
                {
                    if (_databaseService.GetChildContainerComponents(containerSeco.Label)
                            .Count(x => x.Label == componentLabel) > 0)
                    {
                        packagesLabel.Add(containerSecoComponent.Label);
                    }
                }
            }

            return packagesLabel;
        }

        /// <summary>
        ///     Determines whether [is add on deletion possible] [the specified component label].
        /// </summary>
        /// <param name="componentLabel">The component label.</param>
        /// <returns></returns>
        public bool IsAddOnDeletionPossible(string componentLabel)
        {
            // The add-on handler decides; DeleteAddOn below performs the removal.
            return _addOnHandler.IsAddOnDeletionPossible(componentLabel);
        }

        /// <summary>
        ///     Deletes the add on.
        /// </summary>
        /// <param name="addOnLabel">The add on label.</param>
        public void DeleteAddOn(string addOnLabel)
        {
            _addOnHandler.DeleteAddOn(addOnLabel);
        }

        /// <summary>
        ///     Determines whether [is CDS package for product imported] [the specified CDS package label].
        /// </summary>
        /// <param name="cdsPackageLabel">The CDS package label.</param>
        /// <param name="productLabel">The product label.</param>
        /// <returns>
        ///     <c>true</c> if [is CDS package for product imported] [the specified CDS package label]; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel)
        {
            return _cdsPackageHandler.IsCdsPackageForProductImported(cdsPackageLabel, productLabel);
        }

        /// <summary>
        ///     Determines whether [is CDS package for product installed] [the specified CDS package label].
        /// </summary>
        /// <param name="cdsPackageLabel">The CDS package label.</param>
        /// <param name="productLabel">The product label.</param>
        /// <returns>
        ///     <c>true</c> if [is CDS package for product installed] [the specified CDS package label]; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public bool IsCdsPackageForProductInstalled(string cdsPackageLabel, string productLabel)
        {
            return _cdsPackageHandler.IsCdsPackageForProductInstalled(cdsPackageLabel, productLabel);
        }

        /// <summary>
        ///     Gets all CDS packages for product.
        /// </summary>
        /// <returns></returns>
        public List<CDSPackageManifest> GetAllCdsPackagesForProduct(string productLabel)
        {
            return _cdsPackageHandler.GetAllCdsPackagesForProduct(productLabel);
        }

        /// <summary>
        ///     Imports the CDS package.
        /// </summary>
        /// <returns></returns>
        public CDSPackageManifest ImportCdsPackage(string packagePath, string productName, Version productVersion, string productLabel)
        {
            return _cdsPackageHandler.ImportPackage(packagePath, productName, productVersion, productLabel);
        }

        /// <summary>
        ///     Removes the CDS package.
        /// </summary>
        /// <returns></returns>
        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel)
        {
            _cdsPackageHandler.RemovePackage(cdsPackageLabel, productLabel);
        }

        /// <summary>
        ///     Installs the CDS package.
        /// </summary>
        /// <param cdsPackageLabel="cdsPackageLabel">The CDS package cdsPackageLabel.</param>
        /// <param name="supportedLanguageCodes">The supported language codes.</param>
        /// <returns></returns>
        public bool InstallCdsPackage(string cdsPackageLabel, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes)
        {
            // Wraps a single package operation in the same event sequence as a full execution: the
            // start event, which resets cancel and pause, a Running and a Completed action event
            // for one item of one, and the completion event with the handler's result. If the
            // handler throws, neither the Completed action event nor the completion event is
            // raised.
            RaiseExecutionStartedEvent();
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackageLabel, 1, 1,
                InstallerAction.Install,
                InstallerStatus.Running));
            bool status = _cdsPackageHandler.InstallPackage(cdsPackageLabel, productName, productVersion, productLabel, supportedLanguageCodes);
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackageLabel, 1, 1,
                InstallerAction.Install,
                InstallerStatus.Completed));
            RaiseExecutionCompletedEvent(status);
            return status;
        }

        /// <summary>
        /// Installs the CDS package for selected product.
        /// </summary>
        /// <param name="cdsPackageLabel">The CDS package label.</param>
        public void InstallCdsPackageForSelectedProduct(string cdsPackageLabel)
        {
            RaiseExecutionStartedEvent();
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackageLabel, 1, 1,
                InstallerAction.Install,
                InstallerStatus.Running));
            // Same event sequence, but the product comes from the selected version and the result
            // is not returned.
            bool status = _cdsPackageHandler.InstallPackageForSelectedProduct(cdsPackageLabel, _versionHandler.SelectedVersion);
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackageLabel, 1, 1,
                InstallerAction.Install,
                InstallerStatus.Completed));
            RaiseExecutionCompletedEvent(status);
        }

        /// <summary>
        /// Uninstalls the CDS package.
        /// </summary>
        /// <param name="cdsPackageLabel">The CDS package label.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="productLabel">The product label.</param>
        /// <param name="supportedLanguageCodes">The supported language codes.</param>
        /// <returns></returns>
        public bool UninstallCdsPackage(string cdsPackageLabel, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes)
        {
            RaiseExecutionStartedEvent();
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackageLabel, 1, 1, InstallerAction.Uninstall,
                InstallerStatus.Running));
            // Same event sequence as installation, with Uninstall as the reported action.
            bool status = _cdsPackageHandler.UninstallPackage(cdsPackageLabel, productName, productVersion, productLabel, supportedLanguageCodes);
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackageLabel, 1, 1,
                InstallerAction.Uninstall,
                InstallerStatus.Completed));
            RaiseExecutionCompletedEvent(status);
            return status;
        }

        /// <summary>
        /// Uninstalls the CDS package for selected product.
        /// </summary>
        /// <param name="cdsPackagesToUninstall">The CDS packages to uninstall.</param>
        public void UninstallCdsPackagesFromSelectedProduct(IReadOnlyCollection<string> cdsPackagesToUninstall)
        {
            RaiseExecutionStartedEvent();
            // Progress names the first package at the start and the last at the end, with the
            // package count as total; an empty collection gives null names. Completion is reported
            // as successful whenever the call returns, since no result is taken from the handler.
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackagesToUninstall.FirstOrDefault(), 1, cdsPackagesToUninstall.Count, InstallerAction.Uninstall,
                InstallerStatus.Running));
            _cdsPackageHandler.UninstallPackagesFromSelectedProduct(cdsPackagesToUninstall, _versionHandler.SelectedVersion);
            InstallActionStartEvent?.Invoke(this, new InstallerActionEventArgs(cdsPackagesToUninstall.LastOrDefault(), 1, cdsPackagesToUninstall.Count,
                InstallerAction.Uninstall,
                InstallerStatus.Completed));
            RaiseExecutionCompletedEvent(true);
        }

        /// <summary>
        ///     Imports the and install CDS package.
        /// </summary>
        /// <param name="packagePath">The package path.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="productLabel">The product label.</param>
        /// <param name="supportedLanguageCodes">The supported language codes.</param>
        /// <returns></returns>
        public bool ImportAndInstallCdsPackage(string packagePath, string productName, Version productVersion,
            string productLabel, List<string> supportedLanguageCodes)
        {
            // Delegates without raising any of this class's events.
            return _cdsPackageHandler.ImportAndInstallPackage(packagePath, productName, productVersion, productLabel,
                supportedLanguageCodes);
        }

        /// <summary>
        ///     Extracts the CDS package from package repository to temporary directory.
        /// </summary>
        /// <param name="cdsPackageLabel">The CDS package cdsPackageLabel.</param>
        /// <returns></returns>
        public string ExtractCdsPackageFromPackageRepositoryToTempDirectory(string cdsPackageLabel)
        {
            return _cdsPackageHandler.ExtractCdsPackageFromPackageRepositoryToTempDirectory(cdsPackageLabel);
        }

        /// <summary>
        ///     Downloads the components.
        /// </summary>
        /// <param name="componentsToDownload">The components to download.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        public void DownloadComponents(List<ComponentInfo> componentsToDownload, string destinationFolder)
        {
            // Replaces ComponentsToDownload with the given list and downloads each item into
            // destinationFolder in order. The first item without a file throws its stored
            // exception and stops the rest. The completion event is raised in every case, with
            // success only when the loop finished.
            RaiseExecutionStartedEvent();
            bool executionSucceeded = false;
            ComponentsToDownload = componentsToDownload;
            try
            {
                int i = 0;
                foreach (ComponentInfo component in componentsToDownload)
                {
                    ComponentFileResponse fileResponse = DownloadComponent(component, i, componentsToDownload.Count,
                        destinationFolder);

                    if (!fileResponse.IsFileExisted)
                    {
                        throw fileResponse.Exception;
                    }

                    i++;
                }

                executionSucceeded = true;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                throw;
            }
            finally
            {
                RaiseExecutionCompletedEvent(executionSucceeded);
            }
        }

        #endregion internal Methods

        public bool IsActionCancelled()
        {
            // Cancellation state lives in the install/uninstall handler; DownloadComponent checks
            // it before each download starts.
            return _installUninstallHandler.IsActionCancelled();
        }

        #region Actions Handle

        public void CancelInstallerAction()
        {
            // Cancelling also clears pause, so these methods never leave both flags set together.
            _installUninstallHandler.PauseAction = false;
            _installUninstallHandler.CancelAction = true;
        }

        public void PauseCurrentAction()
        {
            _installUninstallHandler.PauseAction = true;
        }

        public void ResumeCurrentAction()
        {
            _installUninstallHandler.PauseAction = false;
        }

        #endregion Actions Handle

        /// <summary>
        ///     Gets the names of the selected components which are not suitable for the computer's architecture.
        /// </summary>
        /// <returns>
        ///     The names of the components which cannot be installed on this computer.
        /// </returns>
        public List<string> CheckArchitectureOfSelectedComponents()
        {
            // Works on the current install marks through GetInstallableComponents and returns
            // names, not labels, of the unsuitable components; an empty list means all of them can
            // be installed.
            List<ComponentInfo> listOfInstallableComponents = GetInstallableComponents();
            List<string> componentArchitecturesNotSuitable = new List<string>();
            foreach (var component in listOfInstallableComponents)
            {
                if (!IsComputerArchitectureSuitable(component, Environment.Is64BitOperatingSystem))
                {
                    componentArchitecturesNotSuitable.Add(component.Name);
                }
            }

            return componentArchitecturesNotSuitable;
        }

        public RequiredSpaceResponse GetRequiredSpace()
        {
            try
            {
                // Space is computed from the install and uninstall marks on the selected version's
                // components, not from the handler's lists.
                List<ComponentInfo> components = _versionHandler.SelectedVersion.Components;

                return _diskSpaceService.GetRequiredSpaceResponse(_versionHandler.SelectedVersion,
                    (from c in components where c.IsInstall select c).Select(component => component).ToList(),
                    (from c in components where c.IsUninstall select c).Select(component => component).ToList(),
                    _versionHandler.SelectedSource.SourceModeType);
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);

                // If any exception is found return the space as 0MB. This will allow the installations
                // need to be added as disk space is sufficient
                return new RequiredSpaceResponse(true, new Dictionary<string, long>(),
                    new Dictionary<DiscSpaceType, long>());
            }
        }

        public double GetRequiredSpaceForHelpFiles()
        {
            return _onlineHelpService.HelpFilesSizeForDownload;
        }

        public IReadOnlyCollection<string> GetAvailableDrives()
        {
            // The disk space service supplies the drive list.
            return _diskSpaceService.GetAvailableDrives();
        }

        /// <summary>
        ///     Determines whether given component is suitable for the computer's architecture.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="is64BitOperatingSystem">if set to <c>true</c> then check if it's suitable for x64bit os.</param>
        /// <returns>
        ///     <c>true</c> if given component is suitable for the computer's architecture; otherwise, <c>false</c>.
        /// </returns>
        private bool IsComputerArchitectureSuitable(IComponentInfo component, bool is64BitOperatingSystem)
        {
            // Only the exact, case-sensitive value x64 restricts a component; anything else,
            // including null or X64, counts as suitable. An x64 component is suitable only on a
            // 64-bit operating system.
            if (!string.Equals(component.Architecture, "x64"))
            {
                return true;
            }

            if (string.Equals(component.Architecture, "x64") & is64BitOperatingSystem)
                return true;

            return false;
        }

        internal bool IsComponentInstalled(IComponentInfo component, string productLabel)
        {
            // The pending actions handler answers for the given product label.
            return _pendingActionsHandler.IsComponentInstalled(component, productLabel);
        }

        public string IsVijeoUpdated()
        {
            // Both lists come from the current marks. The label of the installable component with
            // the fixed upgrade code is returned when an uninstallable component carries the same
            // code, meaning that code is both removed and added in this run; otherwise the result
            // is an empty string.
            List<ComponentInfo> installableComponents = GetInstallableComponents();
            List<ComponentInfo> installedComponents = GetUnInstallableComponents();
            if (installableComponents.Count(k => k.UpgradeCode != null && k.UpgradeCode.Equals(@"{87CD873C-94B2-43F9-B22E-9290C99B2CCF}")) > 0)
            {
                if (installedComponents.Count(x => x.UpgradeCode != null && x.UpgradeCode.Equals(@"{87CD873C-94B2-43F9-B22E-9290C99B2CCF}")) > 0)
                {
                    return installableComponents.First(x => x.UpgradeCode != null && x.UpgradeCode.Equals(@"{87CD873C-94B2-43F9-B22E-9290C99B2CCF}")).Label;
                }
            }
            return string.Empty;
        }

        public List<ComponentInfo> GetSelectedComponentsWhichNeedDotNet35()
        {
           
            List<ComponentInfo> result = new List<ComponentInfo>();
            try
            {
                // With .NET 3.5 present the result is empty at once; otherwise the installable
                // components requiring it are returned. Errors are logged and give an empty list,
                // so ExecuteComponents then proceeds.
                if (RequiredComponentService.IsDotNetVersionInstalled("v3.5"))
                {
                    return result;
                }

                List<ComponentInfo> installableComponents = GetInstallableComponents();

                if (installableComponents.Count(k => k.IsDotNet35Required) > 0)
                {
                    result = installableComponents.Where(x => x.IsDotNet35Required).ToList();
                }

            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return result;
        }
        /// <summary>
        /// Gets the new components between version.
        /// </summary>
        /// <param name="oldVersion">The old version.</param>
        /// <param name="newVersion">The new version.</param>
        /// <returns>Components which are new in newVersion against oldVersion.</returns>
        public List<ComponentInfo> GetNewComponents(InstallerProductConfiguration oldVersion,
            InstallerProductConfiguration newVersion)
        {
            try
            {
                // A component is new when its name is absent from the old version. It is returned
                // only when it belongs, by name, to the new version's counterpart of a set
                // installed in the old version, matched by English set name. Example: old set
                // Tools installed, new Tools lists X, X absent from old: X is returned. A set
                // without an English counterpart makes First throw, and any error gives an empty
                // list.
                if (newVersion.Components == null || oldVersion.Components == null)
                {
                    return new List<ComponentInfo>();
                }

                List<ComponentInfo> newComponents = newVersion.Components
                    .Where(n => !oldVersion.Components.Select(n1 => n1.Name).Contains(n.Name)).ToList();
                List<ComponentInfo> selectedComponents = new List<ComponentInfo>();
                foreach (ComponentInfo component in newComponents)
                {
                    foreach (SetInfo installedSet in oldVersion.Sets.Where(x =>
                        x.InstallationStatus == InstallationStatus.Installed))
                    {
                        if (newVersion.Sets
                            .Where(x => x.Name.FirstOrDefault(l => l.Language == "en")
                                ?.Text == installedSet.Name.FirstOrDefault(l => l.Language == "en")?.Text).First()
                            .ComponentNameList.Contains(component.Name) && !selectedComponents.Contains(component))
                        {
                            selectedComponents.Add(component);
                        }
                    }
                }

                return selectedComponents;
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                return new List<ComponentInfo>();
            }
        }

        #region Private methods

        /// <summary>
        ///     Clears the uninstall components.
        /// </summary>
        private void ClearUnInstallComponents()
        {
            // Clearing in place means any other reference to the same list also sees it empty; a
            // null list is replaced by a new empty one.
            if (_installUninstallHandler.UnInstallableComponents == null)
            {
                _installUninstallHandler.UnInstallableComponents = new List<ComponentInfo>();
            }
            else
            {
                _installUninstallHandler.UnInstallableComponents.Clear();
            }
        }

        /// <summary>
        ///     Clears the install components.
        /// </summary>
        private void ClearInstallComponents()
        {
            if (_installUninstallHandler.InstallableComponents == null)
            {
                _installUninstallHandler.InstallableComponents = new List<ComponentInfo>();
            }
            else
            {
                _installUninstallHandler.InstallableComponents.Clear();
            }
        }

        /// <summary>
        ///     Gets the installable components.
        /// </summary>
        /// <returns></returns>
        internal List<ComponentInfo> GetInstallableComponents()
        {
            // Dependencies are resolved for non-prerequisite components marked for install, and
            // only dependencies that are themselves marked are kept. Marked prerequisites are
            // inserted at index 0, after any language-update entries are appended, so they come
            // first. Example: marked prerequisite P plus an extractor result of B, A with both
            // marked give P, B, A.
            List<ComponentInfo> components = _versionHandler.SelectedVersion.Components;
            List<ComponentInfo> selectedComponentsToInstall = (from c in components
                                                               where c.IsInstall && !c.IsPrerequisite
                                                               select c).Select(c => c).ToList();
            List<ComponentInfo> selectedComponentsWithDependenciesToInstall =
                (from d in _componentDependencyExtractor.GetDependencies(_versionHandler.SelectedVersion.Components,
                        selectedComponentsToInstall)
                 where d.IsInstall
                 select d).Select(c => c).ToList();


            if (UpdateLanguages)
            {
                selectedComponentsWithDependenciesToInstall.AddRange((from c in components
                                                                      where c.IsInstalled && c.UpgradeCode != null && !c.IsUninstall &&
                                                                            !c.IsExternalComponent && !c.IsAddOn &&
                                                                            c.CorrespondingProductLabel == null &&
                                                                            c.IsLanguageFeatureModificationSupported
                                                                      select c).ToList());
            }

            selectedComponentsWithDependenciesToInstall.InsertRange(0, (from c in components
                                                                        where c.IsInstall && c.IsPrerequisite
                                                                        select c).Select(c => c)
                                                                        .ToList());

            return selectedComponentsWithDependenciesToInstall;
        }

        /// <summary>
        ///     Gets the un installable components.
        /// </summary>
        /// <returns></returns>
        internal List<ComponentInfo> GetUnInstallableComponents()
        {
            List<ComponentInfo> components = _versionHandler.SelectedVersion.Components;
            List<ComponentInfo> selectedComponentsToUninstall = (from c in components
                                                                 where c.IsUninstall && !c.IsPrerequisite
                                                                 select c).Select(c => c).ToList();
            List<ComponentInfo> selectedComponentsWithDependenciesToUninstall = new List<ComponentInfo>();

            selectedComponentsWithDependenciesToUninstall = (from d in _componentDependencyExtractor.GetDependencies(_versionHandler.SelectedVersion.Components, selectedComponentsToUninstall)
                                                             where d.IsUninstall
                                                             select d).Select(c => c).ToList();


            // The dependency order is reversed for removal and marked prerequisites are appended
            // at the end. Example: an extractor result of B, A with both marked plus a marked
            // prerequisite P gives A, B, P, the mirror of the install order.
            selectedComponentsWithDependenciesToUninstall.Reverse();
            selectedComponentsWithDependenciesToUninstall.AddRange((from c in components
                                                                    where c.IsUninstall && c.IsPrerequisite
                                                                    select c).Select(c => c).ToList());

            return selectedComponentsWithDependenciesToUninstall;
        }

        /// <summary>
        ///     Gets the release note relative path.
        /// </summary>
        /// <param name="addOnName">Name of the add on.</param>
        /// <returns></returns>
        public string GetAddOnReleaseNotesPath(string addOnName)
        {
            // Empty when no version is selected; otherwise the version string is parsed, so a
            // malformed one throws.
            if (_versionHandler.SelectedVersion != null)
            {
                InstallerProductConfiguration version = _versionHandler.SelectedVersion;
                return _addOnHandler.GetAddOnReleaseNoteOfflinePath(new Version(version.Version), version.Name,
                    addOnName);
            }

            return string.Empty;
        }

        /// <summary>
        ///     Exports the component selection of the given product version to a json file.
        /// </summary>
        /// <param name="productId">The product id.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="productBuild">The product build.</param>
        /// <param name="pathToExport">The path of the json file.</param>
        /// <returns><c>true</c> if the file was written; otherwise, <c>false</c>.</returns>
        public bool ExportComponentsToJsonInternal(string productId, string productVersion, string productBuild,
            string pathToExport)
        {
            bool exported = false;
            InstallerProductConfiguration product;
            // An installed version matching id, version and build is preferred. The selected
            // version is used only when no installed one matches, and false is returned when
            // neither matches or the product has no components.
            if (_versionHandler.InstalledVersions.Any(p =>
                p.Id == productId && p.Version.Equals(productVersion) && p.Build.Equals(productBuild)))
            {
                product = _versionHandler.InstalledVersions.First(p =>
                    p.Id == productId && p.Version.Equals(productVersion) && p.Build.Equals(productBuild));
            }
            else if (_versionHandler.SelectedVersion.Id == productId &&
                     _versionHandler.SelectedVersion.Version == productVersion &&
                     _versionHandler.SelectedVersion.Build == productBuild)
            {
                product = _versionHandler.SelectedVersion;
            }
            else
            {
                return false;
            }

            List<ComponentInfo> components = product.Components.ToList();
            if (components.Count <= 0)
            {
                return false;
            }

            JObject productJson = new JObject
            {
                { "ProductId", productId },
                { "ProductName", product.Name },
                { "ProductLabel", product.Label },
                { "Version", productVersion },
                { "Build", productBuild },
                { "IsInstalled", product.IsInstalled },
                { "InstallDirX86", product.InstallDirX86 },
                { "InstallDirX64", product.InstallDirX64 },
                { "InstallationDriveAdditionalComponents", product.InstallationDriveAdditionalComponents },
                { "OnlineHelpDownloadPath", product.OnlineHelpDownloadPath },
                { "InstalledLanguages", product.InstalledLanguages }
            };
            // Added after the initializer; VersionName takes only the English text and is null
            // when none exists.
            productJson.Add("InstallationStatus", product.InstallationStatus.ToString());
            productJson.Add("VersionName", product.VersionName?.FirstOrDefault(x => x.Language == "en")?.Text);

            JArray componentsJson = new JArray();
            foreach (ComponentInfo component in components)
            {
                JObject componentJson = new JObject();
                // External components are not exported. InstallationStatus is the state after the
                // selection is applied: installed and not marked for uninstall, or marked for
                // install. ImportComponentsFromJsonInternal selects exactly the names whose value
                // is true.
                if (!component.IsExternalComponent)
                {
                    componentJson.Add("Name", component.Name);
                    componentJson.Add("Version", component.Version);
                    componentJson.Add("Build", component.Build);
                    componentJson.Add("Label", component.Label);
                    componentJson.Add("InstallationStatus",
                        component.IsInstalled && !component.IsUninstall || component.IsInstall);
                    componentsJson.Add(componentJson);
                }
            }

            productJson.Add("Components", componentsJson);
            try
            {
                // The parent folder is created when missing; any error while writing is logged and
                // yields false.
                DirectoryInfo parentDirectory = Directory.GetParent(pathToExport);
                if (parentDirectory != null && !Directory.Exists(parentDirectory.FullName))
                {
                    Directory.CreateDirectory(parentDirectory.FullName);
                }

                File.WriteAllText(pathToExport, productJson.ToString());
                exported = true;
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message);
            }

            return exported;
        }

        /// <summary>
        ///     Selects the product version and the components described in a json file.
        /// </summary>
        /// <param name="pathToJson">The path of the json file.</param>
        /// <param name="explicitSelectedBuild">The build to select; the latest build when empty.</param>
        public void ImportComponentsFromJsonInternal(string pathToJson, string explicitSelectedBuild)
        {
            UpdateLog.Info(Resources.ImportingConfigurationFromJsonFile + pathToJson);
            string productId;
            string version;
            JArray components;
            List<string> selectedComponentNames = new List<string>();
            try
            {
                // Read errors are logged with their stack trace and replaced by a generic
                // exception, so the original cause appears only in the log.
                JObject configuration = JObject.Parse(File.ReadAllText(pathToJson));
                productId = configuration.SelectToken("ProductId").Value<string>();
                version = configuration.SelectToken("Version").Value<string>();
                configuration.SelectToken("InstalledLanguages").Value<string>();
                components = configuration.SelectToken("Components").Value<JArray>();
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + Environment.NewLine + exception.StackTrace);
                throw new Exception(Resources.CouldNotReadConfigurationFile);
            }

            List<InstallerProductConfiguration> availableVersions = _versionHandler.AvailableVersions;
            if (availableVersions.Count(v => v.Version.Equals(version)) < 1)
            {
                throw new Exception(Resources.SelectedProductVersionBuildNotFound);
            }

            // Without an explicit build the highest build of the requested version is used,
            // compared numerically. Example: builds 1.9 and 1.10 choose 1.10. An explicit build is
            // taken as given and checked below.
            string build = string.IsNullOrEmpty(explicitSelectedBuild)
                ? availableVersions.Where(x => x.Version.Equals(version)).ToList()
                    .OrderBy(x => new Version(x.Build)).ToList().Last().Build
                : explicitSelectedBuild;

            // When a version with a label is already selected, the file must describe the same
            // product id and version; a different build is allowed.
            if (_versionHandler.SelectedVersion != null && !string.IsNullOrEmpty(_versionHandler.SelectedVersion.Label))
            {
                if (_versionHandler.SelectedVersion.Id != productId || _versionHandler.SelectedVersion.Version != version)
                {
                    throw new Exception(Resources.ConfigurationCouldNotBeImported);
                }
            }

            if (availableVersions.Count(v => v.Version.Equals(version) && v.Build.Equals(build)) < 1)
            {
                throw new Exception(Resources.SelectedProductVersionBuildNotFound);
            }

            string productLabel = availableVersions.First(v => v.Version.Equals(version) && v.Build.Equals(build)).Label;
            // The chosen version becomes the selected one and is stored before its components are
            // selected by name, newest entry first.
            _versionHandler.SetSelectedVersion(productLabel);
            _versionHandler.InsertSelectedVersionInfoIntoDb();
            foreach (JToken component in components)
            {
                string componentName = component.SelectToken("Name").Value<string>();
                if (component.SelectToken("InstallationStatus").Value<bool>())
                {
                    selectedComponentNames.Add(componentName);
                }
            }

            SelectLatestComponents(productLabel, selectedComponentNames, SortType.Name);
        }

        /// <summary>
        ///     Subscribes for events.
        /// </summary>
        private void SubScribeEvents()
        {
            // Connects handler and download service events to the forwarding methods below; the
            // add-on handler's signature event shares the forwarder used for the install/uninstall
            // handler's.
            _installUninstallHandler.RebootRequiredComponentEvent +=
                InstallUninstallHandlerRebootRequiredEvent;
            _downloadService.DownloadProgressValueChangedEvent += RaiseDownloadProgressEvent;
            _installUninstallHandler.InstallerProgressEvent += InstallUninstallProgressEvent;
            _installUninstallHandler.InstallActionStartEvent += InstallUninstallHandlerInstallActionStartEvent;
            _installUninstallHandler.WrongChecksumOrSignatureEvent += WrongChecksumOrSignatureEventMethod;
            _addOnHandler.WrongChecksumOrSignatureEvent += WrongChecksumOrSignatureEventMethod;
            _installUninstallHandler.MsiInstallerProgressEvent += InstallUninstallHandlerMsiInstallerProgressEvent;
        }

        /// <summary>
        ///     Unsubscribes for events.
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Called from Dispose to detach the forwarding methods from the handlers and the
            // download service.
            _installUninstallHandler.RebootRequiredComponentEvent -=
                InstallUninstallHandlerRebootRequiredEvent;
            _downloadService.DownloadProgressValueChangedEvent -= RaiseDownloadProgressEvent;
            _installUninstallHandler.InstallerProgressEvent -= InstallUninstallProgressEvent;
            _installUninstallHandler.InstallActionStartEvent -= InstallUninstallHandlerInstallActionStartEvent;
            _installUninstallHandler.WrongChecksumOrSignatureEvent -= WrongChecksumOrSignatureEventMethod;
            _addOnHandler.WrongChecksumOrSignatureEvent -= WrongChecksumOrSignatureEventMethod;
        }

        #endregion Private methods

        /// <summary>
        ///     Installs the uninstall handler reboot required event.
        /// </summary>
        /// <param name="rebootRequiredEventArgs"></param>
        #region Event invokers

        public void InstallUninstallHandlerRebootRequiredEvent(object sender,
            RebootRequiredEventArgs rebootRequiredEventArgs)
        {
            // Forwards through RaiseRebootRequiredComponentEvent, which also writes a log entry.
            RaiseRebootRequiredComponentEvent(rebootRequiredEventArgs);
        }

        /// <summary>
        ///     Installs the uninstall progress event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="installerProgressEventArgs">The installer progress event arguments.</param>
        public void InstallUninstallProgressEvent(object sender,
            InstallerProgressEventArgs installerProgressEventArgs)
        {
            // Re-raised with this instance as sender.
            InstallerProgressEvent?.Invoke(this, installerProgressEventArgs);
        }

        /// <summary>
        ///     Installs the uninstall handler external component installation event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        public void InstallUninstallHandlerInstallActionStartEvent(object sender, InstallerActionEventArgs eventArgs)
        {
            InstallActionStartEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        ///     Wrongs the checksum method.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event arguments.</param>
        public void WrongChecksumOrSignatureEventMethod(object sender, WrongChecksumOrSignatureEventArgs eventArgs)
        {
            // Keeps the original sender. The returned flag is not used here; the raising handler
            // reads IsSignatureIgnoredByUser from the same args object.
            RaiseWrongChecksumOrSignatureEvent(sender, eventArgs);
        }

        /// <summary>
        ///     Starts the execution.
        /// </summary>
        public void RaiseExecutionStartedEvent()
        {
            // Cancel, pause and download cancellation are reset before subscribers hear about the
            // start, so a cancellation left from a previous run cannot stop the new one.
            _installUninstallHandler.CancelAction = false;
            _installUninstallHandler.PauseAction = false;
            _downloadService.ResetCancellationStatus();
            ExecutionStartedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Raises the execution completed event.
        /// </summary>
        public void RaiseExecutionCompletedEvent(bool actionSuccessful)
        {
            UpdateLog.Info("Execution completed with success: " + actionSuccessful);
            // Each completion is logged with its success flag before subscribers are notified.
            ExecutionCompletedEvent?.Invoke(this, new ActionCompletedEventArgs(actionSuccessful));
        }

        /// <summary>
        /// Raises the download action start event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="installerActionEventArgs">The installer action event arguments.</param>
        private void RaiseDownloadActionStartEvent(object sender, InstallerActionEventArgs installerActionEventArgs)
        {
            DownloadActionStartEvent?.Invoke(sender, installerActionEventArgs);
        }

        /// <summary>
        ///     Raises the download progress event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void RaiseDownloadProgressEvent(object sender, DownloadProgressEventArgs e)
        {
            DownloadManagerProgressEvent?.Invoke(this, e);
        }

        /// <summary>
        ///     Raises the wrong checksum event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="wrongChecksumOrSignatureEventArgs">The wrong checksum event arguments.</param>
        /// <returns></returns>
        public bool RaiseWrongChecksumOrSignatureEvent(object sender,
            WrongChecksumOrSignatureEventArgs wrongChecksumOrSignatureEventArgs)
        {
            WrongChecksumOrSignatureEvent?.Invoke(sender, wrongChecksumOrSignatureEventArgs);
            // Handlers answer through the args: once they have run, IsSignatureIgnoredByUser tells
            // the caller whether to continue. Without subscribers the flag keeps the value the
            // args were created with.
            return wrongChecksumOrSignatureEventArgs.IsSignatureIgnoredByUser;
        }

        /// <summary>
        ///     Installs the uninstall handler component installation progress event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void InstallUninstallHandlerMsiInstallerProgressEvent(object sender, MsiProgressEventArgs e)
        {
            // Passes the original sender on, unlike the installer progress forwarder.
            MsiInstallerProgressEvent?.Invoke(sender, e);
        }

        /// <summary>
        ///     Raises the reboot required component event.
        /// </summary>
        /// <param name="rebootRequiredEventArgs">
        ///     if set to <c>true</c> [is reboot required].
        /// </param>
        private void RaiseRebootRequiredComponentEvent(RebootRequiredEventArgs rebootRequiredEventArgs)
        {
            UpdateLog.Info("Reboot required by msi.");
            RebootRequiredComponentEvent?.Invoke(this, rebootRequiredEventArgs);
        }

        #endregion Event invokers

        #region Dispose

        /// <summary>
        ///     Releases managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     Indicates that managed resources should be released.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Runs once and only when disposing is true. It also disposes the injected version,
            // download, disk space, required component and offer code services, so this instance
            // owns them and they cannot be used elsewhere afterwards.
            if (disposing && !_disposed)
            {
                _installUninstallHandler.Dispose();
                _diskSpaceService?.Dispose();
                _requiredComponentService?.Dispose();
                _downloadService.Dispose();
                _versionHandler?.Dispose();
                _localOfferCodeService?.Dispose();
                UnsubscribeEvents();
                _disposed = true;
            }
        }

        /// <inheritdoc />
        /// <summary>
        ///     Releases all resources used by the implementation of this interface.
        /// </summary>
        public void Dispose()
        {
            // A repeated call returns here without disposing anything a second time.
            if (_disposed)
            {
                return;
            }

            Dispose(true);

            // Take this object off the finalization
            // queue and prevent finalization code for this
            // object from executing a second time.

            // ReSharper disable once GCSuppressFinalizeForTypeWithoutDestructor
            GC.SuppressFinalize(this);
        }

        #endregion Dispose
    }
}
