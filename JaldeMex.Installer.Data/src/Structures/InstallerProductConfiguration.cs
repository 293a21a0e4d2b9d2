/*
 * Holds one product version as a mutable bag of catalogue data, installation settings and
 * selection state, with no behaviour of its own. It satisfies IInstallerProductConfiguration
 * through Id, Label, Name, Version, Build, State, InstallationPath and
 * ComponentsRequiredProductName, the fields the database keeps. Components, Sets,
 * AvailableLanguages, SelectedLanguages and AdvertisementFile start empty. Every other reference
 * property starts null until something assigns it.
 */
namespace JaldeMex.Installer.Data.Structures
{
    using System.Collections.Generic;
    using Manifest;
    using Manifest.PackageCompatibilty;
    using Manifest.ProductVersionList;
    using Manifest.VersionSpecification;
    using Utilities;

    /// <summary>
    /// A product version: what the catalogue says about it, its components and sets, and how it is installed.
    /// </summary>
    public class InstallerProductConfiguration : IInstallerProductConfiguration
    {
        /// <summary>
        /// Product id (the database stores it as the product's name).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Unique name of the version and build, made from the product specification file.
        /// </summary>
        public string Label { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Build { get; set; }

        public string State { get; set; }

        public TranslatableElement VersionName { get; set; }

        public TranslatableElement NameWithTranslations { get; set; }

        public TranslatableElement DisplayNameWithTranslations { get; set; }

        public TranslatableElement DescriptionWithTranslations { get; set; }

        public bool IsInstalled { get; set; }

        public bool IsFieldTestVersion { get; set; }

        public InstallationStatus InstallationStatus { get; set; }

        public List<ComponentInfo> Components { get; set; } = new List<ComponentInfo>();

        public List<SetInfo> Sets { get; set; } = new List<SetInfo>();

        public CodesysPackages CodesysPackages { get; set; }

        public bool AreCdsPackagesSupported { get; set; }

        public string CdsStoreServer { get; set; }

        /// <summary>
        /// The product list (XML) the version was read from.
        /// </summary>
        public string InstallerConfigurations { get; set; }

        public string ProductSpecification { get; set; }

        public string AddOnList { get; set; }

        public string SpecificationProductFolder { get; set; }

        public string VersionSpecificationFolder { get; set; }

        public ProductXmlData ProductXmlData { get; set; }

        public VersionXmlData VersionXmlData { get; set; }

        public string PublicKey { get; set; }

        public string MeiMinimumInstalledVersion { get; set; }

        public string ComponentsRequiredProductName { get; set; }

        public RepositoryServiceConfig RepositoryServiceConfig { get; set; }

        public string InstallationPath { get; set; }

        public string InstallDirX64 { get; set; }

        public string InstallDirX86 { get; set; }

        public string InstallationDriveAdditionalComponents { get; set; }

        /// <summary>
        /// MsiInstallerComponentHandler.Install passes this to every component as
        /// CUSTOMINSTALLATIONFOLDER, even when it is null. Converters.GetCustomInstallFolder
        /// produces values of this form, for example V2.1 from version 2.1.3.0.
        /// </summary>
        public string CustomInstallFolder { get; set; }

        public string DefaultNameForInstallationPath { get; set; }

        public bool IsInstallDirSelectable { get; set; }

        public int MaxInstallDirLength { get; set; }

        public bool IsOptionalComponentsDriveSelectable { get; set; }

        public string DocumentationPath { get; set; }

        /// <summary>
        /// Language tag to installer parameter.
        /// </summary>
        public Dictionary<string, string> AvailableLanguages { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Install joins the values, not the keys, with commas into ADDLOCAL, but only for
        /// components that support language feature modification. For example, values LangEN and
        /// LangDE give ADDLOCAL=LangEN,LangDE.
        /// </summary>
        public Dictionary<string, string> SelectedLanguages { get; set; } = new Dictionary<string, string>();

        public string InstalledLanguages { get; set; }

        public string DefaultLanguage { get; set; }

        /// <summary>
        /// Install passes this string unchanged as REMOVE, and only when it is neither null nor
        /// empty, so it is used as one already formatted value.
        /// </summary>
        public string LanguagesForUninstallation { get; set; }

        public bool OnlineHelpAvailable { get; set; }

        public string OnlineHelpServer { get; set; }

        public string OnlineHelpProduct { get; set; }

        public string OnlineHelpVersion { get; set; }

        public string OnlineHelpDownloadPath { get; set; }

        public int MaxHelpDownloadPathLength { get; set; }

        public string HelpDownloadPathRegistryKey { get; set; }

        public bool IsHelpDownloadPathSelectable { get; set; }

        public bool HasAdvertisement { get; set; }

        public string AdvertisementHtml { get; set; }

        public List<string> AdvertisementFile { get; set; } = new List<string>();
    }
}
