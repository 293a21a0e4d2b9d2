/*
 * Keeps the installer's view of products and versions: those read from the selected source's
 * catalogue (AvailableVersions, AvailableProducts) and those stored in the database
 * (InstalledVersions, InstalledProducts), plus the selected source, product and version. The
 * constructor builds the source list and reads only the stored versions.
 * UpdateProductAndVersionInformation reads a catalogue through a function that maps
 * catalogue-relative paths to local files, downloading them first when online. It then calls
 * UpdateVersionHandler, which rebuilds the stored versions from specification files zipped in the
 * database and copies their installation state onto the source's versions. Lookups by label prefer
 * a source version over a stored one with the same label. The remaining queries on installation,
 * uninstallation and sharing rest on the components' IsInstalled flags, which
 * UpdateComponentsStatus sets from the database and Windows Installer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Engine.LocalOfferCode;
using JaldeMex.Installer.Engine.MsiSeviceHandler;
using JaldeMex.Installer.Engine.Product;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.AddOn;
using JaldeMex.Installer.Manifest.ProductComponentList;
using JaldeMex.Installer.Manifest.ProductComponentList.Sets;
using JaldeMex.Installer.Manifest.ProductList;
using JaldeMex.Installer.Manifest.ProductVersionList;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Manifest.VersionSpecification;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowsApi;

namespace JaldeMex.Installer.Engine.VersionAndProduct
{
    /// <summary>
    /// Reads the catalogue of the selected source, the download server or a folder holding one *.sepl
    /// (product list, version lists, product specifications, add-on lists), keeps the versions stored in the
    /// database and the selection of source, product and version.
    /// </summary>
    public class VersionHandler : IVersionHandler
    {
        /// <summary>
        /// Name of the product list at the root of every catalogue: the source's, the online
        /// cache's and each stored version's folder. InsertSelectedVersionInfoIntoDb reads it back
        /// from there.
        /// </summary>
        private const string ProductListFileName = "ProductList.sepl";

        private readonly IDatabaseService _databaseService;
        private readonly ILocalOfferCodeService _localOfferCodeService;
        private readonly IDownloadService _downloadService;
        private readonly IFileSystemManager _fileSystemManager;
        /// <summary>
        /// Built here from the same download and file services; it serves the release notes of
        /// versions from either kind of source.
        /// </summary>
        private readonly ReleaseNotesHandler _releaseNotesHandler;

        public VersionHandler(IDatabaseService databaseService, ILocalOfferCodeService localOfferCodeService,
            IDownloadService downloadService, IFileSystemManager fileSystemManager)
        {
            _databaseService = databaseService;
            _localOfferCodeService = localOfferCodeService;
            _downloadService = downloadService;
            _fileSystemManager = fileSystemManager;
            _releaseNotesHandler = new ReleaseNotesHandler(downloadService, fileSystemManager);

            // The online source is always first, so index 0 is the default selection; the drives
            // follow in the order Utility.GetDrives gives.
            SourceList = new List<Source> { new Source(SourceMode.Online.ToString(), SourceMode.Online) };
            SourceList.AddRange(Utility.GetDrives().Select(drive => new Source(drive, SourceMode.Drive, drive)));
            SelectedSource = SourceList[0];
            // Only the stored versions are read here; AvailableVersions stays empty until a
            // source's catalogue is read.
            UpdateVersionHandler();
        }

        #region Properties

        /// <summary>
        /// Replaced as a whole on each catalogue read, so objects taken from it earlier go stale.
        /// </summary>
        public List<InstallerProductConfiguration> AvailableVersions { get; private set; } = new List<InstallerProductConfiguration>();

        public InstallerProductConfiguration SelectedVersion { get; private set; }

        public ProductInfo SelectedProduct { get; private set; }

        public List<ProductInfo> AvailableProducts { get; private set; } = new List<ProductInfo>();

        /// <summary>
        /// Rebuilt on each UpdateVersionHandler. A label found here may also be in
        /// AvailableVersions as a separate object.
        /// </summary>
        public List<InstallerProductConfiguration> InstalledVersions { get; private set; } = new List<InstallerProductConfiguration>();

        public List<ProductInfo> InstalledProducts { get; private set; } = new List<ProductInfo>();

        public Source SelectedSource { get; private set; }

        /// <summary>
        /// Entries are only added, for drives at start and for each new local folder chosen.
        /// </summary>
        public List<Source> SourceList { get; }

        #endregion

        /// <summary>
        /// Reads the versions stored in the database again and the installation state of all versions' components.
        /// </summary>
        public void UpdateVersionHandler()
        {
            _databaseService.VerifyExistedProductDataValidOrNot();
            // Each stored version is rebuilt from its specification files; when that fails, the
            // database record is used as it stands.
            InstalledVersions = _databaseService.GetAvailableProducts().Select(CompleteStoredVersion).ToList();
            // Products are grouped by Id and take their names and languages from the first stored
            // version of each group.
            InstalledProducts = InstalledVersions.GroupBy(version => version.Id).Select(versions => new ProductInfo
            {
                Id = versions.Key,
                Name = versions.First().NameWithTranslations,
                DisplayName = versions.First().DisplayNameWithTranslations,
                AvailableLanguages = versions.First().AvailableLanguages
            }).ToList();
            // Source versions take over the installed flag, languages and path of stored versions
            // with the same label, and their components' states are refreshed.
            AvailableVersions.ForEach(UpdateVersionStatus);
            if (SelectedVersion != null)
            {
                // The selection is swapped for the object now found under its label, source
                // version first, so it does not point to a replaced object; if the label is gone
                // the old object stays.
                SelectedVersion = FindVersion(SelectedVersion.Label) ?? SelectedVersion;
            }
        }

        /// <summary>
        /// Reads the catalogue of the selected source again, then the versions stored in the database.
        /// </summary>
        public void UpdateProductAndVersionInformation()
        {
            // Filled into new lists and assigned only after reading, so if reading throws, the
            // previous catalogue stays.
            var products = new List<ProductInfo>();
            var versions = new List<InstallerProductConfiguration>();
            if (SelectedSource.SourceModeType == SourceMode.Online)
            {
                // The online catalogue is cached under Online in the data folder and deleted
                // first, so each read fetches every file again; DownloadCatalogueFile skips only
                // files already present.
                string cataloguePath = Path.Combine(Utility.WebInstallerPath, "Online");
                Utility.DeleteDirectory(cataloguePath);
                ReadCatalogue(relativePath => DownloadCatalogueFile(cataloguePath, relativePath), products, versions);
            }
            else
            {
                // A local source is read in place, without a copy.
                ReadCatalogue(relativePath => Path.Combine(SelectedSource.LocalPath, relativePath), products, versions);
            }

            AvailableProducts = products;
            AvailableVersions = versions;
            // Keeps the selected product when its Id is still offered, else takes the first
            // product, or null for an empty catalogue.
            SelectedProduct = products.FirstOrDefault(product => product.Id == SelectedProduct?.Id) ?? products.FirstOrDefault();
            // Runs after the lists are set so the new source versions receive the stored versions'
            // state.
            UpdateVersionHandler();
        }

        /// <summary>
        /// Stores the selected version in the database: the product list entry, its components and its specification files.
        /// </summary>
        public void InsertSelectedVersionInfoIntoDb()
        {
            // Files go to SelectedVersions\label in the data folder, where CompleteStoredVersion
            // later looks for them.
            string folder = GetStoredVersionPath(SelectedVersion.Label);
            Utility.CreateAndUpdateSpecificationFiles(folder, SelectedVersion);
            // The product list just written there is stored as text with the version's record.
            _databaseService.AddProductInfoToDb(SelectedVersion, File.ReadAllText(Path.Combine(folder, ProductListFileName)));
            if (SelectedVersion.IsInstalled)
            {
                // A version already installed is marked as such in its record.
                _databaseService.UpdateProductStatus(SelectedVersion, true);
            }

            // Add-ons and external components are not stored as product components.
            foreach (ComponentInfo component in SelectedVersion.Components.Where(c => !c.IsAddOn && !c.IsExternalComponent))
            {
                _databaseService.AddProductComponent(SelectedVersion.Label, component);
            }

            // Stores the version's specification files in the database; CompleteStoredVersion
            // reads them back as a zip when the folder is missing.
            _databaseService.InsertProductSpecificationFiles(SelectedVersion.Label);
        }

        /// <summary>
        /// Selects the folder of the given product list (or the folder itself); an empty path selects the download server.
        /// </summary>
        public void SetSelectedSource(string newSourceLocalPath)
        {
            // Null or empty selects the online source.
            if (string.IsNullOrEmpty(newSourceLocalPath))
            {
                SetSelectedSource(SourceMode.Online);
                return;
            }

            // Given a file such as D:\Media\ProductList.sepl, its folder D:\Media is used; a
            // folder path is used as it stands.
            string folder = _fileSystemManager.FileExists(newSourceLocalPath) ? Path.GetDirectoryName(newSourceLocalPath) : newSourceLocalPath;
            // An invalid folder is only logged: it is still selected and read, which gives no
            // products when the product list is absent.
            if (!Utility.IsValidJaldeMexProduct(folder))
            {
                UpdateLog.Error("No product list found in " + folder);
            }

            // A drive or browsed source with the same path is reused. Local repository entries are
            // skipped, so a folder listed as one is selected as a new browsed source.
            SelectedSource = SourceList.FirstOrDefault(source => source.SourceModeType != SourceMode.LocalRepository && source.LocalPath == folder)
                             ?? new Source(folder, SourceMode.BrowseFromLocalOrNetworkFolder, folder);
            // The folder is listed once, as a local repository, the first time it is chosen; a
            // path equal to a drive in the list is not added again.
            if (SourceList.All(source => source.LocalPath != folder))
            {
                SourceList.Add(new Source(folder, SourceMode.LocalRepository, folder));
            }

            UpdateProductAndVersionInformation();
        }

        public void SetSelectedSource(SourceMode sourceMode)
        {
            // Takes the first listed source of that mode, else a new source named after the mode.
            SelectedSource = SourceList.FirstOrDefault(source => source.SourceModeType == sourceMode) ?? new Source(sourceMode.ToString(), sourceMode);
            UpdateProductAndVersionInformation();
        }

        public void SetSelectedProduct(string productId)
        {
            // Source products are searched first; an Id in neither list throws
            // InvalidOperationException.
            SelectedProduct = AvailableProducts.Concat(InstalledProducts).First(product => product.Id == productId);
        }

        /// <summary>
        /// Selects a version of the selected source, else a stored one; its public key must be one the installer trusts.
        /// </summary>
        /// <exception cref="SignatureException">The version's public key is not trusted.</exception>
        public void SetSelectedVersion(string label)
        {
            // Source versions are searched before stored ones with the same label.
            InstallerProductConfiguration version = FindVersion(label) ?? throw new ArgumentException(label + " is not available");
            Signing.IsPublicKeyValid(version.PublicKey);
            SelectedVersion = version;
            // The version's product is selected too; when no product has its Id, the previous
            // product stays selected.
            SelectedProduct = AvailableProducts.Concat(InstalledProducts).FirstOrDefault(product => product.Id == version.Id) ?? SelectedProduct;
            // The state is refreshed first because UpdateInstallDirs depends on IsInstalled and
            // InstallationPath.
            UpdateVersionStatus(version);
            UpdateInstallDirs(version);
        }

        /// <summary>
        /// The version's installation folders, unless known: those of its installed Windows Installer packages, else the defaults.
        /// The installation path is the folder of the version's architecture; an installed version keeps the one chosen for it.
        /// </summary>
        private static void UpdateInstallDirs(InstallerProductConfiguration version)
        {
            // The version counts as x64 when any component is x64, even if others are not.
            bool isX64 = version.Components.Any(c => c.Architecture == "x64");
            // The lookup runs once per version object: a known x64 folder skips it, and the x86
            // folder is filled in the same step.
            if (string.IsNullOrEmpty(version.InstallDirX64))
            {
                // The first component with an upgrade code for each architecture; anything not
                // marked x64 counts as x86.
                string x64UpgradeCode = version.Components.FirstOrDefault(c => c.UpgradeCode != null && c.Architecture == "x64")?.UpgradeCode;
                string x86UpgradeCode = version.Components.FirstOrDefault(c => c.UpgradeCode != null && c.Architecture != "x64")?.UpgradeCode;
                version.InstallDirX64 = InstallationPathHandler.GetInstallDirX64(version.DefaultNameForInstallationPath, version.IsInstalled, x64UpgradeCode);
                version.InstallDirX86 = InstallationPathHandler.GetInstallDirX86(version.DefaultNameForInstallationPath, version.IsInstalled, x86UpgradeCode);
                // The drive for additional components is looked up with the x86 upgrade code when
                // there is one, else the x64 one.
                version.InstallationDriveAdditionalComponents = InstallationPathHandler.GetInstallationDriveAdditionalComponents(version.IsInstalled, x86UpgradeCode ?? x64UpgradeCode);
                // An installed version's recorded path replaces only the folder of its
                // architecture. For example, an x64 version installed in D:\P gets D:\P as
                // InstallDirX64 and keeps the looked-up x86 folder.
                if (version.IsInstalled && !string.IsNullOrEmpty(version.InstallationPath))
                {
                    version.InstallDirX64 = isX64 ? version.InstallationPath : version.InstallDirX64;
                    version.InstallDirX86 = isX64 ? version.InstallDirX86 : version.InstallationPath;
                }
            }

            if (string.IsNullOrEmpty(version.InstallationPath))
            {
                // Without a path, the folder of the version's architecture becomes the
                // installation path; a path already set is kept.
                version.InstallationPath = isX64 ? version.InstallDirX64 : version.InstallDirX86;
            }
        }

        public string GetReleaseNotesPath(string label)
        {
            InstallerProductConfiguration version = FindVersion(label);
            // The offline path depends only on the version number and name, not on the source.
            return _releaseNotesHandler.GetOfflineReleaseNotesPath(new Version(version.Version), version.Name);
        }

        public void DownloadOrCopyReleaseNotes(string label)
        {
            InstallerProductConfiguration version = FindVersion(label);
            // No release information gives an empty list.
            List<ReleaseInformation> releaseInformation = version.VersionXmlData?.Version.ReleaseInformation ?? new List<ReleaseInformation>();
            // The server is used when the selected source is online; otherwise the notes are
            // copied from the product folder of the local source.
            if (SelectedSource.SourceModeType == SourceMode.Online)
            {
                _releaseNotesHandler.DownloadReleaseNotes(releaseInformation, new Version(version.Version), version.Name, version.SpecificationProductFolder);
            }
            else
            {
                _releaseNotesHandler.CopyReleaseNotes(Path.Combine(SelectedSource.LocalPath, version.SpecificationProductFolder), releaseInformation,
                    new Version(version.Version), version.Name);
            }
        }

        public void ResetComponentActions(string productLabel)
        {
            // An unknown label does nothing.
            FindVersion(productLabel)?.Components.ForEach(component => component.ResetActions());
        }

        public bool IsProductMinRequirementFullFilled(string requiredProductVersion)
        {
            // An empty requirement always holds. Otherwise the version that Windows Installer
            // reports must be at least the required one: 3.5.1 meets 3.5, and 3.4.9 does not.
            return string.IsNullOrEmpty(requiredProductVersion) ||
                   new Version(MsiHandlerUtilityMethods.GetMeiInstalledVersion()) >= new Version(requiredProductVersion);
        }

        /// <summary>
        /// Looks for the latest installed version that the component's product requirement accepts.
        /// </summary>
        /// <returns>Whether one is found, and that version.</returns>
        public Result IsMinimumRequirementFullFilled(ComponentInfo component)
        {
            // Versions compare numerically and then by build, so the last is the newest; 1.10
            // ranks above 1.9.
            InstallerProductConfiguration version = InstalledVersions.Where(v => v.IsInstalled && IsRequiredProduct(v, component))
                .OrderBy(v => new Version(v.Version)).ThenBy(v => new Version(v.Build)).LastOrDefault();
            // Result carries the found flag and the version, which is null when none fits.
            return new Result(version != null, version);
        }

        public InstallationStatus GetProductInstallationStatus(InstallerProductConfiguration version)
        {
            // Only the version's own components count; add-ons and external ones are ignored.
            List<ComponentInfo> components = version.Components.Where(c => !c.IsAddOn && !c.IsExternalComponent).ToList();
            // A version without such components is never Installed; it comes out NotInstalled
            // because none is installed.
            if (components.Count > 0 && components.All(c => c.IsInstalled))
            {
                return InstallationStatus.Installed;
            }

            return components.Any(c => c.IsInstalled) ? InstallationStatus.PartiallyInstalled : InstallationStatus.NotInstalled;
        }

        /// <summary>
        /// The other installed versions that use a component which is selected for uninstallation in the given version.
        /// </summary>
        public List<string> IsSharedComponentSelectedForUninstallation(string productLabel)
        {
            // Only the components marked for uninstallation in the given version are compared, by
            // label.
            List<ComponentInfo> selected = FindVersion(productLabel)?.Components.Where(c => c.IsUninstall).ToList() ?? new List<ComponentInfo>();
            // Lists each other installed version that has any of those labels installed itself; an
            // unknown label gives an empty list.
            return InstalledVersions.Where(v => v.Label != productLabel && v.IsInstalled &&
                                               v.Components.Any(c => c.IsInstalled && selected.Any(s => s.Label == c.Label)))
                .Select(v => v.Label).ToList();
        }

        /// <summary>
        /// Writes the specification files of the installed versions, as a catalogue, into the folder that the update service (Sesu) reads.
        /// </summary>
        public void WriteVersionInstallationInformationForSesu()
        {
            // The folder is rebuilt from nothing each time, so versions no longer installed drop
            // out.
            string sesuPath = Path.Combine(Utility.WebInstallerPath, "Sesu");
            Utility.DeleteDirectory(sesuPath);
            // Only installed versions that carry catalogue data are written.
            foreach (InstallerProductConfiguration version in InstalledVersions.Where(v => v.IsInstalled && v.VersionXmlData != null))
            {
                Utility.CreateAndUpdateSpecificationFiles(sesuPath, version);
            }
        }

        public bool IsSelectedProductValidForImportedComponent(ComponentInfo component)
        {
            // False when nothing is selected.
            return SelectedVersion != null && IsRequiredProduct(SelectedVersion, component);
        }

        public bool IsComputerArchitectureSuitable(List<ComponentInfo> componentList, bool is64BitOperatingSystem)
        {
            // On a 32-bit system a list fits only if no component is x64; an empty list always
            // fits.
            return is64BitOperatingSystem || componentList.All(component => component.Architecture != "x64");
        }

        public void UpdateInstallDirX64(string newPath)
        {
            // The path is validated against the version's maximum length before anything is
            // assigned; it also becomes the installation path.
            InstallationPathHandler.ValidateInstallationPath(newPath, SelectedVersion.MaxInstallDirLength);
            SelectedVersion.InstallDirX64 = newPath;
            SelectedVersion.InstallationPath = newPath;
        }

        public void UpdateInstallDirX86(string newPath)
        {
            InstallationPathHandler.ValidateInstallationPath(newPath, SelectedVersion.MaxInstallDirLength);
            SelectedVersion.InstallDirX86 = newPath;
            SelectedVersion.InstallationPath = newPath;
        }

        public void UpdateInstallationDriveAdditionalComponents(string drive, DriveInfo[] availableDrives)
        {
            // The drive is validated against the given drives before it is stored.
            InstallationPathHandler.ValidateInstallationDriveAdditionalComponents(drive, availableDrives);
            SelectedVersion.InstallationDriveAdditionalComponents = drive;
        }

        /// <summary>
        /// The installed components of the version in the order of their removal (dependent components first);
        /// without the components that other installed versions use, unless those are included.
        /// </summary>
        public List<ComponentInfo> GetListOfUninstallableComponents(string productLabel, bool includeSharedComponents)
        {
            InstallerProductConfiguration version = FindVersion(productLabel);
            // An unknown label gives an empty list.
            if (version == null)
            {
                return new List<ComponentInfo>();
            }

            // Components tied to another product's label and external ones are left out, as are
            // shared ones unless asked for.
            List<ComponentInfo> installed = version.Components.Where(c => c.IsInstalled && !c.IsExternalComponent &&
                                                                          string.IsNullOrEmpty(c.CorrespondingProductLabel) &&
                                                                          (includeSharedComponents || !IsUsedByOtherVersion(c, productLabel))).ToList();
            // The extractor orders all components; only the selected installed ones are kept, and
            // the order is reversed so a component comes before those it depends on.
            List<ComponentInfo> ordered = new ComponentDependencyExtractor().GetDependencies(version.Components, installed).Where(installed.Contains).ToList();
            ordered.Reverse();
            return ordered;
        }

        public void UpdateInstallLanguageList(IReadOnlyCollection<string> languagesToInstall)
        {
            // A language is kept when the request contains either its key or its value, so tags
            // and installer parameters are both accepted.
            SelectedVersion.SelectedLanguages = SelectedVersion.AvailableLanguages
                .Where(language => languagesToInstall.Contains(language.Key) || languagesToInstall.Contains(language.Value))
                .ToDictionary(language => language.Key, language => language.Value);
            if (SelectedVersion.IsInstalled)
            {
                // the languages of an installed version change with the selection: added ones join, those for uninstallation leave
                string[] removed = (SelectedVersion.LanguagesForUninstallation ?? string.Empty).Split(',');
                // Example: installed de;en, fr selected and en for uninstallation give de;fr. The
                // uninstallation list is split on commas and the installed list on semicolons, and
                // empty entries are dropped.
                SelectedVersion.InstalledLanguages = string.Join(";", (SelectedVersion.InstalledLanguages ?? string.Empty).Split(';')
                    .Concat(SelectedVersion.SelectedLanguages.Keys).Where(language => language.Length > 0 && !removed.Contains(language)).Distinct());
            }
        }

        /// <summary>
        /// Whether the product specification of the selected version is found at the selected source.
        /// </summary>
        public bool CheckVersionAvailabilityAtSelectedSource()
        {
            // Only a version the source offers can be found there; a version that is only stored
            // gives false.
            if (SelectedVersion == null || AvailableVersions.All(version => version.Label != SelectedVersion.Label))
            {
                return false;
            }

            string specification = Path.Combine(SelectedVersion.SpecificationProductFolder, SelectedVersion.ProductSpecification);
            // Online, a server answer for the path with forward slashes counts as found; otherwise
            // the file must exist under the source folder.
            return SelectedSource.SourceModeType == SourceMode.Online
                ? _downloadService.GetServerResponse(new Uri(_downloadService.GetServerUri(), specification.Replace('\\', '/')))
                : _fileSystemManager.FileExists(Path.Combine(SelectedSource.LocalPath, specification));
        }

        public void UpdateSetsStatus(InstallerProductConfiguration version)
        {
            foreach (SetInfo set in version.Sets)
            {
                // The same rule as for a version: Installed needs a non-empty list with every
                // member installed.
                set.InstallationStatus = set.RequiredComponentList.Count > 0 && set.RequiredComponentList.All(c => c.IsInstalled)
                    ? InstallationStatus.Installed
                    : set.RequiredComponentList.Any(c => c.IsInstalled) ? InstallationStatus.PartiallyInstalled : InstallationStatus.NotInstalled;
            }
        }

        /// <summary>
        /// Whether another installed version uses the component, so that it stays installed.
        /// </summary>
        public bool IsComponentUnableToUninstall(ComponentInfo component)
        {
            // With no selection the label is null, so every installed version counts as another
            // one.
            return IsUsedByOtherVersion(component, SelectedVersion?.Label);
        }

        /// <summary>
        /// The components of the replaced version that no other installed version uses.
        /// </summary>
        public List<ComponentInfo> GetUninstallationList(string existedProductLabel, List<ComponentInfo> unInstallableComponents)
        {
            // The replaced version's own label is excluded, so only other installed versions keep
            // a component.
            return unInstallableComponents.Where(component => !IsUsedByOtherVersion(component, existedProductLabel)).ToList();
        }

        public void Dispose()
        {
        }

        #region Catalogue

        /// <summary>
        /// Reads the product list, each product's version list, and each version's specification and add-ons.
        /// </summary>
        /// <param name="getFile">Gives the local path of a catalogue file from its path relative to the catalogue root.</param>
        private void ReadCatalogue(Func<string, string> getFile, List<ProductInfo> products, List<InstallerProductConfiguration> versions)
        {
            // A missing product list gives an empty catalogue instead of an error.
            ProductManifest productList = ReadFile<ProductManifest>(getFile(ProductListFileName));
            foreach (Manifest.ProductList.Product product in productList?.ProductList ?? new List<Manifest.ProductList.Product>())
            {
                // The product is mapped with the database service's mapper, and its languages are
                // then set from its supported languages.
                ProductInfo productInfo = _databaseService.Mapper.Map<Manifest.ProductList.Product, ProductInfo>(product);
                productInfo.AvailableLanguages = GetLanguages(product.SupportedLanguages);
                products.Add(productInfo);

                // The folder part of the version list path, e.g. P for P\Versions.sepl, is the
                // product folder that specification and add-on paths resolve against.
                string productFolder = Path.GetDirectoryName(product.ProductVersionList.File);
                ProductVersionListManifest versionList = ReadFile<ProductVersionListManifest>(getFile(product.ProductVersionList.File));
                foreach (ProductVersion productVersion in versionList?.ProductVersionList ?? new List<ProductVersion>())
                {
                    versions.Add(ReadVersion(product, productInfo, productFolder, productVersion, getFile));
                }
            }
        }

        private InstallerProductConfiguration ReadVersion(Manifest.ProductList.Product product, ProductInfo productInfo, string productFolder,
            ProductVersion productVersion, Func<string, string> getFile)
        {
            InstallerProductConfiguration version = _databaseService.Mapper.Map<ProductVersion, InstallerProductConfiguration>(productVersion);
            version.Id = product.Id;
            version.Name = product.Name["en"];
            // Cleared so the path comes only from a stored version or from UpdateInstallDirs.
            version.InstallationPath = null;
            version.SpecificationProductFolder = productFolder;
            // The specification path is relative to the product folder; its folder part is the
            // version folder holding the secos.
            version.VersionSpecificationFolder = Path.GetDirectoryName(version.ProductSpecification);
            // A version without its own languages uses the product's.
            version.AvailableLanguages = productVersion.SupportedLanguages != null ? GetLanguages(productVersion.SupportedLanguages) : productInfo.AvailableLanguages;
            version.ProductXmlData = new ProductXmlData { Product = product };
            version.VersionXmlData = new VersionXmlData
            {
                Version = productVersion,
                VersionSpecificationXmlPath = getFile(Path.Combine(productFolder, version.ProductSpecification))
            };

            // A missing specification leaves the components and sets as the mapping produced them.
            ProductComponentList specification = ReadFile<ProductComponentList>(version.VersionXmlData.VersionSpecificationXmlPath);
            if (specification != null)
            {
                version.Components = specification.ComponentList.Select(MapComponent).ToList();
                version.Sets = _databaseService.Mapper.Map<List<Set>, List<SetInfo>>(specification.Sets ?? new List<Set>());
                version.CodesysPackages = specification.CDSPackagesInformation?.CodesysPackages;
                // Packages count as supported whenever the information element exists, even
                // without packages in it.
                version.AreCdsPackagesSupported = specification.CDSPackagesInformation != null;
                version.CdsStoreServer = specification.CDSPackagesInformation?.CDSStoreServer;
            }

            // Add-ons are read after the version's own components because they are appended to
            // that list.
            if (!string.IsNullOrEmpty(version.AddOnList))
            {
                ReadAddOns(version, getFile);
            }

            // Runs after the add-ons are added, so add-on components also get their required
            // components filled.
            CompleteVersion(version);
            return version;
        }

        /// <summary>
        /// Adds the containers of the add-ons for this version, with their contained components, as add-on components.
        /// </summary>
        private void ReadAddOns(InstallerProductConfiguration version, Func<string, string> getFile)
        {
            string productFolder = version.SpecificationProductFolder;
            // The add-on list, its version lists and specifications are all resolved against the
            // product folder.
            version.VersionXmlData.AddOnXmlPath = getFile(Path.Combine(productFolder, version.AddOnList));
            AddOnListManifest addOnList = ReadFile<AddOnListManifest>(version.VersionXmlData.AddOnXmlPath);
            foreach (AddOn addOn in addOnList?.AddOnList ?? new List<AddOn>())
            {
                string versionListPath = getFile(Path.Combine(productFolder, addOn.AddOnVersionList.File));
                // Each version of each add-on adds an entry to AddOnListContent, even when its
                // container is skipped below.
                foreach (AddOnVersion addOnVersion in ReadFile<AddOnVersionList>(versionListPath)?.VersionList ?? new List<AddOnVersion>())
                {
                    var addOnXmlData = new AddOnXmlData
                    {
                        AddOnVersionListXmlPath = versionListPath,
                        RelativeAddOnVersionListXmlPath = addOn.AddOnVersionList.File,
                        RelativeAddOnSpecificationXmlPath = addOnVersion.AddOnSpecificationFile.File,
                        AddOnSpecificationXmlPath = getFile(Path.Combine(productFolder, addOnVersion.AddOnSpecificationFile.File))
                    };
                    version.VersionXmlData.AddOnListContent.Add(addOnXmlData);

                    // An add-on specification without a container seco adds no component.
                    SecoPackage container = ReadFile<AddOnComponentListManifest>(addOnXmlData.AddOnSpecificationXmlPath)?.ContainerComponent?.SecoPackage;
                    if (container == null)
                    {
                        continue;
                    }

                    ComponentInfo component = MapComponent(container);
                    // Containers whose product requirement does not cover this version are
                    // skipped; their entry stays in AddOnListContent.
                    if (!IsRequiredProduct(version, component))
                    {
                        continue;
                    }

                    component.IsContainerSeco = true;
                    component.ListAddOnReleaseNote = addOnVersion.AddOnReleaseNote ?? new List<ElementFileWithLang>();
                    // The container and its directly contained components are marked as add-ons
                    // and added; deeper levels are not added.
                    foreach (ComponentInfo addOnComponent in new[] { component }.Concat(component.ContainedComponents))
                    {
                        addOnComponent.IsAddOn = true;
                        version.Components.Add(addOnComponent);
                    }
                }
            }
        }

        private ComponentInfo MapComponent(SecoPackage package)
        {
            ComponentInfo component = _databaseService.Mapper.Map<SecoPackage, ComponentInfo>(package);
            // Contained packages are mapped recursively, so nesting of any depth is kept under
            // ContainedComponents.
            component.ContainedComponents = package.ContainedComponents?.Select(MapComponent).ToList() ?? new List<ComponentInfo>();
            return component;
        }

        /// <summary>
        /// Fills what the catalogue gives only indirectly: components required by each component, the components of each set,
        /// and the installation state.
        /// </summary>
        private void CompleteVersion(InstallerProductConfiguration version)
        {
            foreach (ComponentInfo component in version.Components)
            {
                // Each requirement resolves to the newest component of that name that is not an
                // add-on and meets the minimum version; unresolved ones are dropped. A component
                // without requirements gets null, not an empty list.
                component.RequiredComponents = component.Requirements?.RequiresSecoAll
                    .Select(required => GetLatestComponent(version, required.Name, required.MinVersion))
                    .Where(required => required != null).ToList();
            }

            foreach (SetInfo set in version.Sets)
            {
                // Set members are taken by name at their newest version; names not found are
                // dropped.
                set.RequiredComponentList = set.ComponentNameList.Select(name => GetLatestComponent(version, name, null))
                    .Where(component => component != null).ToList();
            }
        }

        private static ComponentInfo GetLatestComponent(InstallerProductConfiguration version, string name, Version minVersion)
        {
            // Example: A 1.2 build 5 and A 1.10 build 1 with minimum 1.5 give A 1.10, since 1.2 is
            // below the minimum.
            return version.Components.Where(c => c.Name == name && !c.IsAddOn && !c.IsExternalComponent && (minVersion == null || new Version(c.Version) >= minVersion))
                .OrderBy(c => new Version(c.Version)).ThenBy(c => new Version(c.Build)).LastOrDefault();
        }

        /// <summary>
        /// What the database knows about the installation of a version of the source, and the state of its components.
        /// </summary>
        private void UpdateVersionStatus(InstallerProductConfiguration version)
        {
            // Looks for a stored version with the same label but a different object, so a stored
            // version never updates itself.
            InstallerProductConfiguration stored = InstalledVersions.FirstOrDefault(v => v.Label == version.Label && v != version);
            if (stored != null)
            {
                version.IsInstalled = stored.IsInstalled;
                version.InstalledLanguages = stored.InstalledLanguages;
                // A stored version without a path keeps the path already on this version.
                version.InstallationPath = string.IsNullOrEmpty(stored.InstallationPath) ? version.InstallationPath : stored.InstallationPath;
            }

            UpdateComponentsStatus(version);
        }

        /// <summary>
        /// Whether the database or Windows Installer hold each component as installed, and whether its local offer is unlocked.
        /// </summary>
        private void UpdateComponentsStatus(InstallerProductConfiguration version)
        {
            // add-ons imported into the database since the version was read
            version.Components.AddRange(_databaseService.GetAddOns(version).Where(addOn => addOn.Name != null && version.Components.All(c => c.Label != addOn.Label)));
            foreach (ComponentInfo component in version.Components)
            {
                // Containers are checked in the database, components with a product code through
                // Windows Installer, and the rest in the database under the version's label.
                component.IsInstalled = component.IsContainerSeco
                    ? _databaseService.IsContainerSecoInstalled(component.Label)
                    : component.ProductCode != null
                        ? MsiHandler.GetInstalledVersion(component.ProductCode, out _)
                        : _databaseService.IsBaseComponentInstalled(component.Label, version.Label);
                // A component without a local offer id counts as locked.
                component.IsLocalOfferCodeUnlocked = component.LocalOfferId != null && _localOfferCodeService.IsLocalOfferIdUnlocked(component.LocalOfferId);
            }

            // The version's and its sets' states are recomputed from the new component states.
            version.InstallationStatus = GetProductInstallationStatus(version);
            UpdateSetsStatus(version);
        }

        /// <summary>
        /// A version of the database, completed from the specification files stored with it.
        /// </summary>
        private InstallerProductConfiguration CompleteStoredVersion(InstallerProductConfiguration storedVersion)
        {
            InstallerProductConfiguration version = null;
            try
            {
                string folder = GetStoredVersionPath(storedVersion.Label);
                byte[] specificationFiles = _databaseService.GetProductSpecificationFilesData(storedVersion.Label);
                // Extracts only when the folder has no product list yet, so files already there
                // are reused and ExtractToDirectory does not meet existing files.
                if (!_fileSystemManager.FileExists(Path.Combine(folder, ProductListFileName)) && specificationFiles != null)
                {
                    using (var zip = new ZipArchive(new MemoryStream(specificationFiles)))
                    {
                        zip.ExtractToDirectory(folder);
                    }
                }

                var versions = new List<InstallerProductConfiguration>();
                // The stored folder is read as a catalogue of its own, with this version's product
                // list at its root.
                ReadCatalogue(relativePath => Path.Combine(folder, relativePath), new List<ProductInfo>(), versions);
                version = versions.FirstOrDefault(v => v.Label == storedVersion.Label);
            }
            catch (Exception exception)
            {
                // Any failure while extracting or reading is logged, and the database record is
                // used as it stands.
                UpdateLog.Error(exception.Message + System.Environment.NewLine + exception.StackTrace);
            }

            if (version == null)
            {
                version = storedVersion;
            }
            else
            {
                // The installation data and the component list come from the database; the
                // catalogue gives the rest.
                version.IsInstalled = storedVersion.IsInstalled;
                version.State = storedVersion.State;
                version.InstalledLanguages = storedVersion.InstalledLanguages;
                version.InstallationPath = storedVersion.InstallationPath;
                version.Components = storedVersion.Components;
            }

            // Required components, states and folders are worked out for both outcomes.
            CompleteVersion(version);
            UpdateComponentsStatus(version);
            UpdateInstallDirs(version);
            return version;
        }

        private string DownloadCatalogueFile(string cataloguePath, string relativePath)
        {
            string localPath = Path.Combine(cataloguePath, relativePath);
            Uri serverUri = new Uri(_downloadService.GetServerUri(), relativePath.Replace('\\', '/'));
            // A file already cached, or not answered by the server, is not downloaded. The local
            // path is returned either way, and ReadFile treats a missing file as absent.
            if (!_fileSystemManager.FileExists(localPath) && _downloadService.GetServerResponse(serverUri))
            {
                _downloadService.StartDownload(serverUri, new Uri(localPath));
            }

            return localPath;
        }

        private static T ReadFile<T>(string path)
        {
            // A missing file gives the default, null for the manifest types, which callers treat
            // as empty.
            return File.Exists(path) ? GenericSerializer<T>.ReadManifestFromFile(path, typeof(T)) : default(T);
        }

        private static Dictionary<string, string> GetLanguages(ProductLanguages languages)
        {
            // Maps each language tag to its installer parameter; no languages give an empty
            // dictionary.
            return languages?.Languages?.ToDictionary(language => language.Tag, language => language.InstallerParameter) ?? new Dictionary<string, string>();
        }

        private static string GetStoredVersionPath(string label)
        {
            return Path.Combine(Utility.WebInstallerPath, "SelectedVersions", label);
        }

        #endregion

        private InstallerProductConfiguration FindVersion(string label)
        {
            // Source versions win over stored versions with the same label.
            return AvailableVersions.FirstOrDefault(version => version.Label == label) ?? InstalledVersions.FirstOrDefault(version => version.Label == label);
        }

        /// <summary>
        /// Whether the component's product requirement names the version's product (or the product name its components require)
        /// and its version range holds the version; a component without one fits every product.
        /// </summary>
        private static bool IsRequiredProduct(InstallerProductConfiguration version, ComponentInfo component)
        {
            var productVersion = new Version(version.Version);
            // A version may name another product for its components' requirements; otherwise its
            // own name is matched.
            string productName = string.IsNullOrEmpty(version.ComponentsRequiredProductName) ? version.Name : version.ComponentsRequiredProductName;
            List<RequiresEntry> requiredProducts = component.Requirements?.RequiresProduct ?? new List<RequiresEntry>();
            // Bounds are inclusive: with minimum 2.0 and maximum 3.0, versions 2.0 through 3.0
            // match, and 3.0.1 does not.
            return requiredProducts.Count == 0 || requiredProducts.Any(required => required.Name == productName &&
                                                                                   (required.MinVersion == null || productVersion >= required.MinVersion) &&
                                                                                   (required.MaxVersion == null || productVersion <= required.MaxVersion));
        }

        private bool IsUsedByOtherVersion(ComponentInfo component, string productLabel)
        {
            // Compares by label; a null productLabel makes every installed version count.
            return InstalledVersions.Any(version => version.Label != productLabel && version.IsInstalled &&
                                                    version.Components.Any(c => c.Label == component.Label && c.IsInstalled));
        }
    }
}
