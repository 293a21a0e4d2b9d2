/*
 * Mutable data object for one product version: its identifiers and texts, installation status and
 * directories, which options may be selected, language, help and CDS package settings, and flags.
 * Only VersionBuild has logic: it is built lazily from Version and Build unless a value has been
 * set.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Facade
{
    public class VersionInfoDto
    {
        /// <summary>
        /// Backing value for VersionBuild; when it is null or empty, the next read rebuilds it.
        /// </summary>
        private string _versionBuild;

        public string Id { get; set; }

        public string Build { get; set; }

        public string Version { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public InstallationStatus InstallationStatus { get; set; }

        public string AddOnList { get; set; }

        public bool IsInstalled { get; set; }

        public string MeiMinimumInstalledVersion { get; set; }

        public string Label { get; set; }

        public List<ComponentInfoDto> Components { get; set; }

        public string InstallationPath { get; set; }

        public string InstallDirX86 { get; set; }

        public string InstallDirX64 { get; set; }

        public bool IsInstallDirSelectable { get; set; }

        public bool IsOptionalComponentsDriveSelectable { get; set; }

        public Dictionary<string, string> AvailableLanguages { get; set; }

        public string InstalledLanguages { get; set; }

        public bool OnlineHelpAvailable { get; set; }

        public bool IsHelpDownloadPathSelectable { get; set; }

        public bool AreCdsPackagesSupported { get; set; }

        public string CdsStoreServer { get; set; }

        public List<string> SupportedCdsPackages { get; set; }

        public bool HasAdvertisement { get; set; }

        public string VersionBuild
        {
            get
            {
                // Computed once and cached: Version "2.1" and Build "345" give "2.1_345", and
                // later changes to either are not reflected.
                if (string.IsNullOrEmpty(_versionBuild))
                {
                    _versionBuild = Version + "_" + Build;
                }

                return _versionBuild;
            }

            // Setting null or empty makes the next read recompute the value from the current
            // Version and Build.
            set => _versionBuild = value;
        }

        public bool LocalOfferCodeAvailable { get; set; }

        public bool IsFieldTestVersion { get; set; }
    }
}
