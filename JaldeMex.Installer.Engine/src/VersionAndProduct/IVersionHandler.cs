using System;
using System.Collections.Generic;
using System.IO;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.VersionAndProduct
{
    /// <summary>
    /// Provides methods and data structures to perform the version/product
    /// selection operations
    /// </summary>
    public interface IVersionHandler : IDisposable
    {
        /// <summary>
        /// Part of ui and logic communication by events
        /// </summary>
        void UpdateVersionHandler();

        /// <summary>
        /// Part of ui and logic communication by events
        /// </summary>
        void UpdateProductAndVersionInformation();

        /// <summary>
        /// Insert all the new data to the DB (e.g. new product or new version)
        /// </summary>
        void InsertSelectedVersionInfoIntoDb();

        /// <summary>
        /// By the given path select the source location
        /// </summary>
        /// <param name="newSourceLocalPath"></param>
        void SetSelectedSource(string newSourceLocalPath);

        /// <summary>
        /// By the the given source mode select the source
        /// </summary>
        /// <param name="sourceMode"></param>
        void SetSelectedSource(SourceMode sourceMode);

        /// <summary>
        /// Select the product by the given product id
        /// </summary>
        /// <param name="productId"></param>
        void SetSelectedProduct(string productId);

        /// <summary>
        /// Select the version by the given label
        /// </summary>
        /// <param name="label"></param>
        void SetSelectedVersion(string label);

        /// <summary>
        /// Get the release notes path by the given product label
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        string GetReleaseNotesPath(string label);

        /// <summary>
        /// Reset the actions for all the components that are in selected product by the given
        /// product label
        /// </summary>
        /// <param name="productLabel"></param>
        void ResetComponentActions(string productLabel);

        /// <summary>
        /// Check if product minimum requirement is full filled by the given
        /// product version
        /// </summary>
        /// <param name="requiredProductVersion"></param>
        /// <returns></returns>
        bool IsProductMinRequirementFullFilled(string requiredProductVersion);

        /// <summary>
        /// Check if the component minimum requirement is full filled
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        Result IsMinimumRequirementFullFilled(ComponentInfo component);

        /// <summary>
        /// Check how ready is the product installed on the users computer from the
        /// given version (not overall readiness from all the versions)
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        InstallationStatus GetProductInstallationStatus(InstallerProductConfiguration version);

        /// <summary>
        /// Check if shared component v SelectedProduct is selected for uninstallation
        /// </summary>
        /// <param name="productLabel"></param>
        /// <returns>
        /// List of products that are using that shared component.
        /// If empty - shared component is not used by any other product.
        /// </returns>
        List<string> IsSharedComponentSelectedForUninstallation(string productLabel);

        /// <summary>
        /// Write information about the version/product that is currently installing
        /// </summary>
        void WriteVersionInstallationInformationForSesu();

        /// <summary>
        /// Check if selected product is valid for the imported component
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        bool IsSelectedProductValidForImportedComponent(ComponentInfo component);

        /// <summary>
        /// Check is the computer architecture are valid for the installation
        /// </summary>
        /// <param name="componentList"></param>
        /// <param name="is64BitOperatingSystem"></param>
        /// <returns></returns>
        bool IsComputerArchitectureSuitable(List<ComponentInfo> componentList, bool is64BitOperatingSystem);

        /// <summary>
        /// Install x64 "drive" + "path"
        /// </summary>
        void UpdateInstallDirX64(string newPath);

        /// <summary>
        /// Install x86 "drive" + "path"
        /// </summary>
        void UpdateInstallDirX86(string newPath);

        /// <summary>
        /// Add the installation directory to all the additional components
        /// that requires drive letter
        /// </summary>
        /// <param name="drive"></param>
        /// <param name="availableDrives"></param>
        void UpdateInstallationDriveAdditionalComponents(string drive, DriveInfo[] availableDrives);

        /// <summary>
        /// Get the list of components that need to be uninstalled for the selected product
        /// </summary>
        /// <param name="productLabel"></param>
        /// <param name="includeSharedComponents"></param>
        /// <returns></returns>
        List<ComponentInfo> GetListOfUninstallableComponents(string productLabel, bool includeSharedComponents);

        /// <summary>
        /// Update the languages to install list in the version configuration
        /// </summary>
        /// <param name="languagesToInstall">List of languages to install</param>
        void UpdateInstallLanguageList(IReadOnlyCollection<string> languagesToInstall);

        /// <summary>
        /// Checks if the selected version availability at the source,
        /// change the version status if needed 
        /// </summary>
        /// <returns>Returns whether the check succeeded</returns>
        bool CheckVersionAvailabilityAtSelectedSource();

        /// <summary>
        /// Update the installation readiness of the sets from the given version
        /// </summary>
        /// <param name="version"></param>
        void UpdateSetsStatus(InstallerProductConfiguration version);

        /// <summary>
        /// Check if the component unable to uninstall
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        bool IsComponentUnableToUninstall(ComponentInfo component);

        /// <summary>
        /// Get the uninstallation list for the selected product
        /// </summary>
        /// <param name="existedProductLabel"></param>
        /// <param name="unInstallableComponents"></param>
        /// <returns></returns>
        List<ComponentInfo> GetUninstallationList(string existedProductLabel, List<ComponentInfo> unInstallableComponents);

        /// <summary>
        /// Start downloading all the release notes that are associated with the product label
        /// </summary>
        /// <param name="label"></param>
        void DownloadOrCopyReleaseNotes(string label);

        #region Properties

        /// <summary>
        /// Hold all the available versions from the <see cref="AvailableProducts"/>
        /// Each selection or update of availables products will also update this
        /// property
        /// </summary>
        List<InstallerProductConfiguration> AvailableVersions { get; }

        /// <summary>
        /// Get the selected version, the selected version is part of the <see cref="AvailableVersions"/>
        /// </summary>
        InstallerProductConfiguration SelectedVersion { get; }

        /// <summary>
        /// Get the selected product, the selected product is part of the <see cref="AvailableProducts"/>
        /// </summary>
        ProductInfo SelectedProduct { get; }

        /// <summary>
        /// Get all available products from the products source (manifest or from already installed products)
        /// </summary>
        List<ProductInfo> AvailableProducts { get; }

        /// <summary>
        /// Hold information about all the installed versions from the computer
        /// Will be refreshed each selection product or update of availables products will also update
        /// </summary>
        List<InstallerProductConfiguration> InstalledVersions { get; }

        /// <summary>
        /// Hold information about all the installed products from the computer
        /// </summary>
        List<ProductInfo> InstalledProducts { get; }

        /// <summary>
        /// Get the current selected source
        /// </summary>
        Source SelectedSource { get; }

        /// <summary>
        /// Get available sources
        /// </summary>
        List<Source> SourceList { get; }

        #endregion
    }
}
