using System;
using System.Collections.Generic;
using AutoMapper;
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Database
{
    /// <summary>
    /// This interface defines the accessible members of the Database service class.
    /// </summary>
    public interface IDatabaseService : IBaseService, IDisposable
    {
        /// <summary>
        /// Gets or sets the automapper object reference.
        /// </summary>
        IMapper Mapper { get; set; }

        /// <summary>
        /// Return the full path of the SECO installer database.
        /// </summary>
        /// <value>The path and name of the application database file</value>
        string DatabaseFilePath { get; }

        /// <summary>
        /// Provides the database name which is part of connection string in AddOn.
        /// </summary>
        string AddOnDatabaseText { get; }

        #region Public methods

        /// <summary>
        /// Creates an embedded database or takes the generic embedded database which is in the HLE folder
        /// and copies to the temporary folder (depending on permissions).
        /// </summary>
        /// <param name="directoryPath">Directory where the database will be created.</param>
        /// <param name="databaseName">Database name</param>
        void CreateDatabase(string directoryPath, string databaseName);

        /// <summary>
        /// Adds the local offer code entry to the database.
        /// </summary>
        /// <param name="localOfferCode">The local offer code to add.</param>
        void AddLocalOfferCode(string localOfferCode);

        /// <summary>
        /// Removes the local offer code record from the installer database.
        /// </summary>
        /// <param name="localOfferCode">The local offer code to remove.</param>
        void DeleteLocalOfferCode(string localOfferCode);

        /// <summary>
        /// Retrieves all the local offer codes from the database.
        /// </summary>
        /// <returns>Returns an enumerable of all local offer codes.</returns>
        IEnumerable<string> GetLocalOfferCodes();

        /// <summary>
        /// Updates the product languages on the products table.
        /// </summary>
        /// <param name="productLabel">The label of the product.</param>
        /// <param name="languages">The selected languages.</param>
        void UpdateProductLanguages(string productLabel, string languages);

        /// <summary>
        /// Remove the selected installed component items.
        /// </summary>
        /// <param name="uniqueId">The unique row Id.</param>
        /// <param name="componentLabel">The Label of the configuration.</param>
        void RemoveBasicComponentItemSource(string uniqueId, string componentLabel);

        /// <summary>
        /// The check is scoped to one product. The same component label is tested against
        /// productLabel only.
        /// </summary>
        bool IsBaseComponentInstalled(string componentLabel, string productLabel);

        /// <summary>
        /// Inserts product specification files into the installer DB
        /// </summary>
        /// <param name="productLabel">Product label for which the files are to be inserted</param>
        void InsertProductSpecificationFiles(string productLabel);

        /// <summary>
        /// installedLocation is optional and defaults to null. Callers that only change the
        /// installed flag can leave it out.
        /// </summary>
        void UpdateProductStatus(InstallerProductConfiguration product, bool isProductInstalled, string installedLocation = null);

        /// <summary>
        /// Moves the basic installed items recorded under oldProductLabel over to newProductLabel.
        /// </summary>
        void UpdateBasicInstalledItems(string oldProductLabel, string newProductLabel);

        /// <summary>
        /// CDS packages of a product have their own removal call, RemoveAllCdsPackage.
        /// </summary>
        void DeleteProduct(string productLabel);

        /// <summary>
        /// Entries come from AddPendingAction, which records actions that failed or were not
        /// performed.
        /// </summary>
        IReadOnlyCollection<ComponentPendingAction> GetPendingActions();

        /// <summary>
        /// Drops every pending action at once. DeletePendingAction removes a single one.
        /// </summary>
        void ClearPendingActions();

        /// <summary>
        /// The entry is identified by component label and action together. Unlike AddPendingAction,
        /// no product label is passed.
        /// </summary>
        void DeletePendingAction(string componentLabel, InstallerAction installerAction);

        /// <summary>
        /// Takes the parent add-on's label. Unlike IComponentService.DeleteAddOn, this returns an
        /// enumerable of strings to the caller.
        /// </summary>
        IEnumerable<string> DeleteAddOn(string parentAddOnLabel);

        /// <summary>
        /// Reads back the children recorded with AddChildContainerComponent for this container
        /// label.
        /// </summary>
        IReadOnlyCollection<ComponentInfo> GetChildContainerComponents(string containerComponentLabel);

        /// <summary>
        /// Store meta data of all child containers which are imported as a part of MEIContainer Seco.
        /// </summary>
        /// <param name="containerSecos">Child components of MEIContainer</param>
        void StoreAddOnMetaData(IReadOnlyCollection<ComponentInfo> containerSecos);

        #endregion Public methods

        #region Public methods used by the feature update

        /// <summary>
        /// Saving the metadata in the database.
        /// </summary>
        /// <param name="productConfiguration">productConfiguration</param>
        /// <param name="installationConfiguration">installationConfiguration</param>
        void AddProductInfoToDb(IInstallerProductConfiguration productConfiguration, string installationConfiguration);

        /// <summary>
        /// Adding installed product component to the Database.
        /// </summary>
        /// <param name="productLabel">productLabel</param>
        /// <param name="component">component</param>
        void AddProductComponent(string productLabel, ComponentInfo component);

        /// <summary>
        /// Adding the pending actions for the actions that has been failed or not performed.
        /// </summary>
        /// <param name="productLabel">productLabel</param>
        /// <param name="component">component</param>
        /// <param name="pendingAction">pendingAction</param>
        void AddPendingAction(string productLabel, ComponentInfo component, string localRepository, InstallerAction pendingAction);

        /// <summary>
        /// Update information from Database
        /// </summary>
        /// <returns>List of productInfo</returns>
        List<InstallerProductConfiguration> GetAvailableProducts();

        /// <summary>
        /// Retrieve component information from Database
        /// </summary>
        /// <param name="componentLabel">component label</param>
        /// <returns>SecoManifest</returns>
        ComponentInfo GetComponentManifestByLabel(string componentLabel);

        /// <summary>
        /// Reads back the items recorded with AddInstalledBasicItem, i.e. downloaded or copy-pasted
        /// items tracked for uninstall.
        /// </summary>
        IReadOnlyCollection<InstalledComponent> GetInstalledBasicComponentItems(string componentLabel);

        /// <summary>
        /// Remove the selected installed component items.
        /// </summary>
        /// <param name="uniqueId">The unique row Id.</param>
        /// <param name="productLabel">The Label of the product.</param>
        void RemoveBasicComponentItemTarget(string uniqueId, string productLabel);

        /// <summary>
        /// Adding items that are downloaded or copypaste that need to be tracked for uninstall.
        /// </summary>
        /// <param name="uniqueDatabaseKey">unique key of the entry in the database</param>
        /// <param name="componentLabel">componentLabel</param>
        /// <param name="productLabel">productLabel</param>
        /// <param name="sourceItem">the seco needed for copy back</param>
        void AddInstalledBasicItem(string uniqueDatabaseKey, string componentLabel, string productLabel, string sourceItem = null);

        #endregion Public methods used by the feature update

        #region Product Specification Functions

        /// <summary>
        /// Links a child component to its container. GetChildContainerComponents returns these
        /// links for the container label.
        /// </summary>
        void AddChildContainerComponent(ComponentInfo childComponentManifest, string containerComponentLabel);

        /// <summary>
        /// Returns the stored product specification files as raw bytes. They are inserted per
        /// product label by InsertProductSpecificationFiles.
        /// </summary>
        byte[] GetProductSpecificationFilesData(string existedProductKey);

        /// <summary>
        /// Returns nothing, so no validity result reaches the caller through the return value.
        /// </summary>
        void VerifyExistedProductDataValidOrNot();

        #endregion Product Specification Functions

        #region Container Seco Functions

        /// <summary>
        /// Retrieves all the add-ons and CDS packages 
        /// </summary>
        /// <param name="productInfo">The product for which the add-ons should be retrieved.</param>
        /// <returns>An enumerable of all add-ons of the product.</returns>
        public IEnumerable<ComponentInfo> GetAddOns(InstallerProductConfiguration productInfo);

        /// <summary>
        /// Narrower than GetAddOns, which returns all add-ons together with CDS packages.
        /// </summary>
        IReadOnlyCollection<ComponentInfo> GetParentAddOns(InstallerProductConfiguration productInfo);

        /// <summary>
        /// Update the Container Secos installation status in database.
        /// </summary>
        /// <param name="containerLabel">container label</param>
        /// <param name="isInstalled">indicates whether container installed or uninstalled</param>
        void UpdateContainerSecoInstallationStatus(string containerLabel, bool isInstalled);

        /// <summary>
        /// Checks whether container installed or not.
        /// </summary>
        /// <param name="containerLabel">container label</param>
        /// <returns>if True then installed , otherwise not installed.</returns>
        bool IsContainerSecoInstalled(string containerLabel);

        #endregion Container Seco Functions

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
        /// Retrieves a CDS package manifest for the given CDS package and product.
        /// </summary>
        /// <param name="packageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        /// <returns>The CDS package manifest for the given CDS package and product.</returns>
        public CDSPackageManifest GetCdsPackage(string packageLabel, string productLabel);

        /// <summary>
        /// Adds the given CDS package manifest to the database.
        /// </summary>
        /// <param name="cdsPackageManifest">The CDS package manifest.</param>
        /// <param name="productLabel">The label of the product.</param>
        public void AddCdsPackage(CDSPackageManifest cdsPackageManifest, string productLabel);

        /// <summary>
        /// Removes the given CDS package from the database.
        /// </summary>
        /// <param name="cdsPackageLabel">The label of the CDS package.</param>
        /// <param name="productLabel">The label of the product.</param>
        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel);

        /// <summary>
        /// Removes all CDS packages from the database for the given product
        /// </summary>
        /// <param name="productLabel">The label of the product.</param>
        public void RemoveAllCdsPackage(string productLabel);

        #endregion CDS Package Methods
    }
}
