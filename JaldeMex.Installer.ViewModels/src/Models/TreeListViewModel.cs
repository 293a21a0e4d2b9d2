/*
 * Holds one node of a tree list: descriptive data that the constructor sets once, links to the
 * parent and the children, and observable flags that the view binds to. Each flag setter goes
 * through SetProperty, which raises PropertyChanged only when the value actually changes. This
 * keeps bound check boxes and markers in step without extra notifications.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using JaldeMex.Installer.Engine.DTOs;

namespace JaldeMex.Installer.Models
{
    /// <summary>
    /// A node of the add-on tree: an add-on, a component it contains, or a CDS package.
    /// </summary>
    public class TreeListViewModel : ObservableObject
    {
        private bool _isInstalled;
        private bool _isInstall;
        private bool _isUninstall;
        private bool _isSelected;
        private bool _isDependency;
        private bool _isAddOn;

        /// <summary>
        /// Every descriptive property and Parent stay null here, but Children starts as an empty
        /// list, so code can walk the node or add children without a null check.
        /// </summary>
        public TreeListViewModel()
        {
            Children = new List<TreeListViewModel>();
        }

        public TreeListViewModel(string displayName, string version, string build, string label, string description,
            RequirementsDTO requirements, float size, List<TreeListViewModel> children, TreeListViewModel parent, bool isAddOn)
        {
            DisplayName = displayName;
            Version = version;
            Build = build;
            Label = label;
            Description = description;
            Requirements = requirements;
            Size = size;
            // The list is stored by reference, not copied, so later changes the caller makes to it
            // show up in this node; a null argument leaves Children null.
            Children = children;
            Parent = parent;
            // The flag is written to the field directly, so construction raises no change
            // notification.
            _isAddOn = isAddOn;
        }

        public string DisplayName { get; }

        public string Version { get; }

        public string Build { get; }

        public string Label { get; }

        public string Description { get; }

        public RequirementsDTO Requirements { get; }

        /// <summary>
        /// Uncompressed size in GB.
        /// </summary>
        public float Size { get; }

        /// <summary>
        /// Children is the only link that can be replaced after construction; Parent stays fixed.
        /// </summary>
        public List<TreeListViewModel> Children { get; set; }

        public TreeListViewModel Parent { get; }

        public bool IsInstalled
        {
            get => _isInstalled;
            set => SetProperty(ref _isInstalled, value);
        }

        public bool IsInstall
        {
            get => _isInstall;
            set => SetProperty(ref _isInstall, value);
        }

        public bool IsUninstall
        {
            get => _isUninstall;
            set => SetProperty(ref _isUninstall, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsDependency
        {
            get => _isDependency;
            set => SetProperty(ref _isDependency, value);
        }

        public bool IsAddOn
        {
            get => _isAddOn;
            set => SetProperty(ref _isAddOn, value);
        }
    }
}
