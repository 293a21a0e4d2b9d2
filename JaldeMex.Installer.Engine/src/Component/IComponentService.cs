using System;
using System.Collections.Generic;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// This interface defines the accessible members of the ComponentService class.
    /// </summary>
    public interface IComponentService : IBaseService, IDisposable
    {
        #region Events

        /// <summary>
        /// Triggered when the execution of selected components starts.
        /// </summary>
        event EventHandler ExecutionStartedEvent;

        /// <summary>
        /// Triggered when the execution of the selected components ends.
        /// </summary>
        event EventHandler<ActionCompletedEventArgs> ExecutionCompletedEvent;

        /// <summary>
        /// Triggered when a component is being downloaded and provides the information about the download progress.
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> DownloadManagerProgressEvent;

        /// <summary>
        /// Triggered during the installation of components and provides the information about the installation progress.
        /// </summary>
        event EventHandler<InstallerProgressEventArgs> InstallerProgressEvent;

        /// <summary>
        /// Triggered when an download execution action starts.
        /// </summary>
        event EventHandler<InstallerActionEventArgs> DownloadActionStartEvent;

        /// <summary>
        /// Triggered when an install execution action starts.
        /// </summary>
        event EventHandler<InstallerActionEventArgs> InstallActionStartEvent;

        /// <summary>
        /// Triggered when a seco requires reboot.
        /// </summary>
        event EventHandler<RebootRequiredEventArgs> RebootRequiredComponentEvent;

        /// <summary>
        /// Triggered when the seco checksum value or the signature is invalid.
        /// </summary>
        event EventHandler<WrongChecksumOrSignatureEventArgs> WrongChecksumOrSignatureEvent;

        /// <summary>
        /// Triggered during the installation of a seco using MSI, or during the uninstallation of a seco using the MSI uninstaller.
        /// </summary>
        event EventHandler<MsiProgressEventArgs> MsiInstallerProgressEvent;

        #endregion Events

        #region Parameters

        /// <summary>
        /// Contains the list of installable components (SecoManifests) for the selected product.
        /// </summary>
        List<ComponentInfo> InstallableComponents { get; set; }

        /// <summary>
        /// Contains the list of components that need to be downloaded to the Repository folder.
        /// </summary>
        List<ComponentInfo> ComponentsToDownload { get; set; }

        /// <summary>
        /// Contains the list of installed components (SecoManifests) for the selected product that can be uninstalled (all but Mandatory).
        /// </summary>
        List<ComponentInfo> UninstallableComponents { get; set; }

        /// <summary>
        /// Contains the list of installed components (SecoManifests) that need to be repaired.
        /// </summary>
        List<ComponentInfo> RepairComponents { get; set; }

        /// <summary>
        /// Holds if languages should be updated
        /// </summary>
        public bool UpdateLanguages { get; set; }

        #endregion Parameters

        #region Product Methods

        /// <summary>
        /// Installs the selected product in full mode.
        /// </summary>
        void InstallFullProduct();

        /// <summary>
        /// Uninstalls the selected product in full mode.
        /// </summary>
        /// <param name="forceUninstallationOfSharedComponents">
        /// Uninstall the selected product version in full mode even when there are components shared with other installed versions.
        /// </param>
        void UninstallProduct(string productLabel, bool forceUninstallationOfSharedComponents = false);

        /// <summary>
        /// Repair the product in case of selected locaiton is changed.
        /// </summary>
        public void RepairSelectedVersion();

        /// <summary>
        /// Executes the uninstallation of the installed product components in the order based on component type and dependency List.
        /// </summary>
        /// <param name="ignoreCleanUpInstallerComponents">
        /// If this flag is set, the auxiliary installers will not be cleaned up.
        /// </param>
        void ExecuteComponents(bool ignoreCleanUpInstallerComponents = false, bool uninstalProduct = false);

        /// <summary>
        /// Replaces the product version labelled oldProductLabel with the one labelled
        /// newProductLabel. installNewComponents says whether components new to that version are
        /// installed as part of the switch. The facade exposes the same operation with the flag
        /// named installNewVersion.
        /// </summary>
        void ReplaceVersion(string oldProductLabel, string newProductLabel, bool installNewComponents);

        #endregion Product Methods

        #region Selection Methods

        /// <summary>
        /// Invoke this method when a user selects a set from the available set list.
        /// Components will be updated accordingly.
        /// </summary>
        /// <param name="setName">The selected set name</param>
        void SelectSetForInstallation(string setName);

        /// <summary>
        /// Invoke this method when a user selects a set from the available set list.
        /// Components will be updated accordingly.
        /// </summary>
        /// <param name="setName">The selected set name</param>
        void SelectSetForUninstallation(string setName);

        /// <summary>
        /// Invoke this method when a user unselects an already selected set from the available set list.
        /// Components will be updated accordingly.
        /// </summary>
        /// <param name="setName">The unselected set name.</param>
        void UnselectSet(string setName);

        /// <summary>
        /// Invoke this method when a user selects a component from the list of available components.
        /// A new instance of the selected component is added to the list of components to be installed.
        /// </summary>
        /// <param name="productLabel">The label of selected product.</param>
        /// <param name="componentLabel">The ID of the selected component.</param>
        /// <param name="useLatestVersionComponents">
        /// True: Select all the components required for reaching the latest version of the component. <see cref="ComponentInfo.MinimumRequiredComponent"/>
        /// False: Select only the selected version of the components and its dependencies.
        /// </param>
        void SelectComponent(string productLabel, string componentLabel, bool useLatestVersionComponents);

        /// <summary>
        /// Invoke this method when a user unselects a component from the list of available components.
        /// The component is removed from the list of components to be installed.
        /// </summary>
        /// <param name="productLabel">The label of selected product.</param>
        /// <param name="componentLabel">The label of the unselected component.</param>
        void UnselectComponent(string productLabel, string componentLabel);

        /// <summary>
        /// Clean up the selected components (installing and uninstalling) that are not needed for the selected version.
        /// </summary>
        /// <param name="productLabel">The label of selected product.</param>
        void CleanUpSelection(string productLabel);

        /// <summary>
        /// Invoke this method when user selected version is different from the installed version of particular components.
        /// This will add the latest components in the install list and remove the components from the uninstall list.
        /// </summary>
        /// <param name="productLabel">Selected product.</param>
        /// <param name="componentNames">List of component labels.</param>
        /// <param name="sortType">Type of component to search (Name or Label).</param>
        void SelectLatestComponents(string productLabel, List<string> componentNames, SortType sortType);

        /// <summary>
        /// Removes the latest components from the install list and add the components need to uninstall.
        /// </summary>
        /// <param name="productLabel">Selected product.</param>
        /// <param name="components">List of components.</param>
        /// <param name="sortType">Type of component to search</param>
        void UnselectLatestComponents(string productLabel, IEnumerable<string> components, SortType sortType);

        /// <summary>
        /// Selects the installed components which have dependencies for the product.
        /// </summary>
        /// <param name="productLabel">Label of the product.</param>
        void AutoSelectInstalledComponentsDependencies(string productLabel);

        /// <summary>
        /// The function extracts a Seco to a directory.
        /// </summary>
        /// <param name="componentPath">The full path which will be extract.</param>
        /// <param name="destinationPath">The full path for extraction.</param>
        /// <returns>Extracted file path or string.EMPTY if extraction is failed.</returns>
        string ExtractAddOnReleaseNote(string componentPath, string destinationPath);

        #endregion Selection Methods

        #region Component Methods

        /// <summary>
        /// Adds the local offer code component to the customer component selection.
        /// </summary>
        IReadOnlyCollection<ComponentInfo> AddLocalOfferCode(string code);

        /// <summary>
        /// Retrieves the pending action components (manifests) for resume methods.
        /// </summary>
        /// <returns>Returns a IReadOnlyCollection of ComponentPendingAction</returns>
        IReadOnlyCollection<ComponentPendingAction> GetPendingComponentList();

        /// <summary>
        /// Invoked by the UI when a selection of pending actions needs to be made.
        /// </summary>
        /// <returns>Returns the product label for which the last pending actions (users perfomed)</returns>
        string SelectPendingActions();

        /// <summary>
        /// Downloads the given compoent from the selected source to the given destinationfolder.
        /// </summary>
        /// <param name="component">Component to download.</param>
        /// <param name="componentIndex">Current component number</param>
        /// <param name="totalComponentsTowDownload">Total number of components to download.</param>
        /// <param name="destinationFolder">Folder where the seco will be downloaded.</param>
        /// <returns>ComponentFileResponse <see cref="ComponentFileResponse"/>.</returns>
        ComponentFileResponse DownloadComponent(ComponentInfo component, int componentIndex, int totalComponentsTowDownload, string destinationFolder);

        /// <summary>
        /// Imports the component file at componentPath. The flag concerns the minimum product
        /// requirement check. The facade's ImportExternalComponent takes the same two arguments but
        /// returns a string instead of a Result.
        /// </summary>
        Result ImportExternalComponent(string componentPath, bool checkIfMinProductRequirementFullFilledOrNot);

        /// <summary>
        /// Takes the add-on label. GetAddOnReleaseNotesPath is keyed by add-on name instead, so the
        /// two strings are not interchangeable. The facade's GetAddOnLabel converts a name to a
        /// label.
        /// </summary>
        bool DownloadAddOnReleaseNotes(string addOnLabel);

        /// <summary>
        /// Checks if an add-on (Seco or CDS package) can be deleted or not
        /// </summary>
        /// <param name="componentLabel">The label of the add-on to check</param>
        /// <returns>True if the add-on can be deleted, False otherwise</returns>
        public bool IsAddOnDeletionPossible(string componentLabel);

        /// <summary>
        /// Deletes the given add-on
        /// </summary>
        /// <param name="addOnLabel">The label of the add-on to delete</param>
        public void DeleteAddOn(string addOnLabel);

        #endregion Component Methods

        #region CDS Package Methods

        /// <summary>
        /// Checks if the given CDS package is imported for the given product.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <returns>True if the CDS package is imported, otherwise false.</returns>
        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel);

        /// <summary>
        /// Checks if the CDS package is installed for the given product
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <returns>True if the CDS package is installed, otherwise false.</returns>
        public bool IsCdsPackageForProductInstalled(string cdsPackageLabel, string productLabel);

        /// <summary>
        /// Retrieves all CDS packages for the given product.
        /// </summary>
        /// <param name="productLabel">The label of the product.</param>
        /// <returns>List of all CDS packages imported for the given product.</returns>
        public List<CDSPackageManifest> GetAllCdsPackagesForProduct(string productLabel);

        /// <summary>
        /// Imports a CDS package to the CDS package repository and adds it to the database.
        /// </summary>
        /// <param name="packagePath">The path to the package to import.</param>
        /// <param name="productName">The name of the product.</param>
        /// <param name="productVersion">The version of the product.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <returns>The CDS package manifest for the imported package.</returns>
        public CDSPackageManifest ImportCdsPackage(string packagePath, string productName, Version productVersion, string productLabel);

        /// <summary>
        /// Removes the given CDS package from the database.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel);

        /// <summary>
        /// Installs the CDS package for the given product.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productName">The name of the product.</param>
        /// <param name="productVersion">The version of the product.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <param name="supportedLanguageCodes">The language codes for which the build can be installed.</param>
        /// <returns>True, if the installation was successful otherwise false.</returns>
        public bool InstallCdsPackage(string cdsPackageLabel, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes);

        /// <summary>
        /// Installs the CDS package for the selected product.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        public void InstallCdsPackageForSelectedProduct(string cdsPackageLabel);

        /// <summary>
        /// Uninstalls the given CDS package from the given product.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productName">The name of the product.</param>
        /// <param name="productVersion">The version of the product.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <param name="supportedLanguageCodes">The language codes for which the build can be uninstalled.</param>
        /// <returns>True, if the uninstallation was successful otherwise false.</returns>
        public bool UninstallCdsPackage(string cdsPackageLabel, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes);

        /// <summary>
        /// Uninstalls the given CDS packages for the selected product.
        /// </summary>
        /// <param name="cdsPackagesToUninstall">The IDs of the CDS packages to uninstall.</param>
        public void UninstallCdsPackagesFromSelectedProduct(IReadOnlyCollection<string> cdsPackagesToUninstall);

        /// <summary>
        /// Imports and installs a CDS package for the given product.
        /// </summary>
        /// <param name="packagePath">The path to the package.</param>
        /// <param name="productName">The name of the product.</param>
        /// <param name="productVersion">The version of the product.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <param name="supportedLanguageCodes">The language codes for which the build can be installed.</param>
        /// <returns>True, if the import and installtion was successful otherwise false.</returns>
        public bool ImportAndInstallCdsPackage(string packagePath, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes);

        /// <summary>
        /// Extracts the given CDS package which is part of the CDS package repository to the installer's Temp directory and returns the path to the destination directory.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <returns>Path to the destination directory.</returns>
        public string ExtractCdsPackageFromPackageRepositoryToTempDirectory(string cdsPackageLabel);

        #endregion CDS Package Methods

        #region Public methods

        /// <summary>
        /// Batch form of DownloadComponent. The single-item call also takes the component's
        /// position and the total count for progress reporting. Here both come from the list
        /// itself.
        /// </summary>
        void DownloadComponents(List<ComponentInfo> componentsToDownload, string destinationFolder);

        /// <summary>
        /// Informs the caller if the current action has been cancelled.
        /// </summary>
        /// <returns>True if the current action is cancelled. False otherwise.</returns>
        bool IsActionCancelled();

        /// <summary>
        /// Cancel current executing component, either downloading, installing or uninstalling.
        /// </summary>
        void CancelInstallerAction();

        /// <summary>
        /// Pause current executing component, either downloading, installing or uninstalling.
        /// </summary>
        void PauseCurrentAction();

        /// <summary>
        /// Resumes current executing component, either downloading, installing or uninstalling.
        /// </summary>
        void ResumeCurrentAction();

        /// <summary>
        /// Checks (for the Install/Uninstall/New Components) to see if either the selected version is x86 and also contains an x64 component,
        /// or if the seleced version is x64 and contains at least one x86 component. Returns the ids of all mismatched components.
        /// </summary>
        /// <returns>List of architecture mismatched components</returns>
        public List<string> CheckArchitectureOfSelectedComponents();

        /// <summary>
        /// Compares two product configurations and yields ComponentInfo objects. The facade's
        /// GetNewComponentNames takes only the old version label and returns names.
        /// </summary>
        List<ComponentInfo> GetNewComponents(InstallerProductConfiguration oldVersion, InstallerProductConfiguration newVersion);

        /// <summary>
        /// The method is called by Setup UI to get the useful information (like size of the components to be downloaded, installed etc.)
        /// </summary>
        /// <returns>RequiredSpaceResponse type instance.</returns>
        public RequiredSpaceResponse GetRequiredSpace();

        /// <summary>
        /// Help file space is kept apart from GetRequiredSpace and returned as a double. The secos
        /// total in IDiskSpaceService is a long.
        /// </summary>
        double GetRequiredSpaceForHelpFiles();

        /// <summary>
        /// The method is called by Setup UI to get all the valid drives.
        /// </summary>
        /// <returns>IReadOnlyCollection containing valid drives.</returns>
        public IReadOnlyCollection<string> GetAvailableDrives();

        /// <summary>
        /// Returns a string, not a bool, despite the Is prefix. The facade exposes the same member
        /// with the same return type.
        /// </summary>
        string IsVijeoUpdated();

        /// <summary>
        /// Retrieves the selected source components, which needs DotNet 3.5 framework.
        /// </summary>
        /// <returns>List of secoManifests needs DotNet 3.5 framework</returns>
        public List<ComponentInfo> GetSelectedComponentsWhichNeedDotNet35();

        /// <summary>
        /// Looks up by add-on name, not label. See SortType for the difference between the two.
        /// </summary>
        string GetAddOnReleaseNotesPath(string addOnName);

        #endregion Public methods

        #region Event methods

        /// <summary>
        /// Same parameters as the facade's ExportComponentsToJson: product label, version and build
        /// as named in the internal seco manifest, plus the target path. Returns true when the
        /// export succeeds.
        /// </summary>
        public bool ExportComponentsToJsonInternal(string productId, string productVersion, string productBuild, string pathToExport);

        /// <summary>
        /// Reads the status stored in the JSON file at pathToJson and acts on it.
        /// explicitSelectedBuild corresponds to the facade's build argument, which names the
        /// product build contained in the JSON.
        /// </summary>
        public void ImportComponentsFromJsonInternal(string pathToJson, string explicitSelectedBuild);

        /// <summary>
        /// Handlers to handle the events triggered from the Installer Setup UI.
        /// </summary>
        void InstallUninstallHandlerRebootRequiredEvent(object sender, RebootRequiredEventArgs rebootRequiredEventArgs);

        /// <summary>
        /// Its signature matches EventHandler&lt;InstallerProgressEventArgs&gt;. It can therefore
        /// be attached to any progress event of that type, such as
        /// IExtractorService.ExtractionProgressEvent.
        /// </summary>
        void InstallUninstallProgressEvent(object sender, InstallerProgressEventArgs installerProgressEventArgs);

        /// <summary>
        /// Matches EventHandler&lt;InstallerActionEventArgs&gt;, the type of both
        /// InstallActionStartEvent and DownloadActionStartEvent.
        /// </summary>
        void InstallUninstallHandlerInstallActionStartEvent(object sender, InstallerActionEventArgs eventArgs);

        /// <summary>
        /// Matches EventHandler&lt;WrongChecksumOrSignatureEventArgs&gt; and returns nothing.
        /// RaiseWrongChecksumOrSignatureEvent takes the same arguments but returns a bool.
        /// </summary>
        void WrongChecksumOrSignatureEventMethod(object sender, WrongChecksumOrSignatureEventArgs eventArgs);

        /// <summary>
        /// Raises ExecutionStartedEvent, which is a plain EventHandler and so carries no data.
        /// </summary>
        void RaiseExecutionStartedEvent();

        /// <summary>
        /// Raises ExecutionCompletedEvent. Its ActionCompletedEventArgs is the only place where
        /// actionSuccessful reaches subscribers.
        /// </summary>
        void RaiseExecutionCompletedEvent(bool actionSuccessful);

        /// <summary>
        /// Invoked whenever the checksum or the signature is wrong.
        /// </summary>
        /// <param name="wrongChecksumOrSignatureEventArgs"></param>
        bool RaiseWrongChecksumOrSignatureEvent(object sender, WrongChecksumOrSignatureEventArgs wrongChecksumOrSignatureEventArgs);

        #endregion Event methods

    }
}
