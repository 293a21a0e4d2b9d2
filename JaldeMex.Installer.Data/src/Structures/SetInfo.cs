namespace JaldeMex.Installer.Data.Structures
{
    using System.Collections.Generic;
    using Manifest;
    using Utilities;

    /// <summary>
    /// A set of components of a product version, and whether it is to be installed or removed.
    /// </summary>
    public class SetInfo
    {
        public TranslatableElement Name { get; set; }

        public TranslatableElement Description { get; set; }

        public TranslatableElement ShortDescription { get; set; }

        public string Visibility { get; set; }

        public bool IsLicenseSet { get; set; }

        /// <summary>
        /// These lists start empty rather than null, so callers can append without a null check
        /// unless a setter replaces them.
        /// </summary>
        public List<string> ComponentNameList { get; set; } = new List<string>();

        public List<ComponentInfo> RequiredComponentList { get; set; } = new List<ComponentInfo>();

        public InstallationStatus InstallationStatus { get; set; }

        /// <summary>
        /// IsInstall and Uninstall are separate flags, and nothing here keeps them mutually
        /// exclusive.
        /// </summary>
        public bool IsInstall { get; set; }

        public bool Uninstall { get; set; }
    }
}
