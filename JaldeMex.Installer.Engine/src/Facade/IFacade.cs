using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Engine.OnlineHelp;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Facade
{
    /// <summary>
    /// This interface defines the accessible members of the Facade
    /// </summary>
    public interface IFacade : IDisposable
    {
        #region Events

        /// <summary>
        /// Triggered when the installer starts an installation action
        /// </summary>
        event EventHandler<ActionInformationEventArgs> InstallActionStartEvent;

        /// <summary>
        /// Triggered when the installer starts a download action
        /// </summary>
        event EventHandler<ActionInformationEventArgs> DownloadActionStartEvent;

        /// <summary>
        /// Triggered when a component requires a system reboot
        /// </summary>
        event EventHandler<EventArgs> RebootRequiredComponentEvent;

        /// <summary>
        /// Triggered when a MSI component is being installed
        /// </summary>
        event EventHandler<MsiProgressEventArgs> MsiInstallerProgressEvent;

        /// <summary>
        /// Triggered when the execution of selected components starts.
        /// </summary>
        event EventHandler<EventArgs> ExecutionStartedEvent;

        /// <summary>
        /// Triggered when the execution of the selected components ends.
        /// </summary>
        event EventHandler<ActionCompletedEventArgs> ExecutionCompletedEvent;

        /// <summary>
        /// Triggered during the installation of components and provides the information about the installation progress
        /// </summary>
        event EventHandler<InstallerProgressEventArgs> InstallerProgressEvent;

        /// <summary>
        /// Triggered when a component is being downloaded and provides the information about the download progress
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> DownloadManagerProgressEvent;

        /// <summary>
        /// Triggered when the checksum or the signature is wrong.
        /// </summary>
        event EventHandler<WrongChecksumOrSignatureEventArgs> WrongChecksumOrSignatureEvent;

        /// <summary>
        /// Triggered when the the help (standardization) is progressing. Includes install, uninstall, selection and deselection.
        /// </summary>
        event EventHandler<ProgressEventArgs> HelpProgressEvent;

        #endregion Events

        #region Install methods

        /// <summary>
        /// Method to self update installer.
        /// </summary>
        Task UpdateInstaller();

        /// <summary>
        /// Parameterless overload that checks the server of the current source. The overload taking
        /// relativePath checks a path relative to it.
        /// </summary>
        bool GetServerResponse();

        /// <summary>
        /// This method is to identify the Online source
        /// </summary>
        /// <returns>returns input source type(HTTP/HTTPS)</returns>
        bool GetServerResponse(string relativePath);

        /// <summary>
        /// Checks if the Architectue specified in the  InstallerProductInformationX86  is matching the product configuration files.
        /// </summary>
        /// <returns>True if the architecture of the Installer matches the Product configuration, except in case of X64
        /// on 32 bit platform where it returns False. NO search through any of the SECO manifests as this would
        /// negatively impact speed.</returns>
        bool IsComputerArchitectureSuitable();

        /// <summary>
        /// Returns a string, not a bool, despite the Is prefix.
        /// </summary>
        string IsVijeoUpdated();

        /// <summary>
        /// Returns a list of strings rather than a flag. UninstallProduct's removeSharedComponents
        /// decides whether shared components are removed regardless.
        /// </summary>
        List<string> IsSharedComponentSelectedForUninstallation(string productLabel);

        /// <summary>
        /// Checks (for the Install/Uninstall/New Components) to see if either the selected version is x86 and also contains an x64 component,
        /// or if the seleced version is x64 and contains at least one x86 component. Returns the ids of all mismatched components.
        /// </summary>
        /// <returns>List of architecture mismatched components</returns>
        public List<string> CheckArchitectureOfSelectedComponents();

        /// <summary>
        /// Retrieves the selected source components, which needs DotNet 3.5 framework.
        /// </summary>
        /// <returns>List of secoManifests needs DotNet 3.5 framework</returns>
        public List<string> GetSelectedComponentsWhichNeedDotNet35();

        /// <summary>
        /// Only the old version label is passed, and names rather than labels come back.
        /// IComponentService.GetNewComponents takes both configurations and returns ComponentInfo
        /// objects.
        /// </summary>
        public List<string> GetNewComponentNames(string oldVersionLabel);

        /// <summary>
        /// To update definitions of set selection for Install.
        /// </summary>
        /// <param name="setName">The set name</param>
        void SelectSetForInstallation(string setName);

        /// <summary>
        /// To update definitions of set selection for Uninstall.
        /// </summary>
        /// <param name="setName">The set name</param>
        void SelectSetForUninstallation(string setName);

        /// <summary>
        /// To update definitions of set for unselection.
        /// </summary>
        /// <param name="setName">The set name.</param>
        void UnselectSet(string setName);

        /// <summary>
        /// Returns the full breakdown. GetComponentsRequiredSpace returns a single long instead.
        /// </summary>
        RequiredSpaceResponse GetRequiredSpace();

        /// <summary>
        /// Cleans up the selection after uninstallation.
        /// </summary>
        void CleanUpSelection();

        /// <summary>
        /// Updates the install directory (x64), where the product will be installed.
        /// </summary>
        /// <param name="path">The local path selected for an x64 installation.</param>
        void UpdateInstallDirX64(string path);

        /// <summary>
        /// Updates the install directory (x86), where the product will be installed.
        /// </summary>
        /// <param name="path">The local path selected for an x86 installation.</param>
        void UpdateInstallDirX86(string path);

        /// <summary>
        /// Updates the installation drive for additional components
        /// </summary>
        void UpdateInstallationDriveAdditionalComponents(string drive);

        /// <summary>
        /// Returned read-only. The same call exists on IComponentService and IDiskSpaceService.
        /// </summary>
        IReadOnlyCollection<string> GetAvailableDrives();

        /// <summary>
        /// Updates the facade version information from installer database
        /// </summary>
        void UpdateProductAndVersionInformation();

        /// <summary>
        /// Sources as strings. GetSourceListTypeSource returns the Source objects themselves.
        /// </summary>
        List<string> GetSourceList();

        /// <summary>
        /// Returns the Source currently set by either SetSelectedSource overload.
        /// </summary>
        Source GetSelectedSource();

        /// <summary>
        /// The method is used to set source from user selection in case of offline source.
        /// </summary>
        /// <param name="sourceMode">The mode to set.</param>
        void SetSelectedSource(SourceMode sourceMode);

        /// <summary>
        /// Overload that takes a source path. The SourceMode overload chooses a mode for an offline
        /// source instead.
        /// </summary>
        void SetSelectedSource(string newSourcePath);

        /// <summary>
        /// The method is used to get the available source list.
        /// Will be used for set and restore by setup UI.
        /// </summary>
        /// <returns>List of type source <see cref="Source" />.</returns>
        List<Source> GetSourceListTypeSource();
        /// <summary>
        /// Takes the same product label as DownloadOrCopyReleaseNotes, which obtains the release
        /// notes.
        /// </summary>
        string GetReleaseNotesPath(string label);

        /// <summary>
        /// Downloads or copies the release notes for the selected product.
        /// </summary>
        /// <param name="label">The selected product label.</param>
        void DownloadOrCopyReleaseNotes(string label);

        /// <summary>
        /// Keyed by add-on name, not label. GetAddOnLabel converts a name to a label.
        /// </summary>
        string GetAddOnReleaseNotesPath(string addOnName);

        /// <summary>
        /// The function extracts a AddOn to a directory.
        /// </summary>
        /// <param name="addOnPath">The full path which will be extract.</param>
        /// <param name="destinationPath">The full path for extraction.</param>
        /// <returns>Extracted file path or string.EMPTY if extraction is failed.</returns>
        string ExtractAddOnReleaseNotesPath(string addOnPath, string destinationPath);

        /// <summary>
        /// The method is used to get the available product info.
        /// Used for set and restore by the Setup UI.
        /// </summary>
        /// <returns>List of productInfoDto <see cref="ProductInfoDto"/>.</returns>
        List<ProductInfoDto> GetAvailableProducts();

        /// <summary>
        /// The method is used to get the available installed product info.
        /// Used for set and restore by the Setup UI.
        /// </summary>
        /// <returns>List of productInfoDto <see cref="ProductInfoDto"/>.</returns>
        List<ProductInfoDto> GetInstalledProducts();

        /// <summary>
        /// Takes no product argument, unlike GetAvailableVersions, which is filtered by
        /// selectedProductId.
        /// </summary>
        List<VersionInfoDto> GetInstalledVersions();

        /// <summary>
        /// The method is used to get the available version info.
        /// Used for set and restore by the Setup UI.
        /// </summary>
        /// <returns>List of VersionInfoDto <see cref="VersionInfoDto"/>.</returns>
        List<VersionInfoDto> GetAvailableVersions(string selectedProductId);

        /// <summary>
        /// The method is used to get the available SECO components that are missing based on database status.
        /// Used for set and restore by the Setup UI.
        /// </summary>
        /// <returns>List of ComponentInfoDto <see cref="ComponentInfoDto"/>.</returns>
        List<ComponentInfoDto> GetAvailableComponents();

        /// <summary>
        /// Container add-ons found here expose their children through GetChildContainerComponents.
        /// </summary>
        List<ComponentInfoDto> GetAvailableAddOns();

        /// <summary>
        /// Takes the container's label and returns its children as DTOs.
        /// </summary>
        List<ComponentInfoDto> GetChildContainerComponents(string containerLabel);

        /// <summary>
        /// ExecutePendingActions resumes these for the selected product, and ClearPendingActions
        /// drops them all.
        /// </summary>
        List<ComponentPendingAction> GetPendingActions();

        /// <summary>
        /// Returned as a double, like HelpFilesSizeForDownload on IOnlineHelpService, which is in
        /// MB.
        /// </summary>
        double GetHelpFilesSizeForDownload();

        /// <summary>
        /// A double, unlike GetComponentsRequiredSpace, which returns a long.
        /// </summary>
        double GetSizeOfComponentsToProgress();

        /// <summary>
        /// Product specification files are stored per product via
        /// IDatabaseService.InsertProductSpecificationFiles.
        /// </summary>
        bool IsProductSpecificationFilesExists();

        /// <summary>
        /// Gets the names of the available sets for the current product and version.
        /// </summary>
        /// <returns>The name of the available sets.</returns>
        List<SetInfoDto> GetAvailableSets();

        /// <summary>
        /// The version is chosen by product label. GetSelectedVersion returns the choice as a
        /// VersionInfoDto.
        /// </summary>
        void SetSelectedVersion(string productLabel);

        /// <summary>
        /// Creates an offline medium on the destination folder: it will copy the engine base and
        /// all of the other folders needed to Install or Uninstall the product. If the folder need to be cleaned up,
        /// it will ask the user for permission to do so.
        /// </summary>
        /// <param name="selectedDestinationPath">The location where the offline medium will be copied to.</param>
        void CreateOfflineMedium(string selectedDestinationPath, bool cleanUpDestinationFolder);

        /// <summary>
        /// Asks whether destinationFolder already holds an offline medium left incomplete for the
        /// given label.
        /// </summary>
        bool IsPartiallyCreatedOfflineMediumExisting(string destinationFolder, string label);

        /// <summary>
        /// The function checks whether the downloaded (external) productVersions.xml is valid.
        /// </summary>
        /// <param name="productListPath">Path to the productVersions.xml.</param>
        /// <returns>True if valid, otherwise false</returns>
        bool IsProductListAndProductVersionListChecksumValid(string productListPath);

        /// <summary>
        /// Fetches the presence of ProductVersion.xml.md5 file.
        /// </summary>
        /// <param name="filePath">Path of the file to be fetched.</param>
        /// <returns>True when file exists.</returns>
        bool ChecksumFileExists(string filePath);

        #endregion Install methods

        #region Uninstall Methods

        /// <summary>
        /// Installs the selected product in full mode.
        /// </summary>
        void InstallFullProduct();

        /// <summary>
        /// Uninstalls the selected product in full mode.
        /// </summary>
        /// <param name="productLabel">The product label.</param>
        /// <param name="removeSharedComponents">Whether to remove shared components or not.</param>
        void UninstallProduct(string productLabel, bool removeSharedComponents);

        /// <summary>
        /// sortTypeDto says whether the entries of uniqueComponents are names or labels, as in
        /// UninstallComponents.
        /// </summary>
        void InstallLatestComponents(string productLabel, List<string> uniqueComponents, SortTypeDto sortTypeDto);

        /// <summary>
        /// Uninstall Components
        /// </summary>
        /// <param name="productLabel">The label of selected product.</param>
        /// <param name="uniqueComponents">The labels/names of components</param>
        /// <param name="sortTypeDto">Indicate uniqueComponents is Label/Name</param>
        void UninstallComponents(string productLabel, List<string> uniqueComponents, SortTypeDto sortTypeDto);


        #endregion

        #region OfferCode Methods

        /// <summary>
        /// Validates the local offer code, on successs, record the local offer code in the database.
        /// </summary>
        /// <param name="code">The code to validate.</param>
        /// <returns>True if the code is valid, False otherwise.</returns>
        bool ValidateLocalOfferCode(string code);

        /// <summary>
        /// Returns the components that the code adds to the selection, as DTOs.
        /// </summary>
        List<ComponentInfoDto> AddLocalOfferCode(string code);

        /// <summary>
        /// Takes the code itself. IsLocalOfferIdUnlocked asks by id instead.
        /// </summary>
        void DeleteLocalOfferCode(string code);

        /// <summary>
        /// ValidateLocalOfferCode already records a valid code, so this stores a code without
        /// validating it.
        /// </summary>
        void SaveLocalOfferCode(string code);

        #endregion OfferCode Methods

        #region Offline Medium Methods

        /// <summary>
        /// Keyed by label, like the other product-level calls of this facade.
        /// </summary>
        void InsertProductInfoIntoDb(string label);

        /// <summary>
        /// Method to import seco package to repository, if no major issues.
        /// </summary>
        /// <param name="isRequirementFullFilled">Indicates min product requirement is successfully check or not</param>
        string ImportExternalComponent(string componentPath, bool isRequirementFullFilled);

        /// <summary>
        /// Takes an add-on label. GetAddOnReleaseNotesPath takes a name.
        /// </summary>
        bool DownloadAddOnReleaseNotes(string addOnLabel);

        #endregion

        #region Execute Methods

        /// <summary>
        /// Resumes/Executes pending actions for selected product if there is any.
        /// </summary>
        void ExecutePendingActions();

        /// <summary>
        /// Executes the selected action (Download, Repair, Install or Uninstall) for the selected components in the specified sequence.
        /// The components are defined in the product configuration file, which is defined by the user interface.
        /// </summary>
        void ExecuteComponents();

        /// <summary>
        /// This function is called when user selected version is different from installed version of Base Selection.
        /// </summary>
        void ReplaceVersion(string oldProductLabel, string newProductLabel, bool installNewVersion);

        /// <summary>
        /// Removes all pending actions stored in the database.
        /// </summary>
        void ClearPendingActions();

        /// <summary>
        /// The minimum version arrives as a string rather than a Version.
        /// </summary>
        bool IsProductMinRequirementFullFilled(string meiMinimumInstalledVersion);

        /// <summary>
        /// Returns the product set by SetSelectedProduct as a DTO.
        /// </summary>
        ProductInfoDto GetSelectedProduct();
        /// <summary>
        /// Selects by productId. GetSelectedProduct reads the choice back.
        /// </summary>
        void SetSelectedProduct(string productId);

        /// <summary>
        /// Reflects the last SetSelectedVersion call.
        /// </summary>
        VersionInfoDto GetSelectedVersion();

        /// <summary>
        /// Install languages are passed as a list. Uninstall languages go through
        /// UpdateLanguagesForUninstallation as a single string.
        /// </summary>
        void UpdateInstallLanguageList(List<string> languages);

        /// <summary>
        /// Checks the currently selected source only. Change it first with SetSelectedSource if
        /// needed.
        /// </summary>
        bool CheckVersionAvailabilityAtSelectedSource();

        /// <summary>
        /// Takes one language, unlike UpdateInstallLanguageList.
        /// </summary>
        void UpdateDefaultLanguage(string language);

        /// <summary>
        /// Languages come as one string, as in IDatabaseService.UpdateProductLanguages.
        /// </summary>
        void UpdateLanguagesForUninstallation(string languagesForUninstallation);

        /// <summary>
        /// Parent add-ons only. Their children come from GetChildContainerComponents.
        /// </summary>
        List<ComponentInfoDto> GetParentAddOns();

        /// <summary>
        /// Delete the add-on 
        /// </summary>
        void DeleteAddOn(string addOnLabel);

        /// <summary>
        /// sortType says whether addOn is given as a name or a label.
        /// </summary>
        string GetAddOnLabel(string addOn, SortTypeDto sortType);

        /// <summary>
        /// Returns the result used when no choice is made for the given messageBoxOption.
        /// </summary>
        MessageBoxResult GetDefaultMessageBoxResult(MessageBoxOption messageBoxOption);

        /// <summary>
        /// A single long total. GetRequiredSpace returns the full response.
        /// </summary>
        long GetComponentsRequiredSpace();

        /// <summary>
        /// Product-scoped, like SelectComponent and UnselectComponent.
        /// </summary>
        void AutoSelectInstalledComponentsDependencies(string productLabel);

        /// <summary>
        /// When useLatestVersionComponents is true, every component needed to reach the latest
        /// version is selected. When false, only the chosen version and its dependencies are
        /// selected.
        /// </summary>
        void SelectComponent(string productLabel, string componentLabel, bool useLatestVersionComponents);

        /// <summary>
        /// Removes the component from the install selection for productLabel.
        /// </summary>
        void UnselectComponent(string productLabel, string componentLabel);

        /// <summary>
        /// Takes an id, not a code, and answers true when the id belongs to a verified local offer
        /// code.
        /// </summary>
        bool IsLocalOfferIdUnlocked(string localOfferCode);

        /// <summary>
        /// Same list the database service keeps for local offer codes.
        /// </summary>
        IEnumerable<string> GetLocalOfferCodes();

        /// <summary>
        /// Pauses the current execution
        /// </summary>
        void PauseCurrentAction();

        /// <summary>
        /// Separate from PauseCurrentAction. Pair it with ResumeDownloadChannel.
        /// </summary>
        void StopDownloadChannel();

        /// <summary>
        /// Counterpart of StopDownloadChannel.
        /// </summary>
        void ResumeDownloadChannel();

        /// <summary>
        /// Resumes the current execution.
        /// </summary>
        void ResumeCurrentAction();

        /// <summary>
        /// Cancels the current download process of any installer action.
        /// </summary>
        void CancelCurrentDownloadProcess();

        /// <summary>
        /// The download service's reset downloads the required manifests again but leaves the
        /// Repository and packages directories in place.
        /// </summary>
        void ResetCancellationStatus();

        /// <summary>
        /// Cancels the current installer action.
        /// </summary>
        void CancelInstallerAction();

        /// <summary>
        /// Asks whether an execution may start. IsExecutionRunning asks whether one is under way.
        /// </summary>
        bool IsExecutionPossible();

        /// <summary>
        /// Checks if an add-on can be deleted or not.
        /// </summary>
        /// <param name="componentLabel">The label of the add-on to check.</param>
        /// <returns>True if the add-on can be deleted, False otherwise.</returns>
        bool IsAddOnDeletionPossible(string componentLabel);

        /// <summary>
        /// Takes no product label. IOnlineHelpService.UpdateHelpDownloadPath also takes one.
        /// </summary>
        void UpdateHelpDownloadPath(string newPath);

        /// <summary>
        /// Reads back the path set by UpdateHelpDownloadPath.
        /// </summary>
        string GetHelpDownloadPath();

        /// <summary>
        /// The online help service may return null when no help process is active, so check the
        /// result before use.
        /// </summary>
        IHelpStandardization GetHelpStandardizationInstance();

        /// <summary>
        /// Stored in IOnlineHelpService.IncludeHelpFilesOfflineMediumCreation.
        /// </summary>
        void SetIncludeHelpFilesOfflineMediumCreation(bool value);

        /// <summary>
        /// Languages available for help installation, as plain strings.
        /// </summary>
        List<string> GetAvailableHelpLanguages();

        /// <summary>
        /// Languages whose help is already installed.
        /// </summary>
        List<string> GetInstalledHelpLanguages();

        /// <summary>
        /// Stored in IOnlineHelpService.SelectedLanguagesForInstallation.
        /// </summary>
        void SetSelectedHelpLanguagesForInstallation(IEnumerable<string> selectedLanguagesList);

        /// <summary>
        /// Stored in IOnlineHelpService.SelectedLanguagesForUninstallation.
        /// </summary>
        void SetSelectedHelpLanguagesForUninstallation(IEnumerable<string> selectedLanguagesList);

        /// <summary>
        /// The version is returned as a string.
        /// </summary>
        string GetMeiInstalledVersion();

        /// <summary>
        /// Path for the selected product's advertisement data, one folder per advertisement.
        /// </summary>
        string GetAdvertisementVersionSpecificDataPath();

        /// <summary>
        /// Asynchronous, so await the returned Task before reading the advertisement path.
        /// </summary>
        Task DownloadOrCopyAdvertisement();

        /// <summary>
        /// Writes the collected log files as one zip at zipFilePath.
        /// </summary>
        void CollectZipAndSaveLogFiles(string zipFilePath);

        /// <summary>
        /// Set download path and parallel extraction mode settings in Installer.exe.config file.
        /// </summary>
        /// <param name="newDownloadPath">The path to set which will be used to download components.</param>
        /// <param name="enableParallelExtractionMode">True if parallel extraction is enabled. False otherwise.</param>
        /// <returns>True if the settings are successfully saved. False otherwise.</returns>
        bool SetDownloadPathAndExtractionInParallelSettings(string newDownloadPath, bool enableParallelExtractionMode);

        /// <summary>
        /// Reads back the download path written by SetDownloadPathAndExtractionInParallelSettings.
        /// </summary>
        string GetDownloadPathSetting();

        /// <summary>
        /// Reads back the parallel extraction flag written by the same setter.
        /// </summary>
        bool GetParallelExtractionModeEnabledSetting();

        /// <summary>
        /// IComponentService.RepairSelectedVersion covers the case where the selected location has
        /// changed.
        /// </summary>
        void RepairInstallation();

        /// <summary>
        /// Feeds IComponentService.UpdateLanguages. It defaults to false when no argument is given.
        /// </summary>
        void UpdateLanguages(bool updateLanguages = false);

        /// <summary>
        /// True while an execution is under way. Compare IsExecutionPossible.
        /// </summary>
        bool IsExecutionRunning();

        #endregion

        #region CDS Package Methods

        /// <summary>
        /// Checks if the given component is a CDS package.
        /// </summary>
        /// <param name="componentLabel">The label of the component.</param>
        /// <returns>True if the component is a CDS package, otherwise false.</returns>
        public bool IsComponentCdsPackage(string componentLabel);

        /// <summary>
        /// Checks if the component is installed for the selected product.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <returns>True if the CDS package is installed, otherwise false.</returns>
        public bool IsCdsPackageForSelectedProductInstalled(string cdsPackageLabel);

        /// <summary>
        /// Checks if the given CDS package is imported for the given product.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <returns>True if the CDS package is imported, otherwise false.</returns>
        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel);

        /// <summary>
        /// Retrieves all CDS packages for the selected product.
        /// </summary>
        /// <returns>List of all CDS packages imported for the selected product.</returns>
        public List<ComponentInfoDto> GetCdsPackagesForSelectedProduct();

        /// <summary>
        /// Imports and stores the given CDS package in the installers CDS repository and database.
        /// </summary>
        /// <param name="packagePath">The path to the package to import.</param>
        /// <param name="productName">The name of the product.</param>
        /// <param name="productVersion">The version of the product.</param>
        /// <param name="productLabel">The label of the product.</param>
        public void ImportCdsPackage(string packagePath, string productName, Version productVersion, string productLabel);

        /// <summary>
        /// Imports and stores the given CDS package for the given product in the installers CDS repository ann database.
        /// </summary>
        /// <param name="packagePath">The path to the package to import.</param>
        public void ImportCdsPackageForSelectedProduct(string packagePath);

        /// <summary>
        /// Removes the given CDS package from the database.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel);

        /// <summary>
        /// Removes the given CDS package for the selected product from the database.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        public void RemoveCdsPackageFromSelectedProduct(string cdsPackageLabel);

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
        /// Uninstalls the given multiple CDS packages for the selected product.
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
        /// <returns>True, if the import and installation was successful otherwise false.</returns>
        public bool ImportAndInstallCdsPackage(string packagePath, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes);

        /// <summary>
        /// Extracts the given CDS package which is part of the CDS package repository to the installer's Temp directory and returns the path to the destination directory.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <returns>Path to the destination directory.</returns>
        public string ExtractCdsPackageFromPackageRepositoryToTempDirectory(string cdsPackageLabel);

        #endregion CDS Package Methods

        /// <summary>
        /// Export component details to JSON.
        /// </summary>
        /// <param name="productId">Product label, which is the name of the product in the internal seco manifest.</param>
        /// <param name="productVersion">Product version, which is the name of the product version in the internal seco manifest.</param>
        /// <param name="productBuild">Product build, which is the name of the product build in the internal seco manifest</param>
        /// <param name="pathToExport">Path to export the JSON.</param>
        /// <returns>True if the JSON export is successful, otherwise false.</returns>
        public bool ExportComponentsToJson(string productId, string productVersion, string productBuild, string pathToExport);

        /// <summary>
        /// Imports the status stored in the given JSON file and performs the installations/uninstallations based on the stored status.
        /// </summary>
        /// <param name="pathToJson">The path to the JSON file.</param>
        /// <param name="build">The product build contained in the JSON.</param>
        public void ImportComponentsFromJson(string pathToJson, string build);

        /// <summary>
        /// Export installer sumarry log from database
        /// </summary>
        /// <param name="path">Export path.</param>
        /// <param name="fileContent">Content to export.</param>
        public void ExportLogFileForDigitalSignature(string path, string fileContent);
    }
}
