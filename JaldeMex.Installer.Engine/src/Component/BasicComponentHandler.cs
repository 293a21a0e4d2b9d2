/*
 * Installs and uninstalls the items of a component by passing them through a repository service
 * and recording each one in a database of installed items. StartRepositoryService must run first:
 * it launches the service from its install location and creates the BaseSecoHandler that Install
 * and UnInstall use for every item. Install and UnInstall each wait for the service and build two
 * target configurations, one for software artifacts and one for repository items. They walk the
 * component's items in order, updating the database and raising progress events. For every item,
 * the database key comes from BuildUniqueDatabaseKey, so the key written by install is the one
 * uninstall looks up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.MsiSeviceHandler;
using JaldeMex.Installer.Engine.Properties;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using JaldeMex.RepositoryService.Client;

namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// Provides functionality to run the installation of a custom component.
    /// </summary>
    public class BasicComponentHandler : IBasicComponentHandler
    {
        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Keeps track of which component and which product use each installed item;
        /// InstallInstallationItems adds records and UnInstallInstallationItems reads and removes
        /// them.
        /// </summary>
        private readonly IDatabaseService _databaseService;

        /// <summary>
        /// Variable for the progress bar
        /// </summary>
        private readonly int MaxBasicInstallerProgressValue = 98;

        /// <summary>
        /// Used only to make sure the product's shared settings directory exists before the handler
        /// is created.
        /// </summary>
        private readonly IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Event that is fired when the Installer advanced a progress. 
        /// </summary>
        public event EventHandler<InstallerProgressEventArgs> InstallerProgressStartEvent;

        /// <summary>
        /// Gets the repository service handler.
        /// </summary>
        public IRepositoryServiceHandler RepositoryServiceHandler { get; }

        /// <summary>
        /// Handles the SourceCode installation
        /// </summary>
        public BaseSecoHandler BaseSecoHandler { get; private set; }

        /// <summary>
        /// To know if the Repository Service is running or not
        /// </summary>
        public bool IsRepositoryServiceStarted { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicComponentHandler" /> class.
        /// </summary>
        /// <param name="databaseService">The database service.</param>
        /// <param name="fileSystemManager">FileSystemManager.</param>
        public BasicComponentHandler(IDatabaseService databaseService, IFileSystemManager fileSystemManager)
        {
            _databaseService = databaseService;
            _fileSystemManager = fileSystemManager;
            // BaseSecoHandler is still null at this point and is set only by
            // StartRepositoryService, so that method must run before Install or UnInstall.
            RepositoryServiceHandler = new RepositoryServiceHandler();
        }

        #region  Method for repository service related activities

        /// <summary>
        /// Starts the repository service - Also checks the version of the repo service and compares it with the product version. If different exception will be raised.
        /// </summary>
        /// <param name="productConfiguration">The product configuration.</param>
        /// <exception cref="ComponentServiceException">
        /// </exception>
        public void StartRepositoryService(InstallerProductConfiguration productConfiguration)
        {
            // Any failure, including a missing install location or a bad version string, is logged
            // and rethrown as a ComponentServiceException.
            try
            {
                // The work runs as a task and Wait blocks until it ends, so an exception inside it
                // reaches the catch wrapped in an AggregateException; that is why both the inner
                // and the outer exception are logged.
                Task.Factory.StartNew(() =>
                                            {
                                                var repoServiceLocation =
                                                    MsiHandlerUtilityMethods.GetInstallationLocation(GetRepoServiceUpgradeCode(productConfiguration));
                                                // Goes up two directory levels from the reported
                                                // install location, for example C:\Root\Svc\Bin
                                                // becomes C:\Root\Svc and then C:\Root, which is the
                                                // folder handed to StartUp.
                                                repoServiceLocation = Directory.GetParent(Directory.GetParent(repoServiceLocation).FullName).FullName;

                                                // new Version throws if productConfiguration.Version
                                                // is not a valid version string, and the task then
                                                // fails before any service is started.
                                                this.RepositoryServiceHandler.StartUp
                                                    (repoServiceLocation,
                                                     productConfiguration.RepositoryServiceConfig.CodesysVersion,
                                                     productConfiguration.Name,
                                                     new Version(productConfiguration.Version),
                                                     productConfiguration.RepositoryServiceConfig.UseWcf);

                                                // Runs only after StartUp has returned, so
                                                // BaseSecoHandler exists only when the service start
                                                // did not throw.
                                                StartupBaseSecoHandler(productConfiguration.Name);

                                                // Set only after both steps succeed; a failure
                                                // leaves the flag unchanged.
                                                this.IsRepositoryServiceStarted = true;
                                            })
                    .Wait();
            }
            catch (Exception e)
            {
                // The inner exception is null when the exception was not wrapped, and the ?. then
                // gives an empty message and stack trace.
                UpdateLog.Error(e.InnerException?.Message + "\n" + e.InnerException?.StackTrace);
                UpdateLog.Error(e.Message + "\n" + e.StackTrace);
                throw new ComponentServiceException(Resources.UnableToStartRepositoryService, e);
            }
        }

        /// <summary>
        /// Chooses the upgrade code of the component that provides the repository service,
        /// returning a fixed fallback code whenever the choice cannot be made.
        /// </summary>
        internal string GetRepoServiceUpgradeCode(InstallerProductConfiguration productConfiguration)
        {
            try
            {
                // Matches by substring, so any component whose name contains RepositoryService
                // counts, not only an exact name.
                List<ComponentInfo> targetCompoonentinfos = productConfiguration.Components.Where(x => x.Name.Contains("RepositoryService")).ToList();
                if (targetCompoonentinfos.Count == 0)
                {
                    // Thrown inside the try, so it never leaves the method: the catch logs it and
                    // returns the fallback code.
                    throw new ComponentServiceException("Product does not contain a component RepositoryService");
                }

                if (targetCompoonentinfos.Count == 1)
                {
                    // With exactly one match, its code is returned whether or not it is installed.
                    return targetCompoonentinfos.First().UpgradeCode;
                }
                else if (targetCompoonentinfos.Count > 1)
                {
                    //JaldeMex Common Data and Code both can have this
                    if (targetCompoonentinfos.Count(x => string.IsNullOrEmpty(x.CorrespondingProductLabel) && x.IsInstalled) > 1)
                    {
                        // Used only when at least two matches are installed and have no product
                        // label; the first of those wins. If exactly one such match exists,
                        // control falls through to the next line instead.
                        return targetCompoonentinfos.First(x => string.IsNullOrEmpty(x.CorrespondingProductLabel) && x.IsInstalled).UpgradeCode;
                    }

                    // Takes the first installed match in list order. If none is installed, First
                    // throws, and the catch returns the fallback code.
                    return targetCompoonentinfos.First(x => x.IsInstalled).UpgradeCode;
                }
            }
            catch (Exception ex)
            {
                // Logging here replaces the exception, so callers always get a code and never an
                // error from this method.
                UpdateLog.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
                // Fixed upgrade code used whenever a matching component cannot be chosen.
                return "68960DC8-70A7-4018-ACA3-6BC513B6AA0D";
            }

            // Every count is handled above, so this return only completes the paths the method
            // must cover.
            return "68960DC8-70A7-4018-ACA3-6BC513B6AA0D";

        }

        /// <summary>
        /// Startups the base seco handler.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        internal void StartupBaseSecoHandler(string productName)
        {   
            // Creates the shared settings directory for the product if it is not already there,
            // before the handler is constructed.
            if (!_fileSystemManager.DirectoryExists(Installer.Environment.SpecialFolders.getProductSharedSettingsPath(productName)))
            {
                _fileSystemManager.CreateDirectory(Installer.Environment.SpecialFolders.getProductSharedSettingsPath(productName));
            }

            if (!_fileSystemManager.DirectoryExists(Installer.Environment.SpecialFolders.getProductSharedSettingsPath(productName)))
            {
                _fileSystemManager.CreateDirectory(Installer.Environment.SpecialFolders.getProductSharedSettingsPath(productName));
            }
           
            // Replaces any handler made by an earlier start without disposing it.
            this.BaseSecoHandler = new BaseSecoHandler();
        }

        /// <summary>
        /// Handles the installation
        /// </summary>
        /// <param name="productConfiguration">product config</param>
        /// <param name="component">COM_Manifest.xml file</param>
        /// <returns></returns>
        public bool Install(InstallerProductConfiguration productConfiguration, ComponentInfo component)
        {
            // The wait sits outside the try, so a timeout reaches the caller as a
            // RepositoryServiceTimeOutException rather than a ComponentServiceException.
            if (!this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresent(this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresentTimeout))
            {
                throw new RepositoryServiceTimeOutException();
            }

            try
            {
                // Both configurations carry the same name, version, language list and custom
                // folder, but they are separate objects; each item uses one or the other,
                // depending on IsSoftwareArtifact.
                var softwareTargetConfiguration = new TargetConfiguration(productConfiguration.Name, new Version(productConfiguration.Version), new List<string>() { "en" });
                var repositoryTargetConfiguration = new TargetConfiguration(productConfiguration.Name, new Version(productConfiguration.Version), new List<string> { "en" });
                softwareTargetConfiguration.CustomInstallationFolderName = productConfiguration.CustomInstallFolder;
                repositoryTargetConfiguration.CustomInstallationFolderName = productConfiguration.CustomInstallFolder;
                bool res = InstallInstallationItems(
                    softwareTargetConfiguration,
                    repositoryTargetConfiguration,
                    productConfiguration,
                    component);

                // This line runs only when InstallInstallationItems did not throw, so after a
                // failure the unpacked directory is left in place.
                Utility.DeleteDirectory(component.UnpackedDirectoryPath);
                // res is false only when the component has no items, and then no completion event
                // is raised.
                if (res)
                {
                    // The final 100 event is sent here and not from the loop, which returns before
                    // reporting its last item.
                    OnInstallerProgressValueChanged(this, new InstallerProgressEventArgs(100, InstallerAction.Install, true));
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
                throw new ComponentServiceException(
                    Resources.InstallationWasNotSuccessfulForTheComponent + component.Name, ex);
            }
            // Returns true on every path that does not throw, including an empty component.
            return true;
        }

        /// <summary>
        /// Handles the Un-Installation
        /// </summary>
        /// <param name="productConfiguration"></param>
        /// <param name="component"></param>
        public void UnInstall(InstallerProductConfiguration productConfiguration, ComponentInfo component)
        {
            // As with Install, a timeout is thrown before the try and is not wrapped.
            if (!this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresent(this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresentTimeout))
            {
                throw new RepositoryServiceTimeOutException();
            }

            try
            {
                var softwareTargetConfiguration = new TargetConfiguration(productConfiguration.Name, new Version(productConfiguration.Version), new List<string>() { "en" });
                var repositoryTargetConfiguration = new TargetConfiguration(productConfiguration.Name, new Version(productConfiguration.Version), new List<string> { "en" });
                softwareTargetConfiguration.CustomInstallationFolderName = productConfiguration.CustomInstallFolder;
                repositoryTargetConfiguration.CustomInstallationFolderName = productConfiguration.CustomInstallFolder;

                // The product label passed here is the target removed from shared items;
                // component.Label is the source removed.
                UnInstallInstallationItems(component, softwareTargetConfiguration, repositoryTargetConfiguration, productConfiguration.Label);
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw new ComponentServiceException("UnInstallation not successful." + "For the Component :  " + component.Name, ex);
            }
        }

        #endregion

        /// <summary>
        /// For each item, removes only this component's and this product's claims on the item when
        /// others still use it; the item itself is uninstalled only when this component is its sole
        /// user.
        /// </summary>
        internal void UnInstallInstallationItems(ComponentInfo component,
                                                TargetConfiguration softwareTargetConfiguration,
                                                TargetConfiguration repositoryTargetConfiguration,
                                                string productLabel)
        {
            var progressBar = new InstallerProgressBar();
            progressBar.PBM_SETRANGE32(0, component.InstallationItems.Count);
            var steps = 0;

            // Loaded once for the whole loop, so records removed during the loop are still present
            // in this collection.
            IReadOnlyCollection<InstalledComponent> databaseItems = _databaseService.GetInstalledBasicComponentItems(component.Label);

            for (var i = 0; i < component.InstallationItems.Count; i++)
            {
                var item = component.InstallationItems[i];
                var currentTargetConfiguration = repositoryTargetConfiguration;
                if (item.IsSoftwareArtifact)
                {
                    currentTargetConfiguration = softwareTargetConfiguration;
                }

                // Must match the key InstallInstallationItems stored; the raw UniqueId is also
                // checked below so that records stored under the unmodified id are found.
                var uniqueItemId = BuildUniqueDatabaseKey(currentTargetConfiguration, item);

                var typeCandidates = new List<InstalledComponent>();
                var actualIdInDb = string.Empty;
                foreach (var itemPresentInDb in databaseItems)
                {
                    if (itemPresentInDb.UniqueId == uniqueItemId)
                    {
                        typeCandidates.Add(itemPresentInDb);
                        // A match on the computed key always sets actualIdInDb, even if an earlier
                        // raw-id match already set it.
                        actualIdInDb = uniqueItemId;
                        continue;
                    }

                    if (itemPresentInDb.UniqueId == item.UniqueId)
                    {
                        typeCandidates.Add(itemPresentInDb);
                        if (string.IsNullOrEmpty(actualIdInDb))
                        {
                            // A raw-id match sets actualIdInDb only if no key has been found yet,
                            // so the computed key takes priority regardless of record order.
                            actualIdInDb = item.UniqueId;
                        }
                    }
                }

                // Shared item: either two records matched, or one record lists several source
                // components. For example, a record with sources A and B loses only this
                // component's source, and the product target is removed only if the first record
                // also lists more than one target.
                if (typeCandidates.Count > 1 || (typeCandidates.Count == 1 && typeCandidates[0].SourceComponents.Count > 1))
                {
                    // more then one component use this item, therefore just remove this component from the item
                    _databaseService.RemoveBasicComponentItemSource(actualIdInDb, component.Label);

                    if (typeCandidates[0].TargetProducts.Count > 1)
                    {
                        _databaseService.RemoveBasicComponentItemTarget(actualIdInDb, productLabel);
                    }
                }
                else if (typeCandidates.Count == 1 && typeCandidates[0].TargetProducts.Count > 1)
                {
                    // more then one product use this item, therefore just remove this product from the item
                    _databaseService.RemoveBasicComponentItemTarget(actualIdInDb, productLabel);
                }
                else if (typeCandidates.Count == 1 && typeCandidates[0].SourceComponents.Count == 1)
                {
                    // item is not used anywhere else
                    try
                    {
                        // The result of this wait is ignored; the uninstall is attempted even if
                        // the wait timed out.
                        this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresent(this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresentTimeout);
                        BaseSecoHandler.UninstallItem(currentTargetConfiguration,
                                                        item.Clone(),
                                                        this.RepositoryServiceHandler);
                        // The database is updated only after UninstallItem returns, so a failed
                        // uninstall leaves the record in place.
                        _databaseService.RemoveBasicComponentItemTarget(actualIdInDb, productLabel);
                        _databaseService.RemoveBasicComponentItemSource(actualIdInDb, component.Label);
                    }
                    catch (Exception ex)
                    {
                        UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                        // Rethrows the original exception, which UnInstall then wraps in a
                        // ComponentServiceException.
                        throw;
                    }
                }

                steps += 1;

                // The bar's range is 0 to the item count, so steps counts the items done.
                progressBar.PBM_SETPOS(steps);

                // Every item raises an event, and only the last is marked completed, so that one
                // always passes the progress filter.
                if (i == component.InstallationItems.Count - 1)
                {
                    OnInstallerProgressValueChanged(
                        this,
                        new InstallerProgressEventArgs(progressBar.Progress, InstallerAction.Uninstall, true));
                }
                else
                {
                    OnInstallerProgressValueChanged(this, new InstallerProgressEventArgs(progressBar.Progress, InstallerAction.Uninstall));
                }
            }
        }

        /// <summary>
        /// Installs the items one by one and records each in the database. It returns true after
        /// the last item and false only for an empty list; any failure is thrown.
        /// </summary>
        private bool InstallInstallationItems(
                                                TargetConfiguration softwareTargetConfiguration,
                                                TargetConfiguration repositoryTargetConfiguration,
                                                InstallerProductConfiguration productConfiguration,
                                                ComponentInfo component)
        {
            var progressBar = new InstallerProgressBar();
            progressBar.PBM_SETRANGE32(0, component.InstallationItems.Count);
            var steps = 0;
            for (var i = 0; i < component.InstallationItems.Count; i++)
            {
                var item = component.InstallationItems[i];
                try
                {
                    var currentTargetConfiguration = repositoryTargetConfiguration;
                    if (item.IsSoftwareArtifact)
                    {
                        currentTargetConfiguration = softwareTargetConfiguration;
                    }

                    var uniqueItemId = BuildUniqueDatabaseKey(currentTargetConfiguration, item);

                    // The result of the wait is ignored here as well; InstallItem is called even
                    // after a timeout.
                    this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresent(this.RepositoryServiceHandler.WaitForRepositoryServiceIsPresentTimeout);
                    RemotingResult result = BaseSecoHandler.InstallItem(component.UnpackedDirectoryPath,
                                                                    currentTargetConfiguration,
                                                                    item.Clone(),
                                                                    ComponentInfo.ConvertManifestToXmlDocument(component),
                                                                    this.RepositoryServiceHandler);

                    // Only these three results count as failures. Any other result is treated as
                    // success, and the item is recorded.
                    if (result.RepositoryActionResult == RepositoryActionResult.ItemNotFound
                        || result.RepositoryActionResult == RepositoryActionResult.ConflictingItemFound
                        || result.RepositoryActionResult == RepositoryActionResult.UnanticipatedError)
                    {
                        switch (result.RepositoryActionResult)
                        {
                            case RepositoryActionResult.ItemNotFound:
                                {
                                    if (result.Exception != null)
                                    {
                                        // The exception carried by the result is thrown as is, and
                                        // the catch below then wraps it with the item's name and
                                        // type.
                                        throw result.Exception;
                                    }
                                    throw new ComponentServiceException("Item not found in SECO.");
                                }

                            case RepositoryActionResult.UnanticipatedError:
                            case RepositoryActionResult.ConflictingItemFound:
                                {
                                    if (result.Exception != null)
                                    {
                                        throw result.Exception;
                                    }
                                    throw new ComponentServiceException("File not found in SECO. Following exception occurred: " + result.Exception);

                                }

                        }
                    }
                    else
                    {
                        // Recorded under the computed key with the component as source and the
                        // product as target, the same pair UnInstallInstallationItems later
                        // removes.
                        _databaseService.AddInstalledBasicItem(uniqueItemId, component.Label, productConfiguration.Label, null);
                    }
                }
                catch (Exception ex)
                {
                    UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                    // The first failing item stops the loop; items installed before it keep their
                    // database records.
                    throw new ComponentServiceException("Failure installing item: " + item.DisplayName + " (" + item.ArtifactType + ")", ex);
                }

                steps += 1;

                progressBar.PBM_SETPOS(steps);

                if (i == component.InstallationItems.Count - 1)
                {
                    // Returns before raising an event for the last item; Install sends the
                    // completed event at 100 instead.
                    return true; //This is the last One.
                }

                // Sent for every item but the last, marked as not completed, so the throttle in
                // OnInstallerProgressValueChanged applies.
                OnInstallerProgressValueChanged(this, new InstallerProgressEventArgs(progressBar.Progress, InstallerAction.Install, false));
            }

            return false;
        }

        /// <summary>
        /// Builds the database key for an item from its UniqueId, the artifact type and the
        /// target's version directory name. For example, with version directory name V,
        /// Plugins\ALL\VERSION\a.dll on a plugin library becomes Plugins\V\a.dll@V.
        /// </summary>
        private static string BuildUniqueDatabaseKey(TargetConfiguration targetConfiguration, InstallationItem item)
        {
            var uniqueItemId = item.UniqueId; //default if no Language  and Version is part of the unique identifiert
            switch (item.ArtifactType)
            {
                case ArtifactType.CodeSysPlugInConfigurationFile:
                case ArtifactType.CodeSysPlugInLibraryFile:
                    // \ALL\ is replaced by the version directory and \VERSION\ is then dropped, so
                    // the key names one concrete version folder.
                    uniqueItemId = uniqueItemId.Replace("\\ALL\\", "\\" + targetConfiguration.GetVersionDirectoryName() + "\\");
                    uniqueItemId = uniqueItemId.Replace("\\VERSION\\", "\\");
                    break;

                case ArtifactType.HelpCollectionHhk:
                case ArtifactType.HelpCollectionChm:
                    // The artifact type is prefixed because the two help types may share the same
                    // UniqueId, for example HelpCollectionChm:id and HelpCollectionHhk:id.
                    uniqueItemId = item.ArtifactType + ":" + uniqueItemId;
                    break;

            }

            switch (item.ArtifactType)
            {
                case ArtifactType.CodeSysPlugInConfigurationFile:
                case ArtifactType.CodeSysPlugInLibraryFile:
                case ArtifactType.HelpCollectionHhk:
                case ArtifactType.HelpCollectionChm:
                case ArtifactType.CertificateFile:
                case ArtifactType.ConfigurationFile:
                case ArtifactType.CSharpNugetPackage:
                case ArtifactType.CSharpSconsWithX86Platform:
                case ArtifactType.CSharpSconsWithNugetRestore:
                case ArtifactType.DotNetFourFiveAssembly:
                case ArtifactType.DotNetFourFiveReport:
                case ArtifactType.ElectronBuilder:
                case ArtifactType.RunnableIntegrationService:
                case ArtifactType.PythonLibrary:
                case ArtifactType.VBS:
                    // These types get their keys per version, so installing the same item for two
                    // versions gives two records. Types not listed keep the key from the first
                    // switch, which for most types is the raw UniqueId.
                    uniqueItemId = uniqueItemId + "@" + targetConfiguration.GetVersionDirectoryName();
                    break;

            }

            return uniqueItemId;
        }

        /// <summary>
        /// Called when [installer progress value changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="InstallerProgressEventArgs" /> instance containing the event data.</param>
        internal void OnInstallerProgressValueChanged(object sender, InstallerProgressEventArgs args)
        {
            // A progress update that is not marked completed is passed on only while its value is
            // at most MaxBasicInstallerProgressValue (98); a completed update is always passed on,
            // so only the final event can report 100.
            if (!args.IsActionCompleted)
            {
                if (args.ProgressValue <= MaxBasicInstallerProgressValue)
                {
                    InstallerProgressStartEvent?.Invoke(sender, args);
                }
            }
            else
            {
                
                InstallerProgressStartEvent?.Invoke(sender, args);
            }
        }

        /// <summary>
        /// Sets IsRepositoryServiceStarted from whether any process with the service's name is
        /// running, overwriting the value StartRepositoryService set.
        /// </summary>
        public void CheckIfRepositoryServiceIsRunning()
        {
            var setups = Process.GetProcessesByName("JaldeMex.RepositoryService");
            this.IsRepositoryServiceStarted = setups.Length != 0;
        }

        /// <summary>
        /// Dispose objects
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the handler created by StartupBaseSecoHandler, which is null if the service
            // was never started. It does this only once, and only when called with disposing true.
            if (!this._disposed && disposing)
            {
                this.BaseSecoHandler?.Dispose();
                this._disposed = true;
            }
        }

        /// <summary>
        /// Dipose object
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing once the object is disposed.
            if (!this._disposed)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
