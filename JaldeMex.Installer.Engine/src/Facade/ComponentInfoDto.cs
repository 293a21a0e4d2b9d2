/*
 * Flat, mutable data carrier describing one installable component: its naming, install-state
 * flags, version strings, size, mode and the related product. It also links to requirement,
 * class-path and translation DTOs and to nested lists of ComponentInfoDto, so components form a
 * tree.
 */
using JaldeMex.Installer.Engine.DTOs;
using JaldeMex.Installer.Manifest;
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.Facade
{
    public class ComponentInfoDto
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        // Logical name to display in the UI and for LAN make it more eay to manage.
        public string Label { get; set; }

        public bool IsInstalled { get; set; }

        /// <summary>
        /// Is this component has to be uninstalled.
        /// </summary>
        public bool IsUninstall { get; set; }

        public bool IsInstall { get; set; }

        public bool IsDependency { get; set; }

        public bool IsPrerequisite { get; set; }

        public bool IsAddOn { get; set; }

        public bool IsExternalComponent { get; set; }

        /// <summary>
        /// Version and Build are plain strings here, so comparing them against the System.Version
        /// bounds in RequiresEntryDTO needs a parse step.
        /// </summary>
        public string Version { get; set; }

        public string Build { get; set; }

        public string UpgradeCode { get; set; }

        public string LocalOfferId { get; set; }

        public bool IsLocalOfferCodeUnlocked { get; set; }

        public string Description { get; set; }

        public long UncompressedSize { get; set; }

        public bool IsContainerSeco { get; set; }

        public InstallModeDto InstallMode { get; set; }

        public string CorrespondingProductLabel { get; set; }

        public string CorrespondingProductName { get; set; }

        /// <summary>
        /// Same type as this class, so a required component can carry its own required and
        /// contained components.
        /// </summary>
        public List<ComponentInfoDto> RequiredComponents { get; set; }

        public bool IsSelectable { get; set; }

        /// <summary>
        /// Its merging getters (RequiresProduct, RequiresSecoAll and others) flatten every
        /// requirement group into single lists.
        /// </summary>
        public RequirementsDTO Requirements { get; set; }

        /// <summary>
        /// GetDisplayClassPathElement on this list chooses the element to show, or null when the
        /// list is empty.
        /// </summary>
        public ClassPathListDto ClassPathes { get; set; }

        public TranslationsDTO Translations { get; set; }

        public List<ComponentInfoDto> ContainedComponents { get; set; }

        public string Architecture { get; set; }

        public List<ElementFileWithLang> ListAddOnReleaseNote { get; set; }

        public bool IsLanguageFeatureModificationSupported { get; set; }

        public string SupportedFeatureModificationLanguages { get; set; }
    }
}
