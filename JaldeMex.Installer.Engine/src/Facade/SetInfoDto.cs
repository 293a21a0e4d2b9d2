/*
 * Mutable data object for a set of components. It holds the set's texts, visibility, component
 * names and details, installation status and license flag. It also holds display and selection
 * state: a background brush, a checked flag and install or uninstall choices.
 */
using System.Collections.Generic;
using System.Windows.Media;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Facade
{
    public class SetInfoDto
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool Visibility { get; set; }

        public string ShortDescription { get; set; }

        public List<string> ComponentNameList { get; set; }

        public List<ComponentInfoDto> RequiredComponentList { get; set; }

        public InstallationStatus InstallationStatus { get; set; }

        public bool IsLicenseSet { get; set; }

        /// <summary>
        /// A WPF brush, which ties this data object to System.Windows.Media.
        /// </summary>
        public SolidColorBrush BackgroundColor { get; set; }

        public bool Installed { get; set; }

        public bool IsUnInstall { get; set; }

        public bool IsChecked { get; set; }

        public bool IsInstall { get; set; }

        public int NumberOfInstalledComponents { get; set; }
    }
}
