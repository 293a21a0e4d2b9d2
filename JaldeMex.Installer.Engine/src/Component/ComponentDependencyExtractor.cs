/*
 * Works out which components must be installed for a set of selected components by following each
 * component's RequiresSeco entries through the list of available components. GetDependencies
 * drives the process one selected component at a time. IdentifyComponentDependencies walks the
 * requirements recursively and records the chosen components' labels in a shared list.
 * AddComponentDependencies then turns those labels into entries of the result and empties the
 * list. The two private lists are state shared between these methods during one call, and they are
 * cleared before GetDependencies returns or rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Manifest.SecoPackage;

namespace JaldeMex.Installer.Engine.Component
{
    public class ComponentDependencyExtractor : List<ComponentInfo>
    {
        /// <summary>
        /// Will contain labels of identified dependencies for one component (used to detect infinite loop).
        /// </summary>
        private readonly List<string> _labelsOfIdentifiedDependenciesForOneComponent;

        /// <summary>
        /// Will contain names of all identified dependencies (used when a dependency for more than one component is detected).
        /// </summary>
        private readonly List<string> _namesOfIdentifiedDependencies;

        public ComponentDependencyExtractor()
        {
            _namesOfIdentifiedDependencies = new List<string>();
            _labelsOfIdentifiedDependenciesForOneComponent = new List<string>();
        }

        /// <summary>
        /// Returns a list of dependencies (ComponentDto objects) of a list of components (ComponentDto objects).
        /// </summary>
        /// <param name="availableComponents"></param>
        /// <param name="selectedComponents"></param>
        /// <returns>
        /// dependencies
        /// </returns>
        public List<ComponentInfo> GetDependencies(List<ComponentInfo> availableComponents,
            List<ComponentInfo> selectedComponents)
        {
            var dependencies = new List<ComponentInfo>();

            // A null selection returns an empty list and leaves the tracking lists untouched.
            if (selectedComponents == null)
            {
                return dependencies;
            }

            try
            {
                foreach (ComponentInfo component in selectedComponents)
                {
                    // Only components whose label matches an available component get their
                    // requirements resolved. Any other component goes straight into the result
                    // without its requirements being followed.
                    if (ComponentExistsInListOfAvailableComponents(availableComponents, component))
                    {
                        IdentifyComponentDependencies(availableComponents, component);
                        AddComponentDependencies(availableComponents, dependencies, component);
                    }
                    else
                    {
                        AddDependency(dependencies, component);
                    }
                }
            }
            catch (Exception)
            {
                // Clearing before rethrowing means the next call does not start with labels or
                // names left over from a failed run.
                ClearVerifiedComponents();
                throw;
            }

            ClearVerifiedComponents();

            return dependencies;
        }

        private void IdentifyComponentDependencies(List<ComponentInfo> availableComponents,
            ComponentInfo component)
        {
            if (ComponentRequiresOtherComponents(component))
            {
                foreach (RequiresEntry requiredComponent in component.Requirements.RequiresSeco)
                {
                    List<ComponentInfo> availableMatchingComponents = availableComponents
                        .Where(componentDto => componentDto.Name == requiredComponent.Name)
                        .Select(c => c)
                        .ToList();

                    // A requirement with no available component of that name is silently skipped.
                    if (availableMatchingComponents.Count == 0)
                    {
                        continue;
                    }

                    // For example, versions 2.0, 1.0 and 1.0 with builds 5 and 7 sort as 1.0/build
                    // 7, then 1.0/build 5, then 2.0. Add-ons are then dropped.
                    List<ComponentInfo> availableMatchingComponentsSortedAndRefined =
                        SortComponentsAscendingByVersionAndDescendingByBuild(availableMatchingComponents)
                            .Where(x => x.IsAddOn == false).ToList();

                    foreach (ComponentInfo availableMatchingComponent in availableMatchingComponentsSortedAndRefined)
                    {
                        // Because candidates are sorted ascending, the first candidate that passes
                        // this check is the lowest version meeting MinVersion. A requirement whose
                        // name was already added to the result is never chosen again.
                        if (new Version(availableMatchingComponent.Version) < requiredComponent.MinVersion ||
                            _namesOfIdentifiedDependencies.Contains(requiredComponent.Name))
                            continue;

                        // If the candidate's label is already recorded for this component, this is
                        // a cycle, so the search stops instead of recursing forever.
                        if(_labelsOfIdentifiedDependenciesForOneComponent.Contains(availableMatchingComponent.Label))
                            break;

                        // Trace: A requires B, and B requires C. B is inserted to give [B]. The
                        // recursion then inserts C to give [C, B]. AddComponentDependencies later
                        // appends A, giving [C, B, A].
                        _labelsOfIdentifiedDependenciesForOneComponent.Insert(0, availableMatchingComponent.Label);
                        IdentifyComponentDependencies(availableComponents, availableMatchingComponent);
                        break;
                    }

                    // Unless the RequiresType read from Requirements[1] is all, only the first
                    // RequiresSeco entry is processed.
                    if (component.Requirements[1].RequiresType != RequiresType.all)
                        break;
                }
            }
        }

        private bool ComponentExistsInListOfAvailableComponents(ICollection<ComponentInfo> availableComponents,
            ComponentInfo component)
        {
            if (availableComponents.Count(secoPackage => secoPackage.Label == component.Label) > 0)
            {
                return true;
            }
            return false;
        }

        private void ClearVerifiedComponents()
        {
            _namesOfIdentifiedDependencies.Clear();
            _labelsOfIdentifiedDependenciesForOneComponent.Clear();
        }

        private void AddDependency(IList<ComponentInfo> dependencies, ComponentInfo componentDto)
        {
            _namesOfIdentifiedDependencies.Add(componentDto.Name);
            dependencies.Add(componentDto);
        }

        private void AddComponentDependencies(ICollection<ComponentInfo> availableComponents,
            List<ComponentInfo> dependencies, ComponentInfo component)
        {
            // The selected component itself is appended last, after all the dependencies recorded
            // for it.
            if (!_labelsOfIdentifiedDependenciesForOneComponent.Contains(component.Label))
            {
                _labelsOfIdentifiedDependenciesForOneComponent.Add(component.Label);
            }

            foreach (string label in _labelsOfIdentifiedDependenciesForOneComponent)
            {
                if (dependencies.Count(x => x.Label == label) == 0)
                {
                    // First finds a match here within GetDependencies, because every recorded
                    // label came from availableComponents or passed
                    // ComponentExistsInListOfAvailableComponents.
                    AddDependency(dependencies, availableComponents.First(x => x.Label == label));
                }
            }
            // Emptying the list here lets the next selected component build its own chain.
            _labelsOfIdentifiedDependenciesForOneComponent.Clear();
        }

        private bool ComponentRequiresOtherComponents(ComponentInfo component)
        {
            if (component.Requirements?.RequiresSeco != null && component.Requirements.RequiresSeco.Count > 0)
            {
                return true;
            }
            return false;
        }

        private List<ComponentInfo> SortComponentsAscendingByVersionAndDescendingByBuild(List<ComponentInfo> components)
        {
            // new Version throws on version or build strings it cannot parse. GetDependencies
            // rethrows that exception after clearing its state.
            return components.OrderBy(p => new Version(p.Version))
                .ThenByDescending(p => new Version(p.Build))
                .ThenBy(p => p.Name)
                .ToList();
        }
    }
}
