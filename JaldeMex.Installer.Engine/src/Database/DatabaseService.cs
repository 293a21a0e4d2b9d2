using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AutoMapper;
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.DTOs;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Manifest.PackageCompatibilty;
using JaldeMex.Installer.Manifest.ProductComponentList.Sets;
using JaldeMex.Installer.Manifest.ProductList;
using JaldeMex.Installer.Manifest.ProductVersionList;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Environment;

namespace JaldeMex.Installer.Engine.Database
{
    /// <summary>
    /// Offers configuration database service and auto mapper service
    /// </summary>
    public class DatabaseService : IDatabaseService
    {
        /// <summary>
        /// The single database instance that every method delegates to; it is created in the
        /// constructor and released by Dispose.
        /// </summary>
        private ConfigurationDb _configurationDb;

        private bool _disposed;

        /// <summary>
        /// Auto mapper public instance
        /// </summary>
        public IMapper Mapper { get; set; }

        /// <summary>
        /// The file path of the database file
        /// </summary>
        public string DatabaseFilePath => Path.Combine(Utility.WebInstallerPath, "Configuration.db");

        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) does nothing, and a call after disposal returns at once.
            if (!disposing || _disposed){
                return;
            }

            _configurationDb?.Dispose();
            // The flag is set only after the database has been disposed, so if that throws, a
            // later Dispose call tries again.
            _disposed = true;
        }

        public DatabaseService()
        {
            InitializeAutoMapperInstance();

            // Uses the same folder and file name that DatabaseFilePath returns; change both
            // together.
            CreateDatabase(Utility.WebInstallerPath, "Configuration.db");
        }

        private void InitializeAutoMapperInstance()
        {
            var config = new MapperConfiguration(cfg =>
            {
                // Manifest extension classes

                cfg.CreateMap<Requirements, DTOs.RequirementsDTO>();
                cfg.CreateMap<ClassPath, Facade.ClassPathDto>();
                cfg.CreateMap<ClassPathElement, Facade.ClassPathElementDto>();
                cfg.CreateMap<RequiresEntry, DTOs.RequiresEntryDTO>();
                cfg.CreateMap<RequiresType, DTOs.RequiresTypeDTO>();
                cfg.CreateMap<Translation, DTOs.TranslationDTO>();
                cfg.CreateMap<Translations, DTOs.TranslationsDTO>();

                // UWP Backend extension classes

                cfg.CreateMap<Data.Structures.InstallerProductConfiguration, JaldeMex.Installer.Engine.Facade.VersionInfoDto>()
                    .ForMember(dest => dest.Description,
                        opts => opts.MapFrom(src => Utility.GetTranslationForCurrentlySelectedLanguage(src.DescriptionWithTranslations)))
                    .ForMember(dest => dest.DisplayName,
                        opts => opts.MapFrom(src => (src.DisplayNameWithTranslations != null && src.DisplayNameWithTranslations.Any()) ? Utility.GetTranslationForCurrentlySelectedLanguage(src.DisplayNameWithTranslations) : src.Name))
                    .ForMember(dest => dest.SupportedCdsPackages,
                        opts => opts.MapFrom(src => GetSupportedCDSPackages(src.CodesysPackages)))
                    .ForMember(dest => dest.VersionBuild,
                        opts => opts.MapFrom(src => Utility.GetTranslationForCurrentlySelectedLanguage(src.VersionName)))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                //Manifest classes 

                cfg.CreateMap<Manifest.ProductVersionList.ProductVersion, Data.Structures.InstallerProductConfiguration>()
                    // AddonList
                    .ForMember(dest => dest.AddOnList,
                        opts => opts.MapFrom(src => src.AddOnList.File))
                    // InstallationPath
                    .ForMember(dest => dest.IsInstallDirSelectable,
                        opts => opts.MapFrom(src => src.InstallationPath != null && src.InstallationPath.IsInstallDirSelectable))
                    .ForMember(dest => dest.MaxInstallDirLength,
                        opts => opts.MapFrom(src => src.InstallationPath != null ? src.InstallationPath.MaxInstallDirLength : 80))
                    .ForMember(dest => dest.IsOptionalComponentsDriveSelectable,
                        opts => opts.MapFrom(src => src.InstallationPath != null && src.InstallationPath.IsOptionalComponentsDriveSelectable))
                    .ForMember(dest => dest.DefaultNameForInstallationPath,
                        opts => opts.MapFrom(src => src.InstallationPath != null ? src.InstallationPath.DefaultNameForInstallationPath : String.Empty))
                    .ForMember(dest => dest.Version,
                        opts => opts.MapFrom(src => src.Id))
                    .ForMember(dest => dest.Label,
                        opts => opts.MapFrom(src => Converters.CreateProductLabel(src.ProductSpecification.File)))
                    .ForMember(dest => dest.NameWithTranslations,
                        opts => opts.MapFrom(src => src.Name))
                    .ForMember(dest => dest.DisplayNameWithTranslations,
                        opts => opts.MapFrom(src => src.DisplayName))
                    .ForMember(dest => dest.CustomInstallFolder,
                        opts => opts.MapFrom(src => Converters.GetCustomInstallFolder(src.Id)))
                    .ForMember(dest => dest.DocumentationPath,
                        opts => opts.MapFrom(src => src.Documentation))
                    .ForMember(dest => dest.MeiMinimumInstalledVersion,
                        opts => opts.MapFrom(src => src.MachineExpertInstaller != null ? src.MachineExpertInstaller.MinVersion : "0.0.0.1"))
                    .ForMember(dest => dest.DescriptionWithTranslations,
                        opts => opts.MapFrom(src => src.Description))
                    .ForMember(dest => dest.OnlineHelpServer,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.Server : "https://product-help.example/"))
                    .ForMember(dest => dest.OnlineHelpProduct,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.Product : "Machine Expert"))
                    .ForMember(dest => dest.OnlineHelpVersion,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.Version : "V1.2"))
                    .ForMember(dest => dest.OnlineHelpDownloadPath,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.DownloadPath : string.Empty))
                    .ForMember(dest => dest.OnlineHelpAvailable,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null))
                    .ForMember(dest => dest.MaxHelpDownloadPathLength,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.MaxHelpDownloadPathLength : 89))
                    .ForMember(dest => dest.HelpDownloadPathRegistryKey,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.HelpDownloadPathRegistryKey : string.Empty))
                    .ForMember(dest => dest.IsHelpDownloadPathSelectable,
                        opts => opts.MapFrom(src => src.OnlineHelpInformation != null ? src.OnlineHelpInformation.IsHelpDownloadPathSelectable : false))
                    .ForMember(dest => dest.HasAdvertisement,
                        opts => opts.MapFrom(src => src.AdvertisementHtml != null))
                    .ForMember(dest => dest.AdvertisementHtml,
                        opts => opts.MapFrom(src => src.AdvertisementHtml != null ? src.AdvertisementHtml.File : string.Empty))
                    .ForMember(dest => dest.AdvertisementFile,
                        opts => opts.MapFrom(src => src.AdvertisementFile != null ? src.AdvertisementFile.Select(a => a.File).ToList() : new List<string>()))
                    .ForMember(dest => dest.VersionName,
                        opts => opts.MapFrom(src => src.Name))
                    .ForMember(dest => dest.State,
                        opts => opts.MapFrom(src => src.Status))
                    .ForMember(dest => dest.PublicKey,
                        opts => opts.MapFrom(src => src.PublicKey != null ? src.PublicKey.StringContent : string.Empty))
                    .ForMember(dest => dest.ProductSpecification,
                        opts => opts.MapFrom(src => src.ProductSpecification.File))
                    .ForMember(dest => dest.RepositoryServiceConfig,
                        opts => opts.MapFrom(src => src.RepositoryServiceConfig))
                    // Set optional component mapping values to empty string when it is not available or its value is null in manifest.
                    .ForMember(dest => dest.ComponentsRequiredProductName,
                        opts => opts.MapFrom(src => src.ComponentsRequiredProductName ?? ""))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                //Installer classes 

                cfg.CreateMap<Set, SetInfo>()
                    .ForMember(dest => dest.ComponentNameList,
                        opts => opts.MapFrom(src => src.ComponentNameList.Select(x => x.Name)))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                // Only convention mapping by member name applies here, with null source members
                // skipped.
                cfg.CreateMap<Manifest.ProductList.Product, ProductInfo>()
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                // Mapping a VersionInfoDto onto an existing product configuration leaves every
                // member whose DTO value is null unchanged.
                cfg.CreateMap<VersionInfoDto, InstallerProductConfiguration>()
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                // IsSelectable compares the selection mode by numeric value, so the result depends
                // only on the number, not on the enum type of src.SelectionMode. A component named
                // exactly "LogicBuilder" is always marked as supporting language feature
                // modification. Without a SecoFile, the file name and hash are empty and the size
                // is 0.
                cfg.CreateMap<SecoPackage, ComponentInfo>()
                    .ForMember(dest => dest.Manifest,
                        opts => opts.MapFrom(src => SecoPackage.WriteManifestToString(src)))
                    .ForMember(dest => dest.SecoFile,
                        opts => opts.MapFrom(src => src.SecoFile != null ? src.SecoFile.File : string.Empty))
                    .ForMember(dest => dest.Sha256,
                        opts => opts.MapFrom(src => src.SecoFile != null ? src.SecoFile.Sha256 : string.Empty))
                    .ForMember(dest => dest.Description,
                        opts => opts.MapFrom(src => src.Description.DefaultValue))
                    .ForMember(dest => dest.IsSelectable,
                        opts => opts.MapFrom(src => (int)src.SelectionMode == (int)SelectionMode.Selectable))
                    .ForMember(dest => dest.UncompressedSize,
                        opts => opts.MapFrom(src => src.SecoFile != null ? Convert.ToInt64(src.SecoFile.Size) : 0))
                    .ForMember(dest => dest.IsLanguageFeatureModificationSupported,
                        opts => opts.MapFrom(src => (src.Name == "LogicBuilder" ? true : src.IsLanguageFeatureModificationSupported)))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                // Visibility becomes true only when the source Visibility is null; any set value
                // maps to false. Name, Description and ShortDescription are resolved for the
                // language selected at mapping time, so a later language change needs a fresh
                // mapping.
                cfg.CreateMap<SetInfo, SetInfoDto>()
                    .ForMember(dest => dest.Description,
                        opts => opts.MapFrom(src => Utility.GetTranslationForCurrentlySelectedLanguage(src.Description)))
                    .ForMember(dest => dest.Name,
                        opts => opts.MapFrom(src => Utility.GetTranslationForCurrentlySelectedLanguage(src.Name)))
                    .ForMember(dest => dest.ShortDescription,
                        opts => opts.MapFrom(src => Utility.GetTranslationForCurrentlySelectedLanguage(src.ShortDescription)))
                    .ForMember(dest => dest.Visibility,
                        opts => opts.MapFrom(src => src.Visibility == null))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                // Translated texts are used only when the translation collection has entries;
                // otherwise the plain Name or Description is copied.
                cfg.CreateMap<ComponentInfo, ComponentInfoDto>()
                    .ForMember(dest => dest.DisplayName,
                        opts => opts.MapFrom(src => (src.NameWithTranslations != null && src.NameWithTranslations.Any()) ? Utility.GetTranslationForCurrentlySelectedLanguage(src.NameWithTranslations) : src.Name))
                    .ForMember(dest => dest.Description,
                        opts => opts.MapFrom(src => (src.DescriptionWithTranslations != null && src.DescriptionWithTranslations.Any()) ? Utility.GetTranslationForCurrentlySelectedLanguage(src.DescriptionWithTranslations) : src.Description))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));

                // DisplayName falls back to the translated Name when DisplayName is null or empty.
                cfg.CreateMap<ProductInfo, ProductInfoDto>()
                    .ForMember(dest => dest.DisplayName,
                        opts => opts.MapFrom(src => (src.DisplayName != null && src.DisplayName.Any()) ? Utility.GetTranslationForCurrentlySelectedLanguage(src.DisplayName) : Utility.GetTranslationForCurrentlySelectedLanguage(src.Name)))
                    .ForMember(dest => dest.Name,
                        opts => opts.MapFrom(src => Utility.GetTranslationForCurrentlySelectedLanguage(src.Name)))
                    // skip members whose source value is null
                    .ForAllMembers(opts => opts.Condition((src, dest, srcMember) => srcMember != null));
            });

            Mapper = config.CreateMapper();
        }

        /// <summary>
        ///     Creates the database.
        /// </summary> 
        public void CreateDatabase(string directoryPath, string databaseName)
        {
            // Replaces the current database instance, and every later call goes to the new one.
            _configurationDb = new ConfigurationDb(directoryPath, databaseName);
        }

        /// <summary>
        /// Used as the product label under which StoreAddOnMetaData stores add-on containers.
        /// </summary>
        public string AddOnDatabaseText => "AddOn";

        /// <summary>
        /// Add inputed local offer code to database.
        /// </summary>
        public void AddLocalOfferCode(string localOfferCode)
        {
            try
            {
                _configurationDb.AddLocalOfferCode(localOfferCode);
            }
            catch (Exception ex)
            {
                // Any failure reaches the caller as DatabaseServiceException with the same
                // message, and the original exception is kept as the inner exception.
                throw new DatabaseServiceException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Delete inputed local offer code from database.
        /// </summary>
        public void DeleteLocalOfferCode(string localOfferCode)
        {
            try
            {
                _configurationDb.DeleteLocalOfferCode(localOfferCode);
            }
            catch (Exception ex)
            {
                // Failures are wrapped in DatabaseServiceException, as in AddLocalOfferCode.
                throw new DatabaseServiceException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Get offer code of local sQuare shared-related offers.
        /// </summary>
        public IEnumerable<string> GetLocalOfferCodes()
        {
            // This call is not wrapped, so exceptions from the database reach the caller as
            // thrown, unlike AddLocalOfferCode and DeleteLocalOfferCode.
            return _configurationDb.GetLocalOfferCodes();
        }

        /// <summary>
        ///     Updates database product installed languages.
        /// </summary>
        public void UpdateProductLanguages(string productLabel, string languages)
        {
            _configurationDb.UpdateProductLanguages(productLabel, languages);
        }

        /// <summary>
        /// Removes a single installed source.
        /// </summary>
        /// <param name="uniqueId">Unique Id of installed component</param>
        /// <param name="componentLabel">Metadata label of the component</param>
        public void RemoveBasicComponentItemSource(string uniqueId, string componentLabel)
        {
            try
            {
                _configurationDb.RemoveBasicComponentItemSource(uniqueId, componentLabel);
            }
            catch (Exception ex)
            {
                // Failures are wrapped in DatabaseServiceException with the original as the inner
                // exception.
                throw new DatabaseServiceException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Checks if target is an installed component.
        /// </summary>
        /// <param name="componentLabel">Component label</param>
        /// <param name="productLabel">Product label</param>
        /// <returns>If the component installed return True, otherwise return false.</returns>
        public bool IsBaseComponentInstalled(string componentLabel, string productLabel)
        {
            return _configurationDb.IsBaseComponentInstalled(componentLabel, productLabel);
        }

        /// <summary>
        /// Insert product installed specification files into database. 
        /// </summary>
        /// <param name="productLabel">Product product label</param>
        public void InsertProductSpecificationFiles(string productLabel)
        {
            try
            {
                _configurationDb.InsertProductSpecificationFiles(productLabel);
            }
            catch (Exception ex)
            {
                // Unlike the wrapped calls, this one logs the message and stack trace and rethrows
                // the original exception unchanged; throw; keeps its stack trace.
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        ///     Updates database product installed status.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="installedLocation"></param>
        /// <param name="isProductInstalled">True: product is installed, False: product is not installed.</param>
        public void UpdateProductStatus(InstallerProductConfiguration product, bool isProductInstalled, string installedLocation = null)
        {
            // A null product is ignored: nothing is written and nothing is logged.
            if (product == null)
            {
                return;
            }

            // The status, the languages and the specification files are written in this order, and
            // all three use product.Label as the key.
            _configurationDb.UpdateProductStatus(product.Label, isProductInstalled, installedLocation);
            // The language list is built from the selected languages only when none were recorded,
            // so an existing value is kept. Keys are joined with ";", so keys "en" and "de" give
            // "en;de". SelectedLanguages must not be null on this path.
            if (string.IsNullOrEmpty(product.InstalledLanguages))
            {
                product.InstalledLanguages = string.Join(";", product.SelectedLanguages.Select(x => x.Key));
            }
            UpdateProductLanguages(product.Label, product.InstalledLanguages);

            // Specification files are stored only when a location is passed; the default null
            // skips this step.
            if (installedLocation != null)
            {
                InsertProductSpecificationFiles(product.Label);
            }
        }

        /// <summary>
        /// Add upgraded version of product to the database
        /// </summary>
        public void UpdateBasicInstalledItems(string oldProductLabel, string newProductLabel)
        {
            _configurationDb.UpdateBasicInstalledItems(oldProductLabel, newProductLabel);
        }

        /// <summary>
        /// Deletes product from the database
        /// </summary>
        public void DeleteProduct(string productLabel)
        {
            _configurationDb.DeleteProduct(productLabel);

        }

        /// <summary>
        /// Return all pending action datas from database.
        /// </summary>
        public IReadOnlyCollection<ComponentPendingAction> GetPendingActions()
        {
            return _configurationDb.GetPendingActions();
        }

        /// <summary>
        /// Clear product's pending actions from database.
        /// </summary>
        public void ClearPendingActions()
        {
            // The log entry is written before the clear, so it appears even if the clear throws.
            UpdateLog.Info("Clear Pending Actions");
            _configurationDb.ClearPendingActions();
        }

        /// <summary>
        /// Deletes the pending uninstall action item of component.
        /// </summary>
        /// <param name="componentLabel">Component Label</param>
        /// <param name="installerAction">Installer Action</param>
        public void DeletePendingAction(string componentLabel, InstallerAction installerAction)
        {
            _configurationDb.DeletePendingAction(componentLabel, installerAction);
        }

        /// <summary>
        /// Deletes add-on from database.
        /// </summary>
        /// <param name="parentAddOnLabel">Label of product</param>
        /// <returns>Label of product update seco</returns>
        public IEnumerable<string> DeleteAddOn(string parentAddOnLabel)
        {
            try
            {
                return _configurationDb.DeleteAddOn(parentAddOnLabel);
            }
            catch (Exception ex)
            {
                // Failures are wrapped in DatabaseServiceException; on success the labels come
                // straight from the database call.
                throw new DatabaseServiceException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Get all child container components of a container 
        /// </summary>
        /// <param name="containerComponentLabel">Label of container component</param>
        /// <returns></returns>
        public IReadOnlyCollection<ComponentInfo> GetChildContainerComponents(string containerComponentLabel)
        {
            // ToList copies the results into a new list, so the returned collection is not tied to
            // the database query.
            return _configurationDb.GetChildContainerComponents(containerComponentLabel).ToList();
        }

        /// <summary>
        /// Store all addon's metadata in to the database.
        /// </summary>
        /// <param name="containerSecos"> All containers of an Addon </param>
        public void StoreAddOnMetaData(IReadOnlyCollection<ComponentInfo> containerSecos)
        {
            // Each container is stored under AddOnDatabaseText before its contained components are
            // linked to the container's Label. ContainedComponents must be non-null for every
            // container, and an empty input stores nothing.
            foreach (var addon in containerSecos)
            {
                AddProductComponent(AddOnDatabaseText, addon);
                foreach (var containedComponent in addon.ContainedComponents)
                {
                    _configurationDb.AddChildContainerComponent(containedComponent, addon.Label);
                }
            }
        }

        /// <summary>
        /// Store product information in to database.
        /// </summary>
        /// <param name="productConfiguration">Product configuration.</param>
        /// <param name="installationConfiguration">Product installation configuration.</param>
        public void AddProductInfoToDb(IInstallerProductConfiguration productConfiguration, string installationConfiguration)
        {
            _configurationDb.AddProductInfoToDb(productConfiguration, installationConfiguration);
        }

        /// <summary>
        /// Store component information in to database.
        /// </summary>
        /// <param name="productLabel">To whose product this component is belongs.</param>
        /// <param name="component">The component information.</param>
        public void AddProductComponent(string productLabel, ComponentInfo component)
        {
            _configurationDb.AddComponent(productLabel, component);
        }

        /// <summary>
        /// Add pending actions to save, uninstall or save the product.
        /// </summary>
        /// <param name="productLabel">Product Label.</param>
        /// <param name="component">Component Info</param>
        /// <param name="localRepository">Local Repository Label.</param>
        /// <param name="pendingAction"> Pending Action for the component.</param>
        public void AddPendingAction(string productLabel, ComponentInfo component, string localRepository, InstallerAction pendingAction)
        {
            _configurationDb.AddPendingAction(productLabel, component, localRepository, pendingAction);
        }

        /// <summary>
        /// Get all the available products in the installation database.
        /// </summary>
        /// <returns>List of all products.</returns>
        public List<InstallerProductConfiguration> GetAvailableProducts()
        {
            // ToList gives the caller its own list, so adding or removing items does not touch the
            // database results.
            return _configurationDb.GetAvailableProducts().ToList();
        }

        /// <summary>
        /// Get installed components.
        /// </summary>
        /// <param name="componentLabel">Target component label</param>
        public IReadOnlyCollection<InstalledComponent> GetInstalledBasicComponentItems(string componentLabel)
        {
            return _configurationDb.GetBasicComponents(componentLabel);
        }

        /// <summary>
        ///  Removes a single installed target.
        /// </summary>
        /// <param name="uniqueId">Unique Id of installed component</param>
        /// <param name="productLabel">Product metadata label</param>
        public void RemoveBasicComponentItemTarget(string uniqueId, string productLabel)
        {
            _configurationDb.RemoveBasicComponentItemTarget(uniqueId, productLabel);
        }

        /// <summary>
        /// Adds an installed component with its target.
        /// </summary>
        /// <param name="uniqueDatabaseKey">Unique Database Key</param>
        /// <param name="componentLabel">Component metadata label</param>
        /// <param name="productLabel">Product metadata label</param>
        /// <param name="sourceItem">Component source name</param>
        public void AddInstalledBasicItem(string uniqueDatabaseKey, string componentLabel, string productLabel, string sourceItem = null)
        {
            _configurationDb.AddInstalledBasicItem(uniqueDatabaseKey, componentLabel, productLabel, sourceItem);
        }

        /// <summary>
        /// Add container seco metadata to database.
        /// </summary>
        /// <param name="childComponentManifest">Child component manifest</param>
        /// <param name="containerComponentLabel">Label of container component</param>
        public void AddChildContainerComponent(ComponentInfo childComponentManifest, string containerComponentLabel)
        {
            _configurationDb.AddChildContainerComponent(childComponentManifest, containerComponentLabel);
        }

        /// <summary>
        /// Return product installed specification data .
        /// </summary>
        /// <param name="existedProductKey">Product key</param>
        /// <returns>Product specification data</returns>
        public byte[] GetProductSpecificationFilesData(string existedProductKey)
        {
            return _configurationDb.GetProductSpecificationFilesData(existedProductKey);
        }

        /// <summary>
        /// Varifies exist product data from database
        /// </summary>
        /// <remarks>
        ///     If any exception made from Database, Uninstall/Update specific product is not available from installer.
        ///     To avoid such scenario, remove all exist product data from database.
        /// </remarks>
        public void VerifyExistedProductDataValidOrNot()
        {
            try
            {
                // Any exception from the check is logged and swallowed, so callers carry on and
                // cannot tell from this call whether the check failed.
                _configurationDb.VerifyExistedProductDataValidOrNot();
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Get Add Ons seco components which has metadata information.
        /// </summary>
        /// <param name="productInfo">Product info</param>
        /// <returns>Seco components</returns>
        public IEnumerable<ComponentInfo> GetAddOns(InstallerProductConfiguration productInfo)
        {
            return _configurationDb.GetAddOns(productInfo);
        }

        /// <summary>
        /// Get parent add ons which has metadata information.
        /// </summary>
        /// <param name="productInfo">Product info</param>
        /// <returns>Addon seco components</returns>
        public IReadOnlyCollection<ComponentInfo> GetParentAddOns(InstallerProductConfiguration productInfo)
        {
            // ToList copies the results into a new list before returning.
            return _configurationDb.GetParentAddOns(productInfo).ToList();
        }

        /// <summary>
        /// Update container seco installation status in to database
        /// </summary>
        /// <param name="containerLabel">Container seco label</param>
        /// <param name="isInstalled">Is ontainer Installed</param>
        public void UpdateContainerSecoInstallationStatus(string containerLabel, bool isInstalled)
        {
            _configurationDb.UpdateContainerSecoInstallationStatus(containerLabel, isInstalled);
        }

        /// <summary>
        /// Check container seco installed or not
        /// </summary>
        /// <param name="containerLabel">Container seco label</param>
        /// <returns>Whether container seco installed or not</returns> 
        public bool IsContainerSecoInstalled(string containerLabel)
        {
            return _configurationDb.IsContainerSecoInstalled(containerLabel);
        }

        /// <summary>
        /// Checks whether a cds package is imported for an ide.
        /// </summary>
        /// <param name="cdsPackageLabel">Component label</param>
        /// <param name="productLabel">Product label</param>
        /// <returns>If the component installed return True, otherwise return false.</returns>
        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel)
        {
            return _configurationDb.IsCdsPackageForProductImported(cdsPackageLabel, productLabel);
        }

        /// <summary>
        /// Checks whether cds package for an ide is installed.
        /// </summary>
        /// <param name="cdsPackageLabel">Component label</param>
        /// <param name="productLabel">Product label</param>
        /// <returns>Returns true if the cds package for an ide is installed, otherwise returns false.</returns>
        public bool IsCdsPackageForProductInstalled(string cdsPackageLabel, string productLabel)
        {
            bool isInstalled = false;
            var installedTargets = _configurationDb.GetBasicComponents(cdsPackageLabel);
            // The result is true only when every stored entry for the package lists the product
            // among its targets. The first entry that lacks it ends the loop with false, and with
            // no stored entries the loop never runs, so the method returns false.
            foreach (InstalledComponent item in installedTargets)
            {
                if (item.TargetProducts.Contains(productLabel))
                {
                    isInstalled = true;
                }
                else
                {
                    isInstalled = false;
                    break;
                }
            }

            return isInstalled;
        }

        /// <summary>
        ///  Gets all the CDS packages corresponding to the given product
        /// </summary>
        /// <param name="productLabel">Product label</param>
        /// <returns></returns>
        public List<CDSPackageManifest> GetAllCdsPackagesForProduct(string productLabel)
        {
            return _configurationDb.GetAllCdsPackagesForProduct(productLabel);
        }

        /// <summary>
        /// Return cds package support by product.
        /// </summary>
        /// <param name="packageLabel"> Cds Package Label </param>
        /// <param name="productLabel"> Ide Label</param>
        /// <returns></returns>
        public CDSPackageManifest GetCdsPackage(string packageLabel, string productLabel)
        {
            return _configurationDb.GetCdsPackage(packageLabel, productLabel);
        }

        /// <summary>
        /// Adds the CDS package corresponding to the given product
        /// </summary>
        /// <param name="cdsPackageManifest">CDS package</param> 
        /// <param name="productLabel">Product label</param>
        public void AddCdsPackage(CDSPackageManifest cdsPackageManifest, string productLabel)
        {
            _configurationDb.AddCdsPackage(cdsPackageManifest, productLabel);
        }

        /// <summary>
        /// Deletes the CDS package corresponding to the given product
        /// </summary> 
        /// <param name="cdsPackageLabel">CDS package label</param>
        /// <param name="productLabel">Product label</param>
        public void RemoveCdsPackage(string cdsPackageLabel, string productLabel)
        {
            _configurationDb.RemoveCdsPackage(cdsPackageLabel, productLabel);
        }

        /// <summary>
        /// Removes all the CDS packages of the specified product
        /// </summary>
        /// <param name="productLabel">Product label</param>
        public void RemoveAllCdsPackage(string productLabel)
        {
            _configurationDb.RemoveAllCdsPackage(productLabel);
        }

        /// <summary>
        /// A null CodesysPackages gives an empty list, never null. Each entry is Name and Version
        /// joined by one space, so name "Pkg" and version "2.1" give "Pkg 2.1". Order and
        /// duplicates are kept.
        /// </summary>
        internal List<string> GetSupportedCDSPackages(CodesysPackages codesysPackages)
        {
            List<string> cdsPackages = new List<string>();
            if (codesysPackages != null)
            {
                foreach (CodesysPackage codesysPackage in codesysPackages)
                {
                    cdsPackages.Add(codesysPackage.Name + " " + codesysPackage.Version);
                }
            }

            return cdsPackages;
        }

        /// <summary>
        /// Gets component manifest from database
        /// </summary>
        /// <param name="componentLabel">Component Label</param> 
        /// <returns>ComponentInfo</returns>
        public ComponentInfo GetComponentManifestByLabel(string componentLabel)
        {
            return _configurationDb.GetComponentManifest(componentLabel);
        }

        public void Dispose()
        {
            // The same guard is checked in Dispose(bool); it makes repeated calls return before
            // SuppressFinalize.
            if (_disposed)
            {
                return;
            }

            Dispose(true);

            // Tells the runtime not to run a finalizer for this instance, since its resources are
            // already released.
            GC.SuppressFinalize(this);
        }
    }
}
