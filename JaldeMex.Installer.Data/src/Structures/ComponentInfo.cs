namespace JaldeMex.Installer.Data.Structures
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Manifest;
    using Manifest.SecoPackage;

    /// <summary>
    /// A component (seco) of a product version: its manifest and its installation state.
    /// </summary>
    public class ComponentInfo : SecoPackage, IComponentInfo
    {
        /// <summary>
        /// Name of the seco file without extension, unique per component version and build.
        /// </summary>
        public new string Label { get; set; }

        /// <summary>
        /// This hides the translatable base Description with plain text. FromPackage fills it from
        /// the base value's DefaultValue, or null when there is none.
        /// </summary>
        public new string Description { get; set; }

        /// <summary>
        /// Path of the seco file, relative to the version specification folder.
        /// </summary>
        public new string SecoFile { get; set; }

        /// <summary>
        /// Hides the base list so that contained secos are ComponentInfo too. FromPackage always
        /// leaves it non-null.
        /// </summary>
        public new List<ComponentInfo> ContainedComponents { get; set; } = new List<ComponentInfo>();

        /// <summary>
        /// The manifest XML as read (signed), stored in the database.
        /// </summary>
        public string Manifest { get; set; }

        public string Sha256 { get; set; }

        /// <summary>
        /// 0 when the manifest gives no size or the size is not a number.
        /// </summary>
        public long UncompressedSize { get; set; }

        public bool IsSelectable { get; set; }

        public DiscSpaceLocationType InstallationLocationType { get; set; } = DiscSpaceLocationType.InstallDir;

        public List<ComponentInfo> RequiredComponents { get; set; }

        public List<ElementFileWithLang> ListAddOnReleaseNote { get; set; } = new List<ElementFileWithLang>();

        public bool IsInstalled { get; set; }

        public bool IsInstall { get; set; }

        public bool IsUninstall { get; set; }

        public bool IsDependency { get; set; }

        public bool IsAddOn { get; set; }

        public bool IsContainerSeco { get; set; }

        public bool IsExternalComponent { get; set; }

        public bool IsComponentCDSPackage { get; set; }

        public bool IsRebootRequired { get; set; }

        public bool IsLocalOfferCodeUnlocked { get; set; }

        public string CorrespondingProductLabel { get; set; }

        public string CorrespondingProductName { get; set; }

        public string UnpackedDirectoryPath { get; set; }

        public ComponentFileResponse ComponentFileResponse { get; set; }

        /// <summary>
        /// A shared component exists once on the system for all products.
        /// </summary>
        public bool IsSharedComponent()
        {
            return InstallMode == InstallMode.UniqueSystem;
        }

        /// <summary>
        /// Clears only the pending actions. IsInstalled and the other state are kept.
        /// </summary>
        public void ResetActions()
        {
            IsInstall = false;
            IsUninstall = false;
        }

        /// <summary>
        /// Reads a seco manifest into a component that keeps the manifest text.
        /// </summary>
        public static new ComponentInfo ReadManifestFromString(string fileContent)
        {
            // Top-level components keep the text exactly as read. Contained ones get text from
            // WriteManifestToString (see FromPackage).
            return FromPackage(SecoPackage.ReadManifestFromString(fileContent), fileContent);
        }

        /// <summary>
        /// The kept manifest text as an XML document (the serializer of SecoPackage does not take a ComponentInfo).
        /// </summary>
        public static XmlDocument ConvertManifestToXmlDocument(ComponentInfo component)
        {
            var document = new XmlDocument();
            // LoadXml throws when Manifest is null or not well-formed XML.
            document.LoadXml(component.Manifest);
            return document;
        }

        private static ComponentInfo FromPackage(SecoPackage package, string manifest)
        {
            var component = new ComponentInfo();
            // Reflection over SecoPackage reaches only the base members, including the ones hidden
            // here with new. So the hidden Label, Description, SecoFile and ContainedComponents
            // must be set after the copy. The copy is shallow, so reference values are shared with
            // the package.
            foreach (var property in typeof(SecoPackage).GetProperties().Where(p => p.CanWrite))
            {
                property.SetValue(component, property.GetValue(package));
            }

            component.Label = package.Label;
            component.Manifest = manifest;
            component.Description = package.Description?.DefaultValue;
            component.SecoFile = package.SecoFile?.File;
            component.Sha256 = package.SecoFile?.Sha256;
            // TryParse of a null size returns false, so a missing SecoFile also gives 0.
            component.UncompressedSize = long.TryParse(package.SecoFile?.Size, out var size) ? size : 0;
            component.IsSelectable = package.SelectionMode == SelectionMode.Selectable;
            // Recurses into every nesting level. A null list becomes an empty list.
            component.ContainedComponents = package.ContainedComponents?.Select(contained => FromPackage(contained, WriteManifestToString(contained))).ToList() ?? new List<ComponentInfo>();
            return component;
        }
    }
}
