/*
 * Gives the installer's front end one object to call instead of the engine services, and most
 * methods pass the call on to a single service. Engine objects are mapped to DTOs with the
 * AutoMapper instance that the database service exposes. Much of the state lives in the version
 * handler's selected product, version and source, so a version should be selected (for example
 * through SetSelectedVersion) before calling methods that read SelectedVersion. Events from the
 * component service and the online help service are relayed through this object's own events, and
 * two of those relays set the _executionRunning flag that UpdateInstaller and IsExecutionRunning
 * read. The class also updates the installer itself, zips log files for support, and saves the
 * download settings through SettingsSerializer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using JaldeMex.Installer.Compression.Zip;
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.DiskSpace;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Engine.DTOs;
using JaldeMex.Installer.Engine.Extractor;
using JaldeMex.Installer.Engine.LocalOfferCode;
using JaldeMex.Installer.Engine.MsiSeviceHandler;
using JaldeMex.Installer.Engine.OfflineMedium;
using JaldeMex.Installer.Engine.OnlineHelp;
using JaldeMex.Installer.Engine.Product;
using JaldeMex.Installer.Engine.Properties;
using JaldeMex.Installer.Engine.RequiredComponents;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowsApi;
using JaldeMex.Platform.DigitalSignatures;
using JaldeMex.Platform.DigitalSignatures.Common;

namespace JaldeMex.Installer.Engine.Facade
{
    using Environment = System.Environment;

    /// <summary>
    /// Implements IFacade by delegation and IDisposable so that the version handler and offline
    /// medium service can be disposed and the event relays detached.
    /// </summary>
    public class Facade : IFacade, IDisposable
    {
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Holds the selected product, version and source that most of the methods below read, so
        /// its state decides which version they act on.
        /// </summary>
        private readonly IVersionHandler _versionHandler;
        private readonly IOfflineMediumService _offlineMediumService;
        private readonly IComponentService _componentService;
        private readonly ILocalOfferCodeService _localOfferCodeService;
        /// <summary>
        /// Besides storing pending actions and local offer codes, this service exposes the Mapper
        /// used for every entity-to-DTO conversion in this class.
        /// </summary>
        private readonly IDatabaseService _databaseService;
        /// <summary>
        /// Polled by the execution-completed relay and read by the help progress relay, so its
        /// IsHelpInstallationRunning flag controls when completion is reported.
        /// </summary>
        private readonly IOnlineHelpService _onlineHelpService;
        private readonly IAdvertisementHandler _advertisementHandler;
        private readonly IFileSystemManager _fileSystemManager;
        /// <summary>
        /// True from the component service's execution-started event until its completed event has
        /// been relayed, after any help installation has finished; UpdateInstaller refuses to run
        /// while it is set.
        /// </summary>
        private bool _executionRunning;

        /// <summary>
        /// Builds the concrete services in dependency order, because each constructor takes
        /// services created before it. The database service comes before local offer codes, both
        /// come before the version handler, and the version handler comes before online help and
        /// the component service.
        /// </summary>
        public Facade()
        {
            _fileSystemManager = new FileSystemManager();
            _downloadService = new DownloadService();
            _databaseService = new DatabaseService();
            _localOfferCodeService = new LocalOfferCodeService(_databaseService);
            _versionHandler = new VersionHandler(_databaseService, _localOfferCodeService,_downloadService, _fileSystemManager);
            _onlineHelpService = new OnlineHelpService(_versionHandler);
            _advertisementHandler = new AdvertisementHandler(_downloadService, _fileSystemManager);
            // Kept as a local and not a field, because only the component service and the offline
            // medium service use it; both get this same instance.
            var diskSpaceService = new DiskSpaceService(_onlineHelpService);
            _componentService = new ComponentService(_versionHandler, _databaseService,
                _downloadService, new BasicComponentHandler(_databaseService, _fileSystemManager),
                new RequiredComponentService(), diskSpaceService, _localOfferCodeService,_onlineHelpService,new MsiHandler(), new ExtractorService(), new FileSystemManager());
            // The offline medium service is built last because it needs the finished component
            // service.
            _offlineMediumService = new OfflineMediumService(_componentService, _versionHandler, _downloadService, diskSpaceService, _onlineHelpService, _fileSystemManager);

            // The boolean result is ignored, so a failed registration only leaves log entries and
            // does not stop construction.
            RegisterEventLogSource("JaldeMex Software");
            // Runs after every service exists, because the relays attach to the component service
            // and the online help service.
            SubscribeEvents();
        }

        /// <summary>
        /// Takes ready-made services, for example for tests. No argument is checked for null, and
        /// SubscribeEvents dereferences componentService and onlineHelpService, so passing null for
        /// either makes this constructor throw.
        /// </summary>
        public Facade(IDownloadService downloadService,
            IDatabaseService databaseService, ILocalOfferCodeService localOfferCodeService,
            IVersionHandler versionHandler, IOnlineHelpService onlineHelpService,
            IAdvertisementHandler advertisementHandler, IComponentService componentService,
            IOfflineMediumService offlineMediumService, IFileSystemManager fileSystemManager)
        {
            _downloadService = downloadService;
            _databaseService = databaseService;
            _localOfferCodeService = localOfferCodeService;
            _versionHandler = versionHandler;
            _onlineHelpService = onlineHelpService;
            _advertisementHandler = advertisementHandler;
            _componentService = componentService;
            _offlineMediumService = offlineMediumService;
            _fileSystemManager = fileSystemManager;

            RegisterEventLogSource("JaldeMex Software");
            SubscribeEvents();
        }

        #region Events

        public event EventHandler<ActionInformationEventArgs> InstallActionStartEvent;
        private void ComponentService_InstallActionStartEvent(object sender, InstallerActionEventArgs e)
        {
            // Copies the component service's action data into the public
            // ActionInformationEventArgs and casts CurrentStatus to InstallerStatusDto. The
            // original sender is passed through, so subscribers see the component service as the
            // sender and not this facade.
            InstallActionStartEvent?.Invoke(sender,
                new ActionInformationEventArgs(e.ComponentName, e.CurrentActionIndex, e.ActionsCount,
                    e.CurrentAction, (InstallerStatusDto) e.CurrentStatus));
        }

        public event EventHandler<ActionInformationEventArgs> DownloadActionStartEvent;
        private void ComponentService_DownloadActionStartEvent(object sender, InstallerActionEventArgs e)
        {
            // Same conversion as the install relay, but raised for download actions so callers can
            // tell the two phases apart.
            DownloadActionStartEvent?.Invoke(sender,
                new ActionInformationEventArgs(e.ComponentName, e.CurrentActionIndex, e.ActionsCount,
                    e.CurrentAction, (InstallerStatusDto) e.CurrentStatus));
        }
        public event EventHandler<EventArgs> RebootRequiredComponentEvent;
        private void ComponentService_RebootRequiredComponentEvent(object sender, RebootRequiredEventArgs e)
        {
            // The RebootRequiredEventArgs content is dropped, so subscribers only learn that a
            // reboot is required, not for which component.
            RebootRequiredComponentEvent?.Invoke(sender, new EventArgs());
        }

        public event EventHandler<MsiProgressEventArgs> MsiInstallerProgressEvent;
        private void ComponentServiceMsiInstallerProgressEvent(object sender, MsiProgressEventArgs e)
        {
            // Forwarded unchanged, including the event args instance.
            MsiInstallerProgressEvent?.Invoke(sender, e);
        }

        public event EventHandler<EventArgs> ExecutionStartedEvent;
        private void ComponentServiceExecutionStartedEvent(object sender, EventArgs e)
        {
            // The flag is set before the event is forwarded, so ExecutionStartedEvent handlers
            // already see IsExecutionRunning return true.
            _executionRunning = true; 
            ExecutionStartedEvent?.Invoke(sender, new EventArgs());
        }

        public event EventHandler<ActionCompletedEventArgs> ExecutionCompletedEvent;
        private void ComponentServiceExecutionCompletedEvent(object sender, ActionCompletedEventArgs e)
        {
            // Runs on whatever thread raised the component service's completion event and blocks
            // it for at least one second, then keeps polling once per second while help
            // installation is running. Listeners therefore hear of completion only after help work
            // has stopped: if help finishes 2.5 s after the component work, the event is forwarded
            // after about 3 s.
            Thread.Sleep(1000);
            while (_onlineHelpService.IsHelpInstallationRunning)
            {
                Thread.Sleep(1000);
            }

            // Cleared only after the wait, so UpdateInstaller stays blocked until help
            // installation has ended as well.
            _executionRunning = false;
            ExecutionCompletedEvent?.Invoke(sender, e);
        }

        public event EventHandler<InstallerProgressEventArgs> InstallerProgressEvent;

        private void ComponentService_InstallerProgressEvent(object sender, InstallerProgressEventArgs e)
        {
            // Forwarded as-is; no scaling or throttling is applied here.
            InstallerProgressEvent?.Invoke(sender, e);
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadManagerProgressEvent;

        private void ComponentService_DownloadManagerProgressEvent(object sender, DownloadProgressEventArgs e)
        {
            DownloadManagerProgressEvent?.Invoke(sender, e);
        }

        public event EventHandler<WrongChecksumOrSignatureEventArgs> WrongChecksumOrSignatureEvent;

        private void ComponentService_WrongChecksumOrSignatureEvent(object sender,
            WrongChecksumOrSignatureEventArgs e)
        {
            // Forwarded unchanged so the UI can react to a failed checksum or signature check
            // reported by the component service.
            WrongChecksumOrSignatureEvent?.Invoke(sender, e);
        }

        public event EventHandler<ProgressEventArgs> HelpProgressEvent;

        private void OnlineHelpService_HelpProgressEvent(object sender, HelpProgressEventArgs e)
        {
            // The int cast drops any fraction, so 99.9 percent is reported as 99. The completion
            // flag is the inverse of IsHelpInstallationRunning at the moment the event arrives,
            // not a check that the percentage reached 100.
            var progressInPercent = (int) e.ProgressInPercent;
            HelpProgressEvent?.Invoke(sender,
                new ProgressEventArgs(progressInPercent, !_onlineHelpService.IsHelpInstallationRunning));
        }

        public event EventHandler<ProgressEventArgs> HelpProgressEventV3;

        /// <summary>
        /// Called once by each constructor. Every handler attached here has a matching removal in
        /// UnSubscribeEvents, and the two lists must be kept in step so Dispose detaches
        /// everything.
        /// </summary>
        private void SubscribeEvents()
        {
            _componentService.ExecutionCompletedEvent += ComponentServiceExecutionCompletedEvent;
            _componentService.ExecutionStartedEvent += ComponentServiceExecutionStartedEvent;
            _componentService.MsiInstallerProgressEvent += ComponentServiceMsiInstallerProgressEvent;
            _componentService.DownloadActionStartEvent += ComponentService_DownloadActionStartEvent;
            _componentService.InstallActionStartEvent += ComponentService_InstallActionStartEvent;
            _componentService.RebootRequiredComponentEvent += ComponentService_RebootRequiredComponentEvent;
            _componentService.WrongChecksumOrSignatureEvent += ComponentService_WrongChecksumOrSignatureEvent;
            _componentService.InstallerProgressEvent += ComponentService_InstallerProgressEvent;
            _componentService.DownloadManagerProgressEvent += ComponentService_DownloadManagerProgressEvent;
            _onlineHelpService.HelpProgressEvent += OnlineHelpService_HelpProgressEvent;
        }

        /// <summary>
        /// Called from Dispose so the component service and help service no longer hold references
        /// to this object after disposal.
        /// </summary>
        private void UnSubscribeEvents()
        {
            _componentService.ExecutionCompletedEvent -= ComponentServiceExecutionCompletedEvent;
            _componentService.ExecutionStartedEvent -= ComponentServiceExecutionStartedEvent;
            _componentService.DownloadActionStartEvent -= ComponentService_DownloadActionStartEvent;
            _componentService.MsiInstallerProgressEvent -= ComponentServiceMsiInstallerProgressEvent;
            _componentService.InstallActionStartEvent -= ComponentService_InstallActionStartEvent;
            _componentService.RebootRequiredComponentEvent -= ComponentService_RebootRequiredComponentEvent;
            _componentService.WrongChecksumOrSignatureEvent -= ComponentService_WrongChecksumOrSignatureEvent;
            _componentService.InstallerProgressEvent -= ComponentService_InstallerProgressEvent;
            _componentService.DownloadManagerProgressEvent -= ComponentService_DownloadManagerProgressEvent;
            _onlineHelpService.HelpProgressEvent -= OnlineHelpService_HelpProgressEvent;
        }

        # endregion

        /// <summary>
        /// Creates the source under the Application log only when it does not exist yet. On
        /// Windows, checking for and creating event sources can throw without administrative
        /// rights; any exception is logged and turned into false.
        /// </summary>
        public static bool RegisterEventLogSource(string eventLogSourceName)
        {
            try
            {
                // SourceExists searches all event logs, so it can throw when some logs cannot be
                // read; that case also ends in the catch below.
                if (!EventLog.SourceExists(eventLogSourceName))
                {
                    EventLog.CreateEventSource(new EventSourceCreationData(eventLogSourceName, "Application"));
                }

                return true;
            }
            catch (Exception e)
            {
                UpdateLog.Error("unable to register event log source for Integrity Check");
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Downloads the installer setup from the server into the temp folder, checks its
        /// signature, compares its file version with the installed one and, if it is newer, starts
        /// it and ends the current process. The work runs on a task-pool thread, so the caller's
        /// thread is not blocked while downloading.
        /// </summary>
        public async Task UpdateInstaller()
        {
            // Checked before any work starts, so an update cannot begin while a component
            // execution is running.
            if (_executionRunning)
                throw new Exception(Resources.PleaseFinishCurrentProcessBeforeUpdatingInstaller);

            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Version onlineVersion;
                    Version currentVersion;
                    string latestInstaller;
                    // Every failure inside this block, including a missing server response or a
                    // bad signature, is logged and replaced by the generic UpdateWasNotSuccessful
                    // message.
                    try
                    {
                        // Built from the server's absolute URI plus an offlineMedium folder and a
                        // fixed setup file name.
                        string offlineMediumInstallerPath =Path.Combine(_downloadService.GetServerUri().AbsoluteUri,"offlineMedium",
                            "JaldeMexSoftwareInstallerSetup.exe");

                        // The download target is a fixed name in the user's temp folder, so
                        // repeated updates reuse the same path.
                        latestInstaller = Path.Combine(Path.GetTempPath(), "JaldeMexSoftwareInstallerSetup.exe");
                        // The server is probed before downloading so that an unreachable file ends
                        // in a logged error and a generic failure.
                        if (_downloadService.GetServerResponse(new Uri(offlineMediumInstallerPath)))
                        {
                            _downloadService.StartDownload(new Uri(offlineMediumInstallerPath), new Uri(latestInstaller), null);
                        }
                        else
                        {
                            UpdateLog.Error("No Server response for file: " + offlineMediumInstallerPath);
                            throw new Exception(Resources.UpdateWasNotSuccessful);
                        }

                        // Any result other than Success aborts the update before the downloaded
                        // file is read or started.
                        if (VerifySignedFile.Verify(latestInstaller, false, new List<string>()) != VerificationTrustResults.Success)
                            throw new Exception("The signature of " + latestInstaller + " is not valid");

                        // The version read from the downloaded file's metadata is what gets
                        // compared, not anything the server reports.
                        onlineVersion = _fileSystemManager.GetFileVersion(latestInstaller);
                        // A null or malformed installed version string makes the Version
                        // constructor throw, which the catch below turns into the generic failure.
                        currentVersion = new Version(GetMeiVersion());
                    }
                    catch (Exception e)
                    {
                        UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                        throw new Exception(Resources.UpdateWasNotSuccessful);
                    }

                    if (onlineVersion <= currentVersion)
                        throw new Exception(Resources.NoNewerVersionAvailable);

                    UpdateLog.Info("current version is : " + currentVersion + ", updating Installer to version " +
                                   onlineVersion);

                    UpdateLog.Info("closing Installer after starting setup " + latestInstaller);
                    // The setup is started first and the process is then ended with exit code 0.
                    // On success the await below never returns, because the whole process
                    // terminates.
                    Process.Start(latestInstaller);
                    Environment.Exit(0);
                });
            }
            catch (Exception e)
            {
                // Rethrows the inner exception when there is one and otherwise the caught
                // exception, so callers see the message built above.
                throw e.InnerException ?? e;
            }
        }

        public bool GetServerResponse()
        {
            return _downloadService.GetServerResponse();
        }

        public bool GetServerResponse(string relativePath)
        {
            return _downloadService.GetServerResponse(new Uri(_downloadService.GetServerUri(), relativePath));
        }

        public bool IsComputerArchitectureSuitable()
        {
            // Checks the selected version's components against the operating system's bitness as
            // reported by Environment.Is64BitOperatingSystem.
            return _versionHandler.IsComputerArchitectureSuitable(_versionHandler.SelectedVersion.Components,
                Environment.Is64BitOperatingSystem);
        }

        public string IsVijeoUpdated()
        {
            return _componentService.IsVijeoUpdated();
        }

        public List<string> IsSharedComponentSelectedForUninstallation(string productLabel)
        {
            return _versionHandler.IsSharedComponentSelectedForUninstallation(productLabel);
        }

        public List<string> CheckArchitectureOfSelectedComponents()
        {
            return _componentService.CheckArchitectureOfSelectedComponents();
        }

        public List<string> GetSelectedComponentsWhichNeedDotNet35()
        {
            // Only the component names are returned, not the full component objects.
            return _componentService.GetSelectedComponentsWhichNeedDotNet35().Select(x => x.Name).ToList();
        }

        public List<string> GetNewComponentNames(string oldVersionLabel)
        {
            // First throws InvalidOperationException when no installed version has this label; the
            // exception is not caught here.
            InstallerProductConfiguration oldVersion =
                _versionHandler.InstalledVersions.First(x => x.Label == oldVersionLabel);

            // New components are found by comparing the old installed version with the currently
            // selected version.
            return _componentService.GetNewComponents(oldVersion, _versionHandler.SelectedVersion).Select(x => x.Name)
                .ToList();
        }

        public void SelectSetForInstallation(string setName)
        {
            _componentService.SelectSetForInstallation(setName);
        }

        public void SelectSetForUninstallation(string setName)
        {
            _componentService.SelectSetForUninstallation(setName);
        }

        public void UnselectSet(string setName)
        {
            _componentService.UnselectSet(setName);
        }

        public RequiredSpaceResponse GetRequiredSpace()
        {
            return _componentService.GetRequiredSpace();
        }

        public void CleanUpSelection()
        {
            // The null-conditional passes null to the component service when no version is
            // selected, instead of throwing here.
            _componentService.CleanUpSelection(_versionHandler.SelectedVersion?.Label);
        }

        public void UpdateInstallDirX64(string path)
        {
            _versionHandler.UpdateInstallDirX64(path);
        }

        public void UpdateInstallDirX86(string path)
        {
            _versionHandler.UpdateInstallDirX86(path);
        }

        public void UpdateInstallationDriveAdditionalComponents(string drive)
        {
            // Passes every drive known to the system so that the version handler can check the
            // chosen drive against them.
            _versionHandler.UpdateInstallationDriveAdditionalComponents(drive, DriveInfo.GetDrives());
        }

        public IReadOnlyCollection<string> GetAvailableDrives()
        {
            return _componentService.GetAvailableDrives();
        }

        public void UpdateProductAndVersionInformation()
        {
            _versionHandler.UpdateProductAndVersionInformation();
        }

        public List<string> GetSourceList()
        {
            // Returns only the source names; GetSourceListTypeSource below returns the Source
            // objects in a new list.
            return _versionHandler.SourceList.Select(x => x.Name).ToList();
        }

        public Source GetSelectedSource()
        {
            return _versionHandler.SelectedSource;
        }

        public void SetSelectedSource(SourceMode sourceMode)
        {
            _versionHandler.SetSelectedSource(sourceMode);
        }

        public void SetSelectedSource(string newSourcePath)
        {
            _versionHandler.SetSelectedSource(newSourcePath);
        }

        public List<Source> GetSourceListTypeSource()
        {
            // ToList creates a new list, so callers can change the list without affecting the
            // handler's collection, but the Source objects are shared.
            return _versionHandler.SourceList.ToList();
        }


        public string GetReleaseNotesPath(string label)
        {
            return _versionHandler.GetReleaseNotesPath(label);
        }

        public void DownloadOrCopyReleaseNotes(string label)
        {
            _versionHandler.DownloadOrCopyReleaseNotes(label);
        }

        public string GetAddOnReleaseNotesPath(string addOnName)
        {
            return _componentService.GetAddOnReleaseNotesPath(addOnName);
        }

        public string ExtractAddOnReleaseNotesPath(string addOnPath, string destinationPath)
        {
            return _componentService.ExtractAddOnReleaseNote(addOnPath, destinationPath);
        }

        public List<ProductInfoDto> GetAvailableProducts()
        {
            // Mapping goes through the database service's Mapper, so the ProductInfo-to-DTO
            // configuration lives there.
            return _databaseService.Mapper.Map<List<ProductInfo>, List<ProductInfoDto>>(_versionHandler
                .AvailableProducts);
        }

        public List<ProductInfoDto> GetInstalledProducts()
        {
            return _databaseService.Mapper.Map<List<ProductInfo>, List<ProductInfoDto>>(_versionHandler
                .InstalledProducts);
        }

        public List<VersionInfoDto> GetInstalledVersions()
        {
            List<InstallerProductConfiguration> versions = _versionHandler.InstalledVersions;

            return _databaseService.Mapper.Map<List<InstallerProductConfiguration>, List<VersionInfoDto>>(versions);
        }

        public List<VersionInfoDto> GetAvailableVersions(string selectedProductId)
        {
            // Only versions whose Id equals the given product id are kept, so the product id is
            // matched against the version's Id property.
            List<InstallerProductConfiguration> versions = _versionHandler.AvailableVersions
                .Where(x => x.Id == selectedProductId).ToList();

            List<VersionInfoDto> result = _databaseService.Mapper
                .Map<List<InstallerProductConfiguration>, List<VersionInfoDto>>(versions);
            // The mapped list is reversed, so handler order A, B, C is returned as C, B, A.
            result.Reverse();
            return result;
        }

        public List<ComponentInfoDto> GetAvailableComponents()
        {
            // Filtered after mapping, on the DTO flags. A component with no local offer id is
            // always listed; one with an id is listed only once its local offer code is unlocked.
            return _databaseService.Mapper.Map<List<ComponentInfo>, List<ComponentInfoDto>>(_versionHandler
                    .SelectedVersion.Components)
                .Where(x => x.LocalOfferId == null || x.IsLocalOfferCodeUnlocked).ToList();
        }

        public List<ComponentInfoDto> GetAvailableAddOns()
        {
            // Filtered before mapping, so only components flagged IsContainerSeco are mapped at
            // all.
            return _databaseService.Mapper.Map<List<ComponentInfo>, List<ComponentInfoDto>>(
                _versionHandler.SelectedVersion.Components.Where(x => x.IsContainerSeco).ToList());
        }

        public List<ComponentInfoDto> GetChildContainerComponents(string containerLabel)
        {
            // Reads child components straight from the database for the given container label, not
            // from the selected version.
            return _databaseService.Mapper.Map<List<ComponentInfo>, List<ComponentInfoDto>>(_databaseService
                .GetChildContainerComponents(containerLabel)
                .ToList());
        }

        public List<ComponentPendingAction> GetPendingActions()
        {
            return _componentService.GetPendingComponentList().ToList();
        }

        public double GetHelpFilesSizeForDownload()
        {
            return _componentService.GetRequiredSpaceForHelpFiles();
        }


        public double GetSizeOfComponentsToProgress()
        {
            try
            {
                // Adds the uncompressed sizes of the four component lists, each divided by 1024
                // twice: 10,485,760 to download plus 5,242,880 to install gives 10 + 5 = 15.
                // Components in more than one list are counted once per list.
                return (_componentService.ComponentsToDownload.Sum(s => s.UncompressedSize) / 1024f / 1024f)
                       + (_componentService.InstallableComponents.Sum(s => s.UncompressedSize) / 1024f / 1024f)
                       + (_componentService.UninstallableComponents.Sum(s => s.UncompressedSize) / 1024f / 1024f)
                       + (_componentService.RepairComponents.Sum(s => s.UncompressedSize) / 1024f / 1024f);
            }
            catch (Exception)
            {
                // Any exception, such as a null list, yields 0, so callers cannot tell an error
                // apart from having nothing to process.
                return 0;
            }
        }

        public bool IsProductSpecificationFilesExists()
        {
            // Path.Combine throws on a null part, and if a later part is a rooted path the earlier
            // parts are dropped.
            string productSpecificationPath = Path.Combine(_versionHandler.SelectedVersion.InstallationPath,
                _versionHandler.SelectedVersion.VersionSpecificationFolder,
                _versionHandler.SelectedVersion.ProductSpecification);
            return _fileSystemManager.FileExists(productSpecificationPath);
        }

        public List<SetInfoDto> GetAvailableSets()
        {
            // Set statuses are refreshed before mapping so the DTOs reflect the current install
            // state of the selected version.
            _versionHandler.UpdateSetsStatus(_versionHandler.SelectedVersion);
            return _databaseService.Mapper.Map<List<SetInfo>, List<SetInfoDto>>(_versionHandler.SelectedVersion.Sets);
        }

        public void SetSelectedVersion(string productLabel)
        {
            try
            {
                _versionHandler.SetSelectedVersion(productLabel);
            }
            catch (SignatureException e)
            {
                // Only the message is kept when converting to SignatureOrChecksumException; other
                // exception types propagate unchanged.
                throw new SignatureOrChecksumException(e.Message);
            }
        }

        /// <summary>
        /// Static so UpdateInstaller and other callers can read the installed version without an
        /// instance; GetMeiInstalledVersion below returns the same value.
        /// </summary>
        public static string GetMeiVersion()
        {
            return MsiHandlerUtilityMethods.GetMeiInstalledVersion();
        }

        public void CreateOfflineMedium(string selectedDestinationPath, bool cleanUpDestinationFolder)
        {
            // Always uses the currently selected version's label as the version to put on the
            // medium.
            _offlineMediumService.CreateOfflineMedium(_versionHandler.SelectedVersion.Label, selectedDestinationPath,
                cleanUpDestinationFolder);
        }

        public bool IsPartiallyCreatedOfflineMediumExisting(string destinationFolder, string label)
        {
            return _offlineMediumService.IsPartiallyCreatedOfflineMediumExisting(destinationFolder, label);
        }

        public bool IsProductListAndProductVersionListChecksumValid(string productListPath)
        {
            return _offlineMediumService.IsProductListAndProductVersionListChecksumValid(productListPath);
        }

        public bool ChecksumFileExists(string filePath)
        {
            return _offlineMediumService.ChecksumFileExists(filePath);
        }

        public void InstallFullProduct()
        {
            _componentService.InstallFullProduct();
        }

        public void UninstallProduct(string productLabel, bool removeSharedComponents)
        {
            try
            {
                // Before uninstalling a product, all installed help languages are marked for
                // removal. A failure here is only logged and the uninstall continues without them.
                _onlineHelpService.SelectedLanguagesForUninstallation = _onlineHelpService.GetInstalledHelpLanguages();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

            _componentService.UninstallProduct(productLabel, removeSharedComponents);
        }

        public void InstallLatestComponents(string productLabel, List<string> uniqueComponents, SortTypeDto sortTypeDto)
        {
            // The DTO sort type is converted through the shared Mapper before being handed to the
            // component service.
            SortType sortType = _databaseService.Mapper.Map<SortTypeDto, SortType>(sortTypeDto);
            _componentService.SelectLatestComponents(productLabel, uniqueComponents, sortType);
            // Selection and execution run in one call; the flags are the same as ExecuteComponents
            // uses.
            _componentService.ExecuteComponents(false, false);
        }

        public void UninstallComponents(string productLabel, List<string> uniqueComponents, SortTypeDto sortTypeDto)
        {
            SortType sortType = _databaseService.Mapper.Map<SortTypeDto, SortType>(sortTypeDto);
            _componentService.UnselectLatestComponents(productLabel, uniqueComponents, sortType);
            // Goes through ExecuteComponents, which makes the same component service call as
            // InstallLatestComponents.
            ExecuteComponents();
        }

        public bool ValidateLocalOfferCode(string code)
        {
            return _localOfferCodeService.ValidateLocalOfferCode(code);
        }

        public List<ComponentInfoDto> AddLocalOfferCode(string code)
        {
            // The component service returns the components newly unlocked by the code; they are
            // mapped as a read-only collection and then copied into a list.
            return _databaseService
                .Mapper
                .Map<IReadOnlyCollection<ComponentInfo>, IReadOnlyCollection<ComponentInfoDto>>(_componentService
                    .AddLocalOfferCode(code).ToList())
                .ToList();
        }

        public void DeleteLocalOfferCode(string code)
        {
            // Works directly on the database; the in-memory unlock state held by the local offer
            // code service is not changed here.
            _databaseService.DeleteLocalOfferCode(code);
        }

        public void SaveLocalOfferCode(string code)
        {
            _databaseService.AddLocalOfferCode(code);
        }

        public void InsertProductInfoIntoDb(string label)
        {
            // Changes the selected version as a side effect, so later calls act on this label.
            // Unlike SetSelectedVersion, a SignatureException is not converted here.
            _versionHandler.SetSelectedVersion(label);
            _versionHandler.InsertSelectedVersionInfoIntoDb();
        }

        public string ImportExternalComponent(string componentPath, bool isRequirementFullFilled)
        {
            var result = _componentService.ImportExternalComponent(componentPath, isRequirementFullFilled);
            // An empty string means the import succeeded; otherwise the output object's text is
            // returned as the error to show.
            return !result.Response ? result.Output.ToString() : string.Empty;
        }

        public bool DownloadAddOnReleaseNotes(string addOnLabel)
        {
            return _componentService.DownloadAddOnReleaseNotes(addOnLabel);
        }

        public void ExecutePendingActions()
        {
            // Pending actions are selected first so that ExecuteComponents has something to run.
            // The first argument is true here, unlike ExecuteComponents below, where it is false.
            _componentService.SelectPendingActions();
            UpdateLog.Info("Execute Pending Actions");
            _componentService.ExecuteComponents(true,false);
        }

        public void ExecuteComponents()
        {
            _componentService.ExecuteComponents(false, false);
        }

        public void ReplaceVersion(string oldProductLabel, string newProductLabel, bool installNewComponents)
        {
            _componentService.ReplaceVersion(oldProductLabel, newProductLabel, installNewComponents);
        }

        public void ClearPendingActions()
        {
            // Clears the stored pending actions in the database only; current selections in the
            // component service are untouched.
            _databaseService.ClearPendingActions();
        }

        public bool IsProductMinRequirementFullFilled(string meiMinimumInstalledVersion)
        {
            return _versionHandler.IsProductMinRequirementFullFilled(meiMinimumInstalledVersion);
        }

        public ProductInfoDto GetSelectedProduct()
        {
            return _databaseService.Mapper.Map<ProductInfo, ProductInfoDto>(_versionHandler.SelectedProduct);
        }

        public void SetSelectedProduct(string productId)
        {
            _versionHandler.SetSelectedProduct(productId);
        }

        public VersionInfoDto GetSelectedVersion()
        {
            return _databaseService.Mapper.Map<InstallerProductConfiguration, VersionInfoDto>(_versionHandler
                .SelectedVersion);
        }

        public void UpdateInstallLanguageList(List<string> languages)
        {
            _versionHandler.UpdateInstallLanguageList(languages);
        }

        public bool CheckVersionAvailabilityAtSelectedSource()
        {
            return _versionHandler.CheckVersionAvailabilityAtSelectedSource();
        }

        public void UpdateDefaultLanguage(string language)
        {
            // The default language changes only when the value equals a key of AvailableLanguages,
            // using case-sensitive string equality, so "de" does not match "DE". An unknown value
            // is ignored silently.
            foreach (var languageAndCode in _versionHandler.SelectedVersion.AvailableLanguages)
            {
                if (languageAndCode.Key.Equals(language))
                {
                    _versionHandler.SelectedVersion.DefaultLanguage = language;
                }
            }
        }

        public void UpdateLanguagesForUninstallation(string languagesForUninstallation)
        {
            // Stored as given, without checking it against the available languages.
            _versionHandler.SelectedVersion.LanguagesForUninstallation = languagesForUninstallation;
        }

        public List<ComponentInfoDto> GetParentAddOns()
        {
            return _databaseService.Mapper.Map<List<ComponentInfo>, List<ComponentInfoDto>>(_databaseService
                .GetParentAddOns(_versionHandler.SelectedVersion).ToList());
        }

        public void DeleteAddOn(string addOnLabel)
        {
            _componentService.DeleteAddOn(addOnLabel);
        }

        /// <summary>
        /// With sort type Label, the argument is treated as a label and returned when it appears
        /// among the add-on labels of the selected version or its parent add-ons. Otherwise it is
        /// treated as a name, and the newest matching label is chosen from those two sources. Every
        /// failure, including no match or an unparsable version string, becomes one "not available"
        /// exception.
        /// </summary>
        public string GetAddOnLabel(string addOn, SortTypeDto sortType)
        {
            try
            {
                List<string> addOnLabelList = new List<string>();
                if (sortType == SortTypeDto.Label)
                {
                    foreach (var componentInfo in _versionHandler.SelectedVersion.Components
                        .Where(x => x.IsAddOn)
                        .ToList())
                    {
                        addOnLabelList.Add(componentInfo.Label);
                    }

                    foreach (var componentInfo in _databaseService.GetParentAddOns(_versionHandler.SelectedVersion)
                        .Select(x => x.Label)
                        .ToList())
                    {
                        addOnLabelList.Add(componentInfo);
                    }

                    // First throws when no label matches; the catch below turns that into the "not
                    // available" exception.
                    return addOnLabelList.First(x => x != null && x.Equals(addOn));
                }

                // Candidates are sorted ascending by Version and then by Build, so Last() yields
                // the newest one.
                var addOnSelectedVersion = _versionHandler.SelectedVersion.Components
                    .Where(x => x.Name.Equals(addOn))
                    .OrderBy(x => new Version(x.Version)).ThenBy(x => new Version(x.Build)).ToList();

                var addOnParent = _databaseService.GetParentAddOns(_versionHandler.SelectedVersion)
                    .Where(x => x.Name.Equals(addOn))
                    .OrderBy(x => new Version(x.Version))
                    .ThenBy(x => new Version(x.Build))
                    .ToList();

                // The selected version's add-on wins when there is no parent candidate or its
                // Build is at least the parent's; only Build is compared here. For example, build
                // 1.0.5 against 1.0.3 returns the selected version's label.
                if (addOnSelectedVersion.Count > 0 && (addOnParent.Count == 0 ||
                                                       new Version(addOnSelectedVersion.Last().Build) >=
                                                       new Version(addOnParent.Last().Build)))
                {
                    return addOnSelectedVersion.Last().Label;
                }

                // Reached when the parent candidate has the higher build, or when no candidate
                // from the selected version exists. If both lists are empty, Last throws and the
                // catch reports the add-on as unavailable.
                return addOnParent.Last().Label;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                throw new Exception("Specified AddOn is not available: " + addOn);
            }
        }

        public MessageBoxResult GetDefaultMessageBoxResult(MessageBoxOption messageBoxOption)
        {
            // Passed straight to MessageBoxConverter; no instance state is involved.
            return MessageBoxConverter.GetDefaultMessageBoxResult(messageBoxOption);
        }

        public long GetComponentsRequiredSpace()
        {
            // Space needed for an offline medium, as computed by the offline medium service.
            return _offlineMediumService.GetRequiredSpaceOfflineMedium();
        }

        public void AutoSelectInstalledComponentsDependencies(string productLabel)
        {
            _componentService.AutoSelectInstalledComponentsDependencies(productLabel);
        }

        public void SelectComponent(string productLabel, string componentLabel, bool useLatestVersionComponents)
        {
            _componentService.SelectComponent(productLabel, componentLabel, useLatestVersionComponents);
        }

        public void UnselectComponent(string productLabel, string componentLabel)
        {
            _componentService.UnselectComponent(productLabel, componentLabel);
        }

        public bool IsLocalOfferIdUnlocked(string localOfferCode)
        {
            return _localOfferCodeService.IsLocalOfferIdUnlocked(localOfferCode);
        }

        public IEnumerable<string> GetLocalOfferCodes()
        {
            return _databaseService.GetLocalOfferCodes();
        }

        public void PauseCurrentAction()
        {
            _componentService.PauseCurrentAction();
        }

        public void StopDownloadChannel()
        {
            // Pauses the download service only; component actions are paused through
            // PauseCurrentAction.
            _downloadService.Pause();
        }

        public void ResumeDownloadChannel()
        {
            _downloadService.Resume();
        }

        public void ResumeCurrentAction()
        {
            _componentService.ResumeCurrentAction();
        }

        public void CancelCurrentDownloadProcess()
        {
            // Help downloads are cancelled before the main download process, so both stop on one
            // call.
            _onlineHelpService.CancelHelpAction();
            _downloadService.CancelCurrentProcess();
        }

        public void ResetCancellationStatus()
        {
            // Resets the download service's cancellation status after CancelCurrentDownloadProcess
            // has been used.
            _downloadService.ResetCancellationStatus();
        }

        public void CancelInstallerAction()
        {
            _componentService.CancelInstallerAction();
        }

        public bool IsExecutionPossible()
        {
            // Any component marked for install or uninstall is enough to allow execution.
            if (_versionHandler.SelectedVersion.Components.Any(c => c.IsInstall || c.IsUninstall))
                return true;
            // A null selection counts as empty, because the null-conditional comparison with 0
            // yields false.
            if (_onlineHelpService.SelectedLanguagesForInstallation?.Count > 0 ||
                _onlineHelpService.SelectedLanguagesForUninstallation?.Count > 0)
                return true;
            // With no component or help work, execution is still possible when a language update
            // was requested, for example through UpdateLanguages(true).
            if (_componentService.UpdateLanguages)
                return true;

            return false;
        }

        public bool IsAddOnDeletionPossible(string componentLabel)
        {
            return _componentService.IsAddOnDeletionPossible(componentLabel);
        }

        public void UpdateHelpDownloadPath(string newPath)
        {
            // The help download path is stored per selected version label.
            _onlineHelpService.UpdateHelpDownloadPath(newPath, _versionHandler.SelectedVersion.Label);
        }

        public string GetHelpDownloadPath()
        {
            return _onlineHelpService.GetHelpDownloadPath(_versionHandler.SelectedVersion.Label);
        }

        public IHelpStandardization GetHelpStandardizationInstance()
        {
            return _onlineHelpService.GetHelpStandardizationInstance();
        }

        public void SetIncludeHelpFilesOfflineMediumCreation(bool value)
        {
            _onlineHelpService.IncludeHelpFilesOfflineMediumCreation = value;
        }

        public List<string> GetAvailableHelpLanguages()
        {
            return _onlineHelpService.GetAvailableLanguages();
        }

        public List<string> GetInstalledHelpLanguages()
        {
            try
            {
                // Any failure is logged and an empty list is returned, so callers treat it as no
                // help languages installed.
                return _onlineHelpService.GetInstalledHelpLanguages();
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                return new List<string>();
            }
        }

        public void SetSelectedHelpLanguagesForInstallation(IEnumerable<string> selectedLanguagesList)
        {
            // Null keeps the previous selection, while an empty list clears it. The list is
            // copied, so later changes to the caller's sequence have no effect.
            if (selectedLanguagesList == null)
            {
                return;
            }

            _onlineHelpService.SelectedLanguagesForInstallation = selectedLanguagesList.ToList();
        }

        public void SetSelectedHelpLanguagesForUninstallation(IEnumerable<string> selectedLanguagesList)
        {
            if (selectedLanguagesList == null)
            {
                return;
            }

            _onlineHelpService.SelectedLanguagesForUninstallation = selectedLanguagesList.ToList();
        }

        public string GetMeiInstalledVersion()
        {
            return MsiHandlerUtilityMethods.GetMeiInstalledVersion();
        }

        public string GetAdvertisementVersionSpecificDataPath()
        {
            // Resolved from the selected version's Id and its advertisement HTML name.
            return _advertisementHandler.GetAdvertisementVersionSpecificDataPath(
                _versionHandler.SelectedVersion.Id,
                _versionHandler.SelectedVersion.AdvertisementHtml);
        }

        /// <summary>
        /// Downloads the advertisement from the server when the selected source is online, and
        /// otherwise copies it from the source's LocalPath. Both write into the advertisement data
        /// folder for the selected version Id.
        /// </summary>
        public async Task DownloadOrCopyAdvertisement()
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var source = _versionHandler.SelectedSource;
                    var selectedVersion = _versionHandler.SelectedVersion;

                    // Any source mode other than Online, such as a local or offline medium source,
                    // takes the copy branch.
                    if (source.SourceModeType == SourceMode.Online)
                        _advertisementHandler.DownloadAdvertisement(selectedVersion.AdvertisementHtml,
                            selectedVersion.AdvertisementFile, selectedVersion.Id,
                            _advertisementHandler.GetAdvertisementDataPath(selectedVersion.Id));
                    else
                        _advertisementHandler.CopyAdvertisement(selectedVersion.AdvertisementHtml,
                            selectedVersion.AdvertisementFile, selectedVersion.Id, source.LocalPath,
                            _advertisementHandler.GetAdvertisementDataPath(selectedVersion.Id));
                });
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so awaiting this method does not fail; a
                // missing inner exception logs an empty line.
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                UpdateLog.Error(e.InnerException?.Message + Environment.NewLine + e.InnerException?.StackTrace);
            }
        }

        /// <summary>
        /// Builds a zip containing the installer log, the installer database and every "*_Msi.log"
        /// file from the top level of the MSI log directory.
        /// </summary>
        public void CollectZipAndSaveLogFiles(string zipFilePath)
        {
            // Any existing archive at the path is deleted first, so the zip starts empty and does
            // not keep old entries.
            if (_fileSystemManager.FileExists(zipFilePath))
                _fileSystemManager.FileDelete(zipFilePath);

            using (ZipFile zip = new ZipFile(zipFilePath))
            {
                if (_fileSystemManager.FileExists(UpdateLog.GetInstallerLogFilePath()))
                {
                    zip.AddFile(UpdateLog.GetInstallerLogFilePath());
                }
                else
                {
                    // A missing log file is only logged, and the archive is still written with
                    // whatever else exists.
                    UpdateLog.Error("log file does not exist. Path to log file: " +
                                    UpdateLog.GetInstallerLogFilePath());
                }

                if (_fileSystemManager.FileExists(_databaseService.DatabaseFilePath))
                {
                    zip.AddFile(_databaseService.DatabaseFilePath);
                }
                else
                {
                    UpdateLog.Error("Installer database file does not exist. Path to database file: " +
                                    _databaseService.DatabaseFilePath);
                }

                try
                {
                    // Only the top level of the MSI log directory is searched, and only names
                    // ending in _Msi.log are added.
                    foreach (string msiInstallerLogFile in Directory.EnumerateFiles(
                        UpdateLog.GetMsiInstallerDirectoryPath(), "*_Msi.log", SearchOption.TopDirectoryOnly))
                    {
                        zip.AddFile(msiInstallerLogFile);
                    }
                }
                catch (Exception)
                {
                    //exception caught. This means that we have no log files to collect
                }

                // Saved inside the using block, so the archive is written before the ZipFile is
                // disposed.
                zip.Save();
            }
        }

        /// <summary>
        /// Accepts the new download path only if it exists or can be created and is rooted. Both
        /// settings are then stored and written out, and the export result is returned. Any
        /// exception while checking or creating the directory returns false, leaving the settings
        /// unchanged.
        /// </summary>
        public bool SetDownloadPathAndExtractionInParallelSettings(string newDownloadPath,
            bool enableParallelExtractionMode)
        {
            try
            {
                if (!_fileSystemManager.DirectoryExists(newDownloadPath))
                {
                    _fileSystemManager.CreateDirectory(newDownloadPath);
                }

                // A relative path such as Downloads is rejected, while D:\Downloads passes.
                if (!Path.IsPathRooted(newDownloadPath))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }


            // Both values are set in memory before export, so they stay in memory even if
            // ExportSettings returns false.
            SettingsSerializer.Settings.DownloadPath = newDownloadPath;
            SettingsSerializer.Settings.ParallelExtractionModeEnabled = enableParallelExtractionMode;
            return SettingsSerializer.ExportSettings();
        }

        public string GetDownloadPathSetting()
        {
            try
            {
                // Any exception while reading the settings yields an empty string instead of
                // propagating.
                return SettingsSerializer.Settings.DownloadPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public bool GetParallelExtractionModeEnabledSetting()
        {
            try
            {
                // Any exception while reading the settings yields false, which disables parallel
                // extraction.
                return SettingsSerializer.Settings.ParallelExtractionModeEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RepairInstallation()
        {
            // Repairs the version the component service treats as selected; no label is passed
            // from here.
            _componentService.RepairSelectedVersion();
        }

        public void UpdateLanguages(bool updateLanguages = false)
        {
            // The default is false, so calling UpdateLanguages() with no argument clears a
            // previous request; IsExecutionPossible reads this flag.
            _componentService.UpdateLanguages = updateLanguages;
        }

        public bool IsExecutionRunning()
        {
            // Reflects the flag set by the execution relays, so it reports running until help
            // installation has also finished.
            return _executionRunning;
        }

        public void Dispose()
        {
            // Only these two services are disposed here; the others are left as they are. The
            // null-conditionals allow an injected null for these two.
            _versionHandler?.Dispose();
            _offlineMediumService?.Dispose();
            // Event handlers are detached last, so no relayed event reaches this object after
            // disposal.
            UnSubscribeEvents();
        }

        #region CDSPackage

        public bool IsComponentCdsPackage(string componentLabel)
        {
            // Despite the name, this checks whether the label is imported for the selected
            // version, not whether it is installed.
            return IsCdsPackageForProductImported(componentLabel, _versionHandler.SelectedVersion.Label);
        }

        public bool IsCdsPackageForSelectedProductInstalled(string cdsPackageLabel)
        {
            return _componentService.IsCdsPackageForProductInstalled(cdsPackageLabel,
                _versionHandler.SelectedVersion.Label);
        }

        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel)
        {
            return _componentService.IsCdsPackageForProductImported(cdsPackageLabel, productLabel);
        }

        public List<ComponentInfoDto> GetCdsPackagesForSelectedProduct()
        {
            var availableCdsPackages = new List<ComponentInfoDto>();
            // The DTOs are built by hand from each manifest's General section, not through the
            // Mapper. Names and descriptions use the neutral text, and Requirements is always a
            // new empty object.
            foreach (CDSPackageManifest cdsPackageManifest in _componentService.GetAllCdsPackagesForProduct(
                _versionHandler.SelectedVersion.Label))
            {
                var cdsPackage = new ComponentInfoDto
                {
                    Name = cdsPackageManifest.Manifest.General.NameNeutral,
                    Version = cdsPackageManifest.Manifest.General.Version,
                    Description = cdsPackageManifest.Manifest.General.DescriptionNeutral,
                    Label = cdsPackageManifest.PackageLabel,
                    Requirements = new RequirementsDTO(),
                    UncompressedSize = cdsPackageManifest.UncompressedSize
                };

                availableCdsPackages.Add(cdsPackage);
            }

            return availableCdsPackages;
        }

        public void ImportCdsPackage(string packagePath, string productName, Version productVersion, string productLabel)
        {
            _componentService.ImportCdsPackage(packagePath, productName, productVersion, productLabel);
        }

        public void ImportCdsPackageForSelectedProduct(string packagePath)
        {
            // The selected version's Version string is parsed into System.Version, so a malformed
            // version string throws before the import starts.
            _componentService.ImportCdsPackage(packagePath, _versionHandler.SelectedVersion.Name,
                new Version(_versionHandler.SelectedVersion.Version), _versionHandler.SelectedVersion.Label);
        }

        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel)
        {
            _componentService.RemoveCdsPackage(cdsPackageLabel, productLabel);
        }

        public void RemoveCdsPackageFromSelectedProduct(string cdsPackageLabel)
        {
            // Uses the selected version's label, like the other ...SelectedProduct variants.
            _componentService.RemoveCdsPackage(cdsPackageLabel, _versionHandler.SelectedVersion.Label);
        }

        public bool InstallCdsPackage(string cdsPackageLabel, string productName, Version productVersion,
            string productLabel, List<string> supportedLanguageCodes)
        {
            return _componentService.InstallCdsPackage(cdsPackageLabel, productName, productVersion, productLabel,
                supportedLanguageCodes);
        }

        public void InstallCdsPackageForSelectedProduct(string cdsPackageLabel)
        {
            // Only the label is passed on; the component service determines the selected product
            // itself.
            _componentService.InstallCdsPackageForSelectedProduct(cdsPackageLabel);
        }

        public bool UninstallCdsPackage(string cdsPackageLabel, string productName, Version productVersion,
            string productLabel, List<string> supportedLanguageCodes)
        {
            return _componentService.UninstallCdsPackage(cdsPackageLabel, productName, productVersion, productLabel,
                supportedLanguageCodes);
        }

        public void UninstallCdsPackagesFromSelectedProduct(IReadOnlyCollection<string> cdsPackagesToUninstall)
        {
            _componentService.UninstallCdsPackagesFromSelectedProduct(cdsPackagesToUninstall);
        }

        public bool ImportAndInstallCdsPackage(string packagePath, string productName, Version productVersion,
            string productLabel, List<string> supportedLanguageCodes)
        {
            // Import and installation happen in one component service call, which reports success
            // as a boolean.
            return _componentService.ImportAndInstallCdsPackage(packagePath, productName, productVersion, productLabel,
                supportedLanguageCodes);
        }

        public string ExtractCdsPackageFromPackageRepositoryToTempDirectory(string cdsPackageLabel)
        {
            return _componentService.ExtractCdsPackageFromPackageRepositoryToTempDirectory(cdsPackageLabel);
        }
        
        #endregion CDSPackage
        #region CDM NG
        
        public bool ExportComponentsToJson(string productId, string productVersion, string productBuild, string pathToExport)
        {
           // Forwarded to the component service's Internal export method, which returns whether
           // the export succeeded.
           return _componentService.ExportComponentsToJsonInternal(productId, productVersion, productBuild, pathToExport);
        }

        public void ImportComponentsFromJson(string pathToJson, string build)
        {
            // Forwarded with the given build; nothing is returned, so failures surface only
            // through exceptions from the component service.
            _componentService.ImportComponentsFromJsonInternal(pathToJson, build);
        }

        #endregion CDM NG
        #region Digital signature

        /// <summary>
        /// Creates the parent directory when needed and then writes the text, replacing any
        /// existing file. Any failure is logged with its message only and not rethrown, so callers
        /// get no signal that writing failed.
        /// </summary>
        public void ExportLogFileForDigitalSignature(string path, string fileContent)
        {
            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(path, fileContent);
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message);
            }
        }

        #endregion Digital signature
    }
}
