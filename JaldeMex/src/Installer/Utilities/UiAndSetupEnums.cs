namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Represents installer's installation type
    /// </summary>
    public enum InstallationType
    {
        /// <summary>
        /// For complete installation, consider installer as a custom type installer with all comps are in installable status.
        /// </summary>
        CompleteInstallation,

        /// <summary>
        /// For custom installation of installer
        /// </summary>
        CustomInstallation,

        /// <summary>
        /// Represents the offline CDROM generation type of installer.
        /// </summary>
        CreateOfflineMedium,

        /// <summary>
        /// Represents the add on install or update type of installer, an only add on components are in installable status
        /// </summary>
        AddOnInstallOrUpdate
    }

    /// <summary>
    /// Represents the installation status of a project.
    /// </summary>
    public enum InstallationStatus
    {
        /// <summary>
        /// Indicates that no component of the Em project is installed. 
        /// </summary>
        NotInstalled,

        /// <summary>
        /// Indicates that only some of the components of the Em project are installed. 
        /// </summary>
        PartiallyInstalled,

        /// <summary>
        /// Installation status is installed. Indicates that all Em project component is installed. 
        /// </summary>
        Installed
    }

    /// <summary>
    /// Denotes the installer's action.
    /// </summary>
    public enum InstallerAction
    {
        /// <summary>
        /// Values are numbered from zero in the order listed, so default(InstallerAction) is
        /// Install, not None. A field that was never assigned therefore reads as Install.
        /// </summary>
        Install,//Denotes the install action is performed by the user

        Uninstall,//Denotes the uninstall action is performed by the user

        Extract,//Denotes the extract action is performed by the user

        Download,//Denotes the service packs installation by the user

        /// <summary>
        /// Inserting a value anywhere but at the end changes the numbers of the values after it.
        /// That matters wherever these values are stored or compared as integers.
        /// </summary>
        Repair, //Denotes the repair action performed by the user

        /// <summary>
        /// None is last rather than first, so to mean that no action is performed it has to be set
        /// explicitly.
        /// </summary>
        None //Denotes that no action is performed
    }

    /// <summary>
    /// Defines the status of a source download.
    /// </summary>
    public enum DownloadStatus
    {
        /// <summary>
        /// The download is paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The download is in progress.
        /// </summary>
        Downloading,

        /// <summary>
        /// The download is finished.
        /// </summary>
        Downloaded
    }

    /// <summary>
    /// Defines the source-mode-type of the installer
    /// </summary>
    public enum SourceMode
    {
        /// <summary>
        /// When installer browses the setup.exe or project.xml files from either local drive or network folders, the source-mode-type is set to MODE_LOCAL
        /// </summary>
        BrowseFromLocalOrNetworkFolder,

        /// <summary>
        /// When automatically the project xml files are being pointed, the source-mode-type is set to MODE_URL
        /// </summary>
        Online,

        /// <summary>
        /// When installer browse the product from the CDDrive of the client machine, the source-mode-type is set to MODE_CD
        /// </summary>
        Drive,

        /// <summary>
        /// Indicates that no source mode is defined
        /// </summary>
        None,

        /// <summary>
        /// When a local repository listed by its path (e.g. a product list path used before) is the source
        /// </summary>
        LocalRepository,

        /// <summary>
        /// When the whole content of the seco files is copied to the source directory
        /// </summary>
        Secos
    }

    /// <summary>
    /// Defines messageboxoptions
    /// </summary>
    public enum MessageBoxOption
    {
        /// <summary>
        /// Only Ok button will appear on messagebox
        /// </summary>
        Ok,
        /// <summary>
        /// No buttons are visible on messagebox. Has to be shut by a specific case or by ParentForm when disposed etc.
        /// </summary>
        None,
        /// <summary>
        /// Yes/No choice buttons will appear on messagebox
        /// </summary>
        YesNo,

        /// <summary>
        /// Ok/Cancel choice buttons will appear on messagebox
        /// </summary>
        OkCancel,

        /// <summary>
        /// RetryCancel choice buttons will appear on messagebox
        /// </summary>
        RetryCancel,
        /// <summary>
        /// YesNoCancel choice buttons will appear on messagebox
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// CancelTryContinue choice buttons will appear on messagebox
        /// </summary>
        CancelTryContinue,

        /// <summary>
        /// AbortRetryIgnore choice buttons will appear on messagebox
        /// </summary>
        AbortRetryIgnore,
        /// <summary>
        /// IntegrityCheck choice buttons will appear on messagebox
        /// </summary>
        OkCheckIntegrity
    }


    /// <summary>
    /// Represents the type of an MSI progress event.
    /// </summary>
    public enum MsiProgressEventType
    {
        /// <summary>
        /// Information is the zero value and so the default of this type; an event whose type was
        /// never set reads as Information.
        /// </summary>
        Information,
        Warning,
        Error
    }
}
