/*
 * Declares the operations the command line asks of the installer engine: queries that return lists
 * of engine DTOs, and install, uninstall, update, repair and package actions that take the parsed
 * options of a verb. Several methods accept a shared options interface instead of one class, so
 * verbs with the same shape reuse one method. The handler is IDisposable, so whoever creates it
 * should dispose of it once the commands have run.
 */
using System;
using System.Collections.Generic;
using JaldeMex.Installer.Cli.Options;
using JaldeMex.Installer.Engine.Facade;

namespace JaldeMex.Installer.Cli
{
    /// <summary>
    /// Names the kinds of product action; it is internal to the CLI assembly, unlike the public
    /// handler interface.
    /// </summary>
    internal enum ProductActions
    {
        InstallAddOn,
        InstallAddOns,
        InstallLatestAddOns,
        UnInstallAddOns,
        UnInstallLatestAddOns,
        GetAvailableAddOns,
        InstallProduct,
        UnInstallProduct,
        InstallSets,
        UnInstallSets,
        InstallLatestComponents,
        InstallComponents,
        UnInstallLatestComponents,
        UnInstallComponents,
        UpdateProduct,
        ImportCdsPackage,
        RemoveCdsPackage,
        InstallCdsPackage,
        GetAvailableCdsPackages,
        UnInstallCdsPackage,
        ImportAndInstallCdsPackage,
        CollectLogFiles
    }

    public interface ICommandHandler: IDisposable
    {
        List<string> GetSourceList();

        bool CreateOfflineMedium(OfflineMediumCreator offlineMediumCreatorOptions);

        /// <summary>
        /// Accepts any IProductDetails, so any options object that carries source, product id,
        /// version and build can be passed in as it is.
        /// </summary>
        List<ComponentInfoDto> GetAvailableAddOns(IProductDetails availableAddOns);
        List<ComponentInfoDto> GetAvailableComponents(AvailableComponents availableComponentsOptions);

        void ActivateLocalOfferCode(LocalOfferCode localOfferCodeOptions);

        void ImportLocalOfferCode(ImportLocalOfferCode importLocalOfferCodeOptions);

        void RemoveLocalOfferCode(RemoveLocalOfferCode removeLocalOfferCodeOptions);

        IEnumerable<string> GetLocalOfferCodes();

        List<ProductInfoDto> GetProducts(AvailableProducts availableProductsOptions);
        List<SetInfoDto> GetAvailableSets(AvailableSets availableSetsOptions);
        void InstallAddOn(InstallAddOn installAddOnOptions);
        /// <summary>
        /// One method serves every options class implementing IInstallAddOns; the sort order comes
        /// as a separate argument rather than from the options.
        /// </summary>
        void InstallAddOns(IInstallAddOns installLatestAddOns, SortTypeDto sortType);
        void InstallFullProduct(InstallProduct installProductOptions);
        void InstallLatestComponents(IInstallableComponents installLatestComponentsOptions, SortTypeDto sortType);
        void InstallSets(InstallSets installSetsOptions);
        void InstallAdditionalLanguages(InstallAdditionalLanguages installAdditionalLanguagesOptions);
        /// <summary>
        /// Serves both UnInstallAddOns, which gives add-on labels, and UnInstallLatestAddOns, which
        /// gives add-on names, since both implement IUnInstallAddOns.
        /// </summary>
        void UnInstallAddOns(IUnInstallAddOns unInstallAddOns, SortTypeDto name);
        /// <summary>
        /// Likewise shared by UnInstallComponents and UnInstallLatestComponents through
        /// IUnInstallComponents.
        /// </summary>
        void UnInstallComponents(IUnInstallComponents unInstallComponents, SortTypeDto sortType);
        void UnInstallFullProduct(UnInstallProduct unInstallProductOptions);
        void UnInstallSets(UnInstallSets unInstallSetsOptions);
        void UnInstallLanguages(UnInstallLanguages unInstallLanguagesOptions);
        void UpdateProduct(UpdateProduct updateProductOptions);
        void RepairProduct(RepairProduct repairProductOptions);
        bool RetryPendingActions(bool ignorePendingActions);

        void VerifyAndSetSelectedSource(string source);

        List<VersionInfoDto> GetInstalledVersions();

        bool ExportComponentsToJson(string productId, string productVersion,  string productBuild, ProductComponentsStatus productComponentsStatusOptions);
        /// <summary>
        /// An overload of GetAvailableSets keyed by a version DTO, such as one returned by
        /// GetInstalledVersions or GetVersions, instead of by options.
        /// </summary>
        List<SetInfoDto> GetAvailableSets(VersionInfoDto versionInfo);
        IReadOnlyCollection<VersionInfoDto> GetVersions(AvailableVersions availableVersionsOptions);
        void CollectLogFiles(CollectLogFiles collectLogFilesOptions);
        void ImportComponentsFromJson(ImportJson importJson);
        void ImportAndInstallCdsPackage(ImportAndInstallCDSPackage importAndInstallCdsPackageOptions);
        void UnInstallCdsPackage(UnInstallCDSPackage unInstallCdsPackageOptions);
        void InstallCdsPackage(InstallCDSPackage installCdsPackageOptions);
        List<ComponentInfoDto> GetAvailableCdsPackages(AvailableCDSPackages availableCdsPackages);
        void ImportCdsPackage(ImportCDSPackage importCdsPackageOptions);
        void RemoveCdsPackage(RemoveCDSPackage removeCdsPackageOptions);

        void ExportLogFileForDigitalSignature(string filePath, string fileContent);
    }
}
