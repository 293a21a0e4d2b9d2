namespace JaldeMex.Installer.Manifest.CDSPackage {
    using System.Xml.Serialization;

    // The parts of the CODESYS package manifest (package.manifest) that Package, PackageComponent and ExternalCall refer to,
    // in the form of the xsd-generated classes around them, with the members that the installer reads.

    /// <summary>A text referenced as $Id from the manifest: the neutral text and its translations.</summary>
    public class PackageString {
        public string Id { get; set; }

        public string Neutral { get; set; }

        /// <summary>
        /// Each translation is a repeated Localized element directly under the string, with no
        /// array element wrapped around them.
        /// </summary>
        [XmlElement("Localized")]
        public PackageStringLocalized[] Localized { get; set; }
    }

    public class PackageStringLocalized {
        public string Culture { get; set; }

        public string Value { get; set; }
    }

    /// <summary>A target directory referenced as $Id from the TargetFolder of the items.</summary>
    public class PackageTargetDirectoryDefinition {
        public int Id { get; set; }

        public string DefaultValue { get; set; }
    }

    /// <summary>A ReferencedPackage entry; the installer reads none of its content.</summary>
    public class PackageReferences {
    }

    public class PackageComponentGeneral {
        public string Name { get; set; }
    }

    /// <summary>The Dependencies of a component; the installer reads none of its content.</summary>
    public class PackageComponentDependencies {
    }

    public class PackageComponentItemsAddMenuCommandPopup {
        public string Name { get; set; }

        public PackageComponentItemsAddMenuCommandInsertionPosition InsertionPosition { get; set; }
    }

    public class PackageComponentItemsAddMenuCommandInsertionPosition {
        public where Where { get; set; }

        public string Command { get; set; }

        public string PopupName { get; set; }
    }

    public class PackageComponentItemsAddToolbarCommandInsertionPosition {
        public where Where { get; set; }

        public string Command { get; set; }
    }

    public class PackageComponentItemsFileOverwrite {
        public PackageComponentItemsFileOverwriteOption Option { get; set; }
    }

    public class ExternalCallEnvironmentVariable {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>An item given by the path of its file inside the package.</summary>
    public abstract class PackageComponentItemsPathItem : PackageComponentItem {
        /// <summary>
        /// Derived and read-only, so XmlSerializer neither writes nor reads it; with TypeName
        /// "Library" and Path "lib/a.library" it gives "Library: lib/a.library".
        /// </summary>
        public override string Name {
            get { return string.Format("{0}: {1}", TypeName, Path); }
        }

        /// <summary>
        /// Path of the item's file inside the package, as written in the manifest; it also forms
        /// the second half of Name.
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// These item types add no members; only the class tells them apart.
    /// </summary>
    public class PackageComponentItemsLibrary : PackageComponentItemsPathItem {
    }

    public class PackageComponentItemsDeviceDescription : PackageComponentItemsPathItem {
    }

    public class PackageComponentItemsPlugIn : PackageComponentItemsPathItem {
    }

    public class PackageComponentItemsOnlineHelpMerge : PackageComponentItemsPathItem {
    }

    public class PackageComponentItemsProfileChange : PackageComponentItemsPathItem {
    }

    public class PackageComponentItemsVendorDescription : PackageComponentItemsPathItem {
    }
}
