/*
 * Carries out the per-item work of installing and uninstalling a CDS package for one product
 * version, on a background task that the caller waits on. StartupCdsPackageHandler must be called
 * first, because the stored product configuration is what StartRepositoryService uses when the
 * service has to be started. The repository service is started only when an item type needs it,
 * and the basic component handler's BaseSecoHandler is then handed to the package handler.
 * Installed items are recorded in the database under "UniqueId@versionDirectory" keys; uninstall
 * uses these records, and how many sources and target products an item has, to decide whether to
 * remove files or only a reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Properties;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.RepositoryService.Client;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Logging;

namespace JaldeMex.Installer.Engine.CDSPackage
{
    using Environment = System.Environment;

    public class CdsPackageInstaller : ICdsPackageInstaller
    {
        private readonly ICDSPackageHandler _cdsPackageHandler;
        private readonly IBasicComponentHandler _basicComponentHandler;
        /// <summary>
        /// Set by StartupCdsPackageHandler; until then it is null and would be passed as such when
        /// the repository service is started.
        /// </summary>
        private InstallerProductConfiguration _installerProductConfiguration;

        public CdsPackageInstaller(IBasicComponentHandler basicComponentHandler, ICDSPackageHandler cdsPackageHandler)
        {
            _basicComponentHandler = basicComponentHandler;
            _cdsPackageHandler = cdsPackageHandler;
        }


        public void StartupCdsPackageHandler(InstallerProductConfiguration installerProductConfiguration)
        {
            _installerProductConfiguration = installerProductConfiguration;
        }

        /// <summary>
        /// With item id "X" and version directory name "V" the key is "X@V". Uninstall relies on
        /// this form: it matches records by the "V" suffix and recovers "X" by splitting at '@'.
        /// </summary>
        private string BuildUniqueDatabaseKey(TargetConfiguration targetConfiguration, PackageComponentItem item)
        {
            return string.Join("@", item.UniqueId, targetConfiguration.GetVersionDirectoryName());
        }

        /// <summary>
        /// Items are installed in list order, and the first failure stops the loop. Items installed
        /// before it stay recorded in the database.
        /// </summary>
        public void InstallInstallationItems(string dataPath,
                                                PackageComponentItems installationItems,
                                                TargetConfiguration softwareTargetConfiguration,
                                                string packageLabel,
                                                string productLabel,
                                                Package package,
                                                IDatabaseService databaseService)
        {
            try
            {
                // Wait wraps a task failure in an AggregateException, which is why the outer catch
                // logs and rethrows its inner exception.
                Task.Factory.StartNew(() =>
                {
                    if (IsRepositoryServiceRequired(installationItems))
                    {
                        StartRepositoryService();
                        _cdsPackageHandler.BaseSecoHandler = _basicComponentHandler.BaseSecoHandler;
                    }

                    foreach (var item in installationItems.InstallableItems)
                    {
                        try
                        {
                            var result = _cdsPackageHandler.InstallItem(dataPath, softwareTargetConfiguration, item, package);

                            // Any result other than these three error codes counts as success and
                            // is recorded for the package and product.
                            if (result.RepositoryActionResult != RepositoryActionResult.CommonError &&
                                result.RepositoryActionResult != RepositoryActionResult.IOException &&
                                result.RepositoryActionResult != RepositoryActionResult.UnauthorizedAccess)
                            {
                                string uniqueId = BuildUniqueDatabaseKey(softwareTargetConfiguration, item);
                                databaseService.AddInstalledBasicItem(uniqueId, packageLabel, productLabel, item.Name);
                            }
                            else
                            {
                                // Exceptions thrown in this branch are caught by the handlers
                                // below. An IOException passes through unchanged; others are
                                // wrapped with the item's id and type.
                                if (result.RepositoryActionResult == RepositoryActionResult.CommonError && result.Exception != null)
                                {
                                    throw result.Exception;
                                }

                                if (result.RepositoryActionResult == RepositoryActionResult.IOException)
                                {
                                    if (result.Exception != null)
                                        throw result.Exception;

                                    throw new Exception(Resources.FileNotFoundInCoDeSysPackage);
                                }

                                throw new Exception(Resources.FailureInstallingItem + item.UniqueId + " (" + item.TypeName + ")");
                            }                           
                        }
                        catch (FileNotFoundException e)
                        {
                            UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                            throw new Exception(Resources.FailureInstallingItem + item.UniqueId + " (" + item.TypeName + ")", e);
                        }
                        catch (DirectoryNotFoundException e)
                        {
                            UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                            throw new Exception(Resources.FailureInstallingItem + item.UniqueId + " (" + item.TypeName + ")", e);
                        }
                        catch (IOException e)
                        {
                            UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                            throw;
                        }
                        catch (Exception e)
                        {
                            UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                            throw new Exception(Resources.FailureInstallingItem + item.UniqueId + " (" + item.TypeName + ")", e);
                        }
                    }
                }).Wait();
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.InnerException?.Message + Environment.NewLine + e.InnerException?.StackTrace);
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                // The caller gets the exception from inside the task rather than the
                // AggregateException; a synchronous failure is rethrown as is.
                throw e.InnerException ?? e;
            }
        }

        /// <summary>
        /// Items are handled in reverse install order. Only items with a database record for this
        /// item name and version directory are touched; items without one are skipped.
        /// </summary>
        public void UnInstallInstallationItems(PackageComponentItems installationItems,
                                                TargetConfiguration softwareTargetConfiguration,
                                                string packageLabel,
                                                string productLabel,
                                                Package package,
                                                IDatabaseService databaseService)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    List<JaldeMex.Installer.Data.InstalledComponent> installedComponents = databaseService.GetInstalledBasicComponentItems(packageLabel).ToList();

                    if (IsRepositoryServiceRequired(installationItems))
                    {
                        StartRepositoryService();
                        _cdsPackageHandler.BaseSecoHandler = _basicComponentHandler.BaseSecoHandler;
                    }

                    var productVersion = softwareTargetConfiguration.GetVersionDirectoryName();

                    foreach (var installationItem in installationItems.InstallableItems.Reverse())
                    {
                        // Names match case-insensitively, and the version suffix restricts
                        // matching to records for this target's version directory.
                        if (installedComponents.Count(item =>
                            item.SourceItem.Equals(installationItem.Name,
                                StringComparison.OrdinalIgnoreCase) &&
                            item.UniqueId.EndsWith(productVersion,
                                StringComparison.OrdinalIgnoreCase)) > 0)
                        {
                            var filteredItems = installedComponents.Where(item =>
                                    item.SourceItem.Equals(installationItem.Name,
                                        StringComparison.OrdinalIgnoreCase) &&
                                    item.UniqueId.EndsWith(productVersion,
                                        StringComparison.OrdinalIgnoreCase)).ToList();
                            var filteredItem = filteredItems.FirstOrDefault();
                            string uniqueId = null;
                            if(filteredItem != null)
                                uniqueId = filteredItem.UniqueId;

                            // The item is shared: more matching records, or one record with
                            // several source packages. So only this package's source reference is
                            // removed, plus this product's target reference if other products also
                            // use it. The key comes from the first match.
                            if (filteredItems.Count > 1 ||
                                (filteredItems.Count == 1 &&
                                 filteredItems[0].SourceComponents.Count > 1))
                            {
                                databaseService.RemoveBasicComponentItemSource(uniqueId, packageLabel);
                                if (filteredItems[0].TargetProducts.Count > 1)
                                {
                                    databaseService.RemoveBasicComponentItemTarget(uniqueId, productLabel);
                                }
                            }
                            else if (filteredItems.Count == 1 &&
                                     filteredItems[0].TargetProducts.Count > 1)
                            {
                                databaseService.RemoveBasicComponentItemTarget(uniqueId, productLabel);
                            }
                            else if (filteredItems.Count == 1 &&
                                     filteredItems[0].SourceComponents.Count == 1)
                            {
                                // The bare id is restored from the stored key, e.g. "X@V" becomes
                                // "X", before the handler removes the files. Both database
                                // references are dropped afterwards.
                                installationItem.UniqueId = uniqueId?.Split('@')[0];
                                _cdsPackageHandler.UninstallItem(softwareTargetConfiguration, installationItem, package);
                                databaseService.RemoveBasicComponentItemTarget(uniqueId, productLabel);
                                databaseService.RemoveBasicComponentItemSource(uniqueId, packageLabel);
                            }
                        }
                    }
                }).Wait();
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.InnerException?.Message + Environment.NewLine + e.InnerException?.StackTrace);
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
                throw e.InnerException ?? e;
            }
        }

        /// <summary>
        /// Returns true as soon as one item has any of these seven type names; an empty item list
        /// gives false.
        /// </summary>
        internal bool IsRepositoryServiceRequired(PackageComponentItems items)
        {
            bool isRequired = false;

            foreach (var item in items.InstallableItems)
            {
                if (item.TypeName == ArtifactType.BasicModule.ToString() || 
                    item.TypeName == ArtifactType.Configuration.ToString() || 
                    item.TypeName == ArtifactType.Help.ToString() ||
                    item.TypeName == ArtifactType.HTML.ToString() ||
                    item.TypeName == ArtifactType.IO.ToString() ||
                    item.TypeName == ArtifactType.Library.ToString() ||
                    item.TypeName == ArtifactType.DeviceDescription.ToString())
                {
                    isRequired = true;
                    break;
                }
            }

            return isRequired;
        }

        internal void StartRepositoryService()
        {            
            // The handler's flag prevents a second start when an earlier call in the same session
            // already started the service.
            if (!_basicComponentHandler.IsRepositoryServiceStarted)
            {
                _basicComponentHandler.StartRepositoryService(_installerProductConfiguration);
            }
        }


        public void Dispose()
        {
            _cdsPackageHandler?.Dispose();
        }
    }
}
