/*
 * Turns selections of installer components into pending install or uninstall flags and
 * IsDependency marks on the ComponentInfo objects of a product configuration, changing them in
 * place. Components that share a Name are treated as alternative instances; when their install
 * mode allows only one, the chosen or newest instance is marked for install and the others for
 * uninstall. The public entry points all route through UpdateComponentStatus, which splits into
 * installation and uninstallation logic. Required, contained and container components are then
 * pulled in, and dependency flags are recomputed. Helpers that read _product depend on it being
 * set first by UpdateComponentStatus or AutoSelectInstalledComponentsDependencies, while the
 * dependency checks read the version handler's SelectedVersion directly.
 */
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.Manifest;
using System;
using System.Collections.Generic;
using System.Linq;
using SecoPackage = JaldeMex.Installer.Manifest.SecoPackage;

namespace JaldeMex.Installer.Engine.Component
{
    public class ComponentSelectionHandler
    {
        /// <summary>
        /// Product queried by the name and label helpers; each UpdateComponentStatus call
        /// overwrites it, so it always reflects the last product passed in.
        /// </summary>
        private InstallerProductConfiguration _product;
        /// <summary>
        /// Supplies SelectedVersion, which is read fresh on every call by selection, cleanup and
        /// the dependency checks.
        /// </summary>
        private readonly IVersionHandler _versionHandler;

        /// <summary>
        /// Leaves the version handler null; the UpdateComponentStatus overloads never read it, but
        /// every method that reads SelectedVersion needs the other constructor.
        /// </summary>
        public ComponentSelectionHandler()
        {
        }

        public ComponentSelectionHandler(IVersionHandler versionHandler)
        {
            _versionHandler = versionHandler;
        }

        /// <summary>
        /// Only the installation path uses includeAddOns, and only when latest versions are
        /// requested for a single-instance component.
        /// </summary>
        public void UpdateComponentStatus(InstallerProductConfiguration product, string selectedComponentLabel, bool isSelected, bool useLatestVersionComponents, bool includeAddOns = false)
        {
            _product = product;
            // Exact label match; First throws InvalidOperationException when no component has this
            // label.
            ComponentInfo selectedComponent = _product.Components.First(c => c.Label == selectedComponentLabel);

            if (isSelected)
            {
                UpdateComponentStatusForInstallation(selectedComponent, useLatestVersionComponents, includeAddOns);
                return;
            }

            UpdateComponentStatusForUninstallation(selectedComponent);
        }

        private void UpdateComponentStatusForInstallation(ComponentInfo selectedComponent, bool useLatestVersionComponents, bool includeAddOns = false)
        {
            // The installed check matches on Label, so another installed version with the same
            // Name does not count. For a single-instance mode without latest versions, every
            // same-name instance has its pending actions cleared, undoing any queued swap; an
            // Unlimited one resets only itself; with latest versions nothing changes.
            if (IsComponentWithSpecifiedLabelInstalled(selectedComponent.Label))
            {
                if (selectedComponent.InstallMode != SecoPackage.InstallMode.Unlimited && !useLatestVersionComponents)
                {
                    ResetActionsOfAllComponentsWithSpecifiedName(selectedComponent.Name);
                    return;
                }
                if (!useLatestVersionComponents)
                {
                    selectedComponent.ResetActions();
                }
                return;
            }
            // A not-yet-installed component with a single-instance mode is simply marked when no
            // same-name instance is installed or pending install; otherwise either the newest
            // instance wins or the selected one replaces the rest.
            if (CanOnlyOneComponentInstanceBeInstalled(selectedComponent))
            {
                if (GetAllInstalledOrMarkedForInstallationComponentsWithSpecifiedName(_product, selectedComponent.Name).Count == 0)
                {
                    MarkComponentForInstallationIfItIsNotInstalled(selectedComponent);
                    return;
                }
                if (useLatestVersionComponents)
                {
                    MarkForInstallationComponentWithLatestVersion(selectedComponent.Name, includeAddOns);
                    return;
                }
                MarkSelectedComponentForInstallation(selectedComponent);
                return;
            }
            // Unlimited instances can coexist, so no sibling is touched.
            MarkComponentForInstallationIfItIsNotInstalled(selectedComponent);
        }

        /// <summary>
        /// For single-instance modes every sibling is reset first. Example: v1 installed and v2
        /// pending install; unselecting v2 leaves both without actions, so v1 simply stays
        /// installed; unselecting v1 instead flags v1 for uninstall.
        /// </summary>
        private void UpdateComponentStatusForUninstallation(ComponentInfo selectedComponent)
        {
            if (selectedComponent.InstallMode != SecoPackage.InstallMode.Unlimited)
            {
                ResetActionsOfAllComponentsWithSpecifiedName(selectedComponent.Name);
            }

            MarkComponentForUninstallationIfItIsInstalled(selectedComponent);
        }

        private void ResetActionsOfAllComponentsWithSpecifiedName(string componentName)
        {
            foreach (ComponentInfo component in GetAllComponentsWithSpecifiedName(componentName))
            {
                component.ResetActions();
            }
        }

        /// <summary>
        /// The selected instance is marked for install; installed siblings are flagged for
        /// uninstall, and siblings that are not installed only lose their pending actions, because
        /// the uninstall helper resets first.
        /// </summary>
        private void MarkSelectedComponentForInstallation(ComponentInfo selectedComponent)
        {
            MarkComponentForInstallationIfItIsNotInstalled(selectedComponent);

            foreach (ComponentInfo component in GetAllComponentsWithSpecifiedName(selectedComponent.Name))
            {
                if (component != selectedComponent)
                {
                    MarkComponentForUninstallationIfItIsInstalled(component);
                }
            }
        }

        /// <summary>
        /// Candidates are non add-ons, plus add-ons when includeAddOns is set or when they are
        /// already installed. The list is walked in collection order with a running winner.
        /// </summary>
        private void MarkForInstallationComponentWithLatestVersion(string componentName, bool includeAddOns)
        {
            var componentsList = GetAllComponentsWithSpecifiedName(componentName).Where(x => !x.IsAddOn || includeAddOns || (x.IsAddOn && x.IsInstalled)).ToList();
            if (componentsList.Count == 0)
            {
                return;
            }

            ComponentInfo componentToInstall = componentsList[0];
            MarkComponentForInstallationIfItIsNotInstalled(componentToInstall);

            // Example with [2.0 installed, 3.0, 1.0]: 2.0 gets no action, 3.0 is newer so 2.0 is
            // flagged for uninstall and 3.0 for install, and 1.0 is not newer so it only loses its
            // pending actions. On a tie the earlier candidate stays the winner.
            for (int i = 1; i < componentsList.Count; i++)
            {
                if (IsSelectedComponentVersionGreaterThanInstalledComponent(componentsList[i], componentToInstall))
                {
                    MarkComponentForUninstallationIfItIsInstalled(componentToInstall);
                    MarkComponentForInstallationIfItIsNotInstalled(componentsList[i]);

                    componentToInstall = componentsList[i];
                    continue;
                }

                MarkComponentForUninstallationIfItIsInstalled(componentsList[i]);
            }
        }

        private void MarkComponentForInstallationIfItIsNotInstalled(ComponentInfo component)
        {
            // Resetting first clears any earlier uninstall flag, so an installed component ends
            // with no action, which keeps it as it is.
            component.ResetActions();
            if (!component.IsInstalled)
            {
                component.IsInstall = true;
            }
        }

        private void MarkComponentForUninstallationIfItIsInstalled(ComponentInfo component)
        {
            // A component that is not installed ends with no action, which also cancels a pending
            // install.
            component.ResetActions();
            if (component.IsInstalled)
            {
                component.IsUninstall = true;
            }
        }

        /// <summary>
        /// UniqueSystem and UniqueVersion permit one instance per Name; any mode other than these
        /// three throws.
        /// </summary>
        private bool CanOnlyOneComponentInstanceBeInstalled(ComponentInfo component)
        {
            switch (component.InstallMode)
            {
                case SecoPackage.InstallMode.Unlimited:
                {
                    return false;
                }
                case SecoPackage.InstallMode.UniqueSystem:
                case SecoPackage.InstallMode.UniqueVersion:
                {
                    return true;
                }
                default:
                {
                    throw new InvalidOperationException("Not supported InstallMode value for component: " + component.Label);
                }
            }
        }

        private List<ComponentInfo> GetAllInstalledOrMarkedForInstallationComponentsWithSpecifiedName(InstallerProductConfiguration product, string componentName)
        {
            // Pending uninstalls are not excluded here, so an installed instance queued for
            // removal still counts.
            return product.Components.Where(c => (c.IsInstalled || c.IsInstall) && c.Name == componentName).ToList<ComponentInfo>();
        }

        /// <summary>
        /// A null list returns before _product is replaced. Labels are handled in order, so a later
        /// label with the same Name can override the actions an earlier one set. Add-ons are never
        /// included on this path.
        /// </summary>
        public void UpdateComponentStatus(InstallerProductConfiguration product, IEnumerable<string> selectedComponentLabels, bool isSelected, bool useLatestVersionComponents)
        {
            if (selectedComponentLabels == null)
            {
                return;
            }

            _product = product;
            foreach (string selectedComponentLabel in selectedComponentLabels)
            {
                ComponentInfo selectedComponent = _product.Components.First(c => c.Label == selectedComponentLabel);
                if (isSelected)
                {
                    UpdateComponentStatusForInstallation(selectedComponent, useLatestVersionComponents, false);
                }
                else
                {
                    UpdateComponentStatusForUninstallation(selectedComponent);
                }
            }
        }

        private bool IsComponentWithSpecifiedLabelInstalled(string componentLabel)
        {
            if (_product.Components.Count((ComponentInfo x) => x.IsInstalled && x.Label == componentLabel) > 0)
            {
                return true;
            }
            return false;
        }

        private List<ComponentInfo> GetAllComponentsWithSpecifiedName(string componentName)
        {
            return _product.Components.Where(c => c.Name == componentName).ToList<ComponentInfo>();
        }

        /// <summary>
        /// Named external components at particular MSI version strings are special-cased: on the
        /// installed side the other candidate is reported newer, and on the selected side it is
        /// not. Exceptions from these checks are swallowed and the normal comparison runs.
        /// </summary>
        private static bool IsSelectedComponentVersionGreaterThanInstalledComponent(ComponentInfo selectedComponent, ComponentInfo installedComponent)
        {
            try
            {
                if (installedComponent.Name == "ControllerAssistant" && installedComponent.MsiVersionString == "431.16.15301.0" && installedComponent.IsExternalComponent || installedComponent.Name == "NetmanageServer" && installedComponent.MsiVersionString == "431.16.15905.0" && installedComponent.IsExternalComponent)
                {
                    return true;
                }
                if (selectedComponent.Name == "ControllerAssistant" && selectedComponent.MsiVersionString == "431.16.15301.0" && selectedComponent.IsExternalComponent || selectedComponent.Name == "NetmanageServer" && selectedComponent.MsiVersionString == "431.16.15905.0" && selectedComponent.IsExternalComponent)
                {
                    return false;
                }
            }
            catch
            {
            }
            if (selectedComponent.MsiVersionString == null || new Version(selectedComponent.MsiVersionString) == new Version(installedComponent.MsiVersionString))
            {
                return new Version(selectedComponent.Build) > new Version(installedComponent.Build);
            }
            return new Version(selectedComponent.MsiVersionString) > new Version(installedComponent.MsiVersionString);
        }

        /// <summary>
        /// Apart from passing it down the recursion, productLabel is not read. An unknown label
        /// returns silently. Steps run in this order: mark the component, its dependencies, its
        /// container for an add-on, and its contained components, then recompute its own
        /// IsDependency.
        /// </summary>
        public void SelectComponent(string productLabel, string componentLabel, bool useLatestVersionComponents, bool includeAddOns = false)
        {
            InstallerProductConfiguration productConfiguration = _versionHandler.SelectedVersion;
            if (productConfiguration.Components.Count((ComponentInfo c) => c.Label == componentLabel) == 0)
            {
                return;
            }

            ComponentInfo selectedComponent = productConfiguration.Components.First(c => c.Label == componentLabel);
            
            UpdateComponentStatus(productConfiguration, selectedComponent.Label, true, useLatestVersionComponents, includeAddOns);
            SelectDependencies(productConfiguration, selectedComponent, useLatestVersionComponents);

            // For a non-container add-on, the first component whose ContainedComponents lists its
            // label is marked for install if it is not already pending, without latest versions.
            if (selectedComponent.IsAddOn && !selectedComponent.IsContainerSeco)
            {
                if (productConfiguration.Components.Count((ComponentInfo x) => x.ContainedComponents != null && x.ContainedComponents.Select((ComponentInfo y) => y.Label).Contains(selectedComponent.Label)) > 0)
                {
                    ComponentInfo componentContainer = productConfiguration.Components.First(x => x.ContainedComponents != null && x.ContainedComponents.Select(y => y.Label).Contains(selectedComponent.Label));
                    
                    if (!componentContainer.IsInstall)
                    {
                        UpdateComponentStatus(productConfiguration, componentContainer.Label, true, false, false);
                    }
                }
            }

            // Contained components are selected recursively; shared ones are always resolved to
            // their latest version, with add-ons included.
            if (selectedComponent.ContainedComponents != null)
            {
                foreach (ComponentInfo containedComponent in selectedComponent.ContainedComponents)
                {
                    if (containedComponent.IsSharedComponent())
                    {
                        SelectComponent(productLabel, containedComponent.Label, true, true);
                    }
                    else
                    {
                        SelectComponent(productLabel, containedComponent.Label, useLatestVersionComponents, false);
                    }
                }
            }

            // Only a component that is installed or pending install can be a dependency; otherwise
            // the flag is cleared.
            if (selectedComponent.IsInstalled || selectedComponent.IsInstall)
            {
                selectedComponent.IsDependency = IsRequiredComponentRequiredByOtherComponents(selectedComponent);
                return;
            }

            selectedComponent.IsDependency = false;
        }

        /// <summary>
        /// If any RequiresSecoAny alternative is already active, only that component's flag is
        /// refreshed and RequiredComponents are skipped. A component pending uninstall pulls in
        /// nothing. Otherwise each required component reuses an active same-name instance or is
        /// marked by label and flagged as a dependency.
        /// </summary>
        internal void SelectDependencies(InstallerProductConfiguration product, ComponentInfo selectedComponent, bool useLatestVersionComponents)
        {
            if (IsRequiredSecoAnyComponentForSpecifiedComponentSelected(product, selectedComponent))
            {
                ComponentInfo requiredComponent = GetSelectedRequiredSecoAnyComponentForSpecifiedComponent(product, selectedComponent);
                requiredComponent.IsDependency = IsRequiredComponentRequiredByOtherComponents(requiredComponent);
                return;
            }

            if (selectedComponent.IsUninstall)
            {
                return;
            }

            if (selectedComponent.RequiredComponents == null)
            {
                return;
            }

            foreach (ComponentInfo requiredComponent in selectedComponent.RequiredComponents)
            {
                if (IsComponentSelected(product, requiredComponent.Name))
                {
                    // Takes the first same-name instance that is installed or pending install,
                    // which may differ from the listed required label.
                    ComponentInfo selectedRequiredComponent = GetAllInstalledOrMarkedForInstallationComponentsWithSpecifiedName(product, requiredComponent.Name).First<ComponentInfo>();
                    selectedRequiredComponent.IsDependency = IsRequiredComponentRequiredByOtherComponents(selectedRequiredComponent);
                    continue;
                }
                UpdateComponentStatus(product, requiredComponent.Label, true, useLatestVersionComponents, false);
                product.Components.First(c => c.Label == requiredComponent.Label).IsDependency = true;
            }
        }

        /// <summary>
        /// Walks the RequiresSecoAny entries in order and returns the first product component whose
        /// Name matches an entry that exists in the product and is active in SelectedVersion;
        /// returns null if none matches. The returned component is the first with that name, not
        /// necessarily the active instance.
        /// </summary>
        internal ComponentInfo GetSelectedRequiredSecoAnyComponentForSpecifiedComponent(InstallerProductConfiguration product, ComponentInfo component)
        {
            foreach (SecoPackage.RequiresEntry requiredSecoAnyComponent in component.Requirements.RequiresSecoAny)
            {
                if (product.Components.Count(c => c.Name == requiredSecoAnyComponent.Name) > 0 && GetAllInstalledOrMarkedForInstallationComponents().Count(c => c.Name == requiredSecoAnyComponent.Name) > 0)
                {
                    return product.Components.First(c => c.Name == requiredSecoAnyComponent.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Same test as the lookup above, but returns a bool; null Requirements gives false.
        /// </summary>
        internal bool IsRequiredSecoAnyComponentForSpecifiedComponentSelected(InstallerProductConfiguration product, ComponentInfo selectedComponent)
        {
            if (selectedComponent.Requirements == null)
            {
                return false;
            }

            foreach (SecoPackage.RequiresEntry requiredSecoAnyComponent in selectedComponent.Requirements.RequiresSecoAny)
            {
                if (product.Components.Count((ComponentInfo c) => c.Name == requiredSecoAnyComponent.Name) > 0 && GetAllInstalledOrMarkedForInstallationComponents().Count((ComponentInfo c) => c.Name == requiredSecoAnyComponent.Name) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsComponentSelected(InstallerProductConfiguration product, string componentName)
        {
            // Pending uninstalls are excluded, so a component queued for removal no longer
            // satisfies a requirement.
            if (product.Components.Count((ComponentInfo c) => (c.Name == componentName && (c.IsInstall || c.IsInstalled) && !c.IsUninstall)) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Another active component counts only when requiredComponent has a non-null
        /// RequiredComponents list that does not contain it, and when it names requiredComponent in
        /// RequiresSecoAll or as its sole active RequiresSecoAny option. A null RequiredComponents
        /// list therefore always yields false.
        /// </summary>
        private bool IsRequiredComponentRequiredByOtherComponents(ComponentInfo requiredComponent)
        {
            foreach (ComponentInfo component in GetAllInstalledOrMarkedForInstallationComponents())
            {
                if (component.Label != requiredComponent.Label && !IsComponentInTheListOfRequiredComponentsForSelectedComponent(requiredComponent, component) && (IsRequiredComponentInComponentsRequiredSecoAnyList(requiredComponent, component) || IsRequiredComponentInComponentsRequiredSecoAllList(requiredComponent, component)))
                {
                    return true;
                }
            }

            return false;
        }

        private List<ComponentInfo> GetAllInstalledOrMarkedForInstallationComponents()
        {
            // Reads SelectedVersion rather than _product; installed components that are pending
            // uninstall are left out.
            return _versionHandler.SelectedVersion.Components.Where(x => x.IsInstall || (x.IsInstalled && !x.IsUninstall)).Select(c => c).ToList();
        }

        private bool IsComponentInTheListOfRequiredComponentsForSelectedComponent(ComponentInfo selectedComponent, ComponentInfo component)
        {
            // Returns true when the list is null or contains the label.
            if (selectedComponent.RequiredComponents != null && selectedComponent.RequiredComponents.All(x => x.Label != component.Label))
            {
                return false;
            }

            return true;
        }

        internal bool IsRequiredComponentInComponentsRequiredSecoAllList(IComponentInfo requiredComponent, ComponentInfo component)
        {
            bool isInList = false;

            if (component.Requirements?.RequiresSecoAll == null)
            {
                return false;
            }

            foreach (SecoPackage.RequiresEntry requiredSecoAllComponent in component.Requirements.RequiresSecoAll)
            {
                // Entries are matched by Name, and a component that is pending uninstall never
                // counts.
                if (requiredSecoAllComponent.Name == requiredComponent.Name && !component.IsUninstall)
                {
                    isInList = true;
                    break;
                }
            }

            return isInList;
        }

        /// <summary>
        /// True only when the component's RequiresSecoAny names requiredComponent and none of the
        /// other alternatives is active. Example: it requires any of A or B and requiredComponent
        /// is A; if B is active the result is false, otherwise true.
        /// </summary>
        private bool IsRequiredComponentInComponentsRequiredSecoAnyList(IComponentInfo requiredComponent, ComponentInfo component)
        {
            InstallerProductConfiguration product = _versionHandler.SelectedVersion;
            bool isInList = false;
            bool areOtherRequiredComponentsSelected = false;

            // When Requirements is null the first operand short-circuits, and the check at the end
            // never reads RequiresSecoAny because the flag is already true.
            if (component.Requirements == null || component.Requirements?.RequiresSecoAny.Count((SecoPackage.RequiresEntry c) => c.Name == requiredComponent.Name) == 0)
            {
                areOtherRequiredComponentsSelected = true;
            }
            else
            {
                foreach (SecoPackage.RequiresEntry requiredSecoAnyComponent in component.Requirements.RequiresSecoAny)
                {
                    if (requiredSecoAnyComponent.Name != requiredComponent.Name && IsComponentSelected(product, requiredSecoAnyComponent.Name))
                    {
                        areOtherRequiredComponentsSelected = true;
                        break;
                    }
                }
            }

            if (!areOtherRequiredComponentsSelected && component.Requirements.RequiresSecoAny.Count != 0)
            {
                isInList = true;
            }

            return isInList;
        }

        /// <summary>
        /// The active set is taken once before the loop, so components marked while dependencies
        /// are pulled in are not walked themselves. Prerequisites are applied after dependencies.
        /// </summary>
        public void AutoSelectInstalledComponentsDependencies(string productLabel)
        {
            _product = _versionHandler.SelectedVersion;
            foreach (ComponentInfo selectedComponent in GetAllInstalledOrMarkedForInstallationComponents())
            {
                if (!selectedComponent.IsUninstall)
                {
                    SelectDependencies(_versionHandler.SelectedVersion, selectedComponent, true);
                }
            }

            AutoSelectPrerequisites(productLabel);
        }

        /// <summary>
        /// Each prerequisite goes through the full SelectComponent flow with latest versions.
        /// </summary>
        private void AutoSelectPrerequisites(string productLabel)
        {
            foreach (ComponentInfo prerequisite in _versionHandler.SelectedVersion.Components.Where(x => x.IsPrerequisite))
            {
                SelectComponent(productLabel, prerequisite.Label, true);
            }
        }

        /// <summary>
        /// First throws for an unknown label. Prerequisites and installed non-selectable components
        /// are ignored. After unselecting, each directly required component has its dependency flag
        /// re-evaluated.
        /// </summary>
        public void UnselectComponent(string componentLabel)
        {
            ComponentInfo component = _versionHandler.SelectedVersion.Components.First(c => c.Label == componentLabel);
            if (component.IsPrerequisite || (!component.IsSelectable && component.IsInstalled))
            {
                return;
            }

            UpdateComponentStatus(_versionHandler.SelectedVersion, component.Label, false, false);
            component.IsDependency = false;
            foreach (ComponentInfo requiredComponent in component.RequiredComponents ?? Enumerable.Empty<ComponentInfo>())
            {
                requiredComponent.IsDependency = IsRequiredComponentRequiredByOtherComponents(requiredComponent);
            }
        }

        /// <summary>
        /// Clears every pending action and recomputes dependency flags from the remaining state,
        /// then reapplies prerequisites. A null label or a missing selection does nothing; any
        /// exception is logged with its stack trace and rethrown.
        /// </summary>
        public void CleanUpSelection(string productLabel)
        {
            try
            {
                if (productLabel == null || _versionHandler.SelectedVersion?.Components == null)
                {
                    return;
                }

                foreach (ComponentInfo component in _versionHandler.SelectedVersion.Components)
                {
                    component.ResetActions();
                    if (component.IsInstalled || component.IsInstall)
                    {
                        component.IsDependency = IsRequiredComponentRequiredByOtherComponents(component);
                    }
                    else
                    {
                        component.IsDependency = false;
                    }
                }

                AutoSelectPrerequisites(productLabel);
            }
            catch (Exception e)
            {
                Logging.UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                throw;
            }
        }
    }
}
