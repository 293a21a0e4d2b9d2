/*
 * Keeps a stored list of component actions (install, repair, uninstall) that are still to be
 * carried out, and reconciles it with what is actually on the machine. AddPendingActions records
 * actions for the currently selected product and source through the database service.
 * GetPendingComponentList re-checks each stored action against the installed state and drops those
 * already fulfilled before returning the list, which the Get...PendingActions methods split by
 * action. IsPendingInstallationPossible checks that the recorded source can still be reached and
 * throws if it cannot.
 */
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Engine.Properties;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.WindowsApi;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;

namespace JaldeMex.Installer.Engine.Component
{
    [Export(typeof(PendingActionsHandler))]
    public class PendingActionsHandler
    {
        [ImportingConstructor]
        public PendingActionsHandler(IDatabaseService databaseService, IVersionHandler versionHandler, IDownloadService downloadService)
        {
            _databaseService = databaseService;
            _versionHandler = versionHandler;
            _downloadService = downloadService;
        }

        public IReadOnlyCollection<ComponentPendingAction> GetPendingComponentList()
        {
            return ReCheckPendingStatus();
        }

        /// <summary>
        /// A component with a ProductCode counts as installed when MSI reports an installed version
        /// for it; only components without one are looked up in the database by label and product.
        /// A null component, such as one its product no longer lists, counts as not installed.
        /// </summary>
        public bool IsComponentInstalled(IComponentInfo component, string productLabel)
        {
            if (component == null)
            {
                return false;
            }

            if (component.ProductCode != null)
            {
                Version installedVersion;
                if (MsiHandler.GetInstalledVersion(component.ProductCode, out installedVersion))
                {
                    return true;
                }
            }
            else if (_databaseService.IsBaseComponentInstalled(component.Label, productLabel))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns nothing on success and signals failure by throwing ComponentServiceException:
        /// online mode needs a server response, and any other mode needs the installation path to
        /// exist as a directory.
        /// </summary>
        public void IsPendingInstallationPossible(SourceMode sourceMode, string installationPath)
        {
            if (sourceMode == SourceMode.Online && !_downloadService.GetServerResponse())
            {
                throw new ComponentServiceException(Resources.PreviousInstallationProcedureWasDoneViaOnlineSourceMode, new WebException());
            }

            if (sourceMode != SourceMode.Online && !Directory.Exists(installationPath))
            {
                throw new ComponentServiceException(Resources.ThePreviousSelectedInstallationSourceIsNotAvailableAnymore + installationPath, new DirectoryNotFoundException());
            }
        }

        /// <summary>
        /// Action is stored as text and parsed to InstallerAction for each entry; a value that is
        /// not an enum name makes Enum.Parse throw.
        /// </summary>
        public List<ComponentPendingAction> GetUninstallPendingActions(IReadOnlyCollection<ComponentPendingAction> pendingActions)
        {
            return pendingActions.Where(component => (InstallerAction)Enum.Parse(typeof(InstallerAction), component.Action) == InstallerAction.Uninstall)
                .Select(uninstallComponent => uninstallComponent).ToList();
        }

        public List<ComponentPendingAction> GetRepairPendingActions(IReadOnlyCollection<ComponentPendingAction> pendingActions)
        {
            return pendingActions.Where(component => (InstallerAction)Enum.Parse(typeof(InstallerAction), component.Action) == InstallerAction.Repair)
                .Select(repairComponent => repairComponent).ToList();
        }

        public List<ComponentPendingAction> GetInstallPendingActions(IReadOnlyCollection<ComponentPendingAction> pendingActions)
        {
            return pendingActions.Where(component => (InstallerAction)Enum.Parse(typeof(InstallerAction), component.Action) == InstallerAction.Install)
                .Select(installComponent => installComponent).ToList();
        }

        public void ClearPendingActions()
        {
            _databaseService.ClearPendingActions();
        }

        /// <summary>
        /// Each action is stored with the selected product's label and the selected source's local
        /// path. Null collections are skipped; uninstalls are added first, then repairs, then
        /// installs.
        /// </summary>
        public void AddPendingActions(IReadOnlyCollection<ComponentInfo> componentsToUninstall, IReadOnlyCollection<ComponentInfo> componentsToInstall, IReadOnlyCollection<ComponentInfo> componentsToRepair)
        {
            var currentSelectedProduct = _versionHandler.SelectedVersion;

            if (componentsToUninstall != null)
            {
                foreach (var componentToUninstall in componentsToUninstall)
                {
                    _databaseService.AddPendingAction(currentSelectedProduct.Label, componentToUninstall, _versionHandler.SelectedSource.LocalPath, InstallerAction.Uninstall);
                }
            }

            if (componentsToRepair != null)
            {
                foreach (var componentToRepair in componentsToRepair)
                {
                    _databaseService.AddPendingAction(currentSelectedProduct.Label, componentToRepair, _versionHandler.SelectedSource.LocalPath, InstallerAction.Repair);
                }
            }

            if (componentsToInstall != null)
            {
                foreach (var componentToInstall in componentsToInstall)
                {
                    _databaseService.AddPendingAction(currentSelectedProduct.Label, componentToInstall, _versionHandler.SelectedSource.LocalPath, InstallerAction.Install);
                }
            }
        }

        /// <summary>
        /// Walks the stored actions and deletes those already fulfilled: an uninstall or repair
        /// whose component is not installed, or an install whose component is. The list is read
        /// again afterwards, so the result reflects the deletions.
        /// </summary>
        private IReadOnlyCollection<ComponentPendingAction> ReCheckPendingStatus()
        {
            foreach (var pendingAction in _databaseService.GetPendingActions())
            {
                InstallerProductConfiguration selectedProduct;
                // The product is looked up first among the installed versions, then among the
                // available ones, matching by label.
                if (_versionHandler.InstalledVersions.Count(x => x.Label.Equals(pendingAction.ProductLabel)) > 0)
                {
                    selectedProduct = _versionHandler.InstalledVersions.First(x => x.Label.Equals(pendingAction.ProductLabel));
                }
                else if (_versionHandler.AvailableVersions.Count(x => x.Label.Equals(pendingAction.ProductLabel)) > 0)
                {
                    selectedProduct = _versionHandler.AvailableVersions.First(x => x.Label.Equals(pendingAction.ProductLabel));
                }
                else
                {
                    // If any action names a product that neither list knows, the whole stored list
                    // is cleared, not just that entry, and the re-read list is returned at once.
                    _databaseService.ClearPendingActions();
                    return _databaseService.GetPendingActions();
                }

                // Component may be null when the product no longer lists this label;
                // IsComponentInstalled then reports false, so a pending uninstall or repair is
                // deleted and a pending install is kept.
                var component = selectedProduct.Components.FirstOrDefault(c => c.Label == pendingAction.SecoLabel);
                if ((InstallerAction)Enum.Parse(typeof(InstallerAction), pendingAction.Action) == InstallerAction.Uninstall && !IsComponentInstalled(component, pendingAction.ProductLabel))
                {
                    _databaseService.DeletePendingAction(pendingAction.SecoLabel, InstallerAction.Uninstall);
                }

                if ((InstallerAction)Enum.Parse(typeof(InstallerAction), pendingAction.Action) == InstallerAction.Repair && !IsComponentInstalled(component, pendingAction.ProductLabel))
                {
                    _databaseService.DeletePendingAction(pendingAction.SecoLabel, InstallerAction.Repair);
                }

                if ((InstallerAction)Enum.Parse(typeof(InstallerAction), pendingAction.Action) == InstallerAction.Install && IsComponentInstalled(component, pendingAction.ProductLabel))
                {
                    _databaseService.DeletePendingAction(pendingAction.SecoLabel, InstallerAction.Install);
                }
            }

            return _databaseService.GetPendingActions();
        }

        /// <summary>
        /// Injected through the MEF importing constructor; the database service holds the stored
        /// pending actions.
        /// </summary>
        private readonly IDatabaseService _databaseService;
        private readonly IVersionHandler _versionHandler;
        private readonly IDownloadService _downloadService;
    }
}
