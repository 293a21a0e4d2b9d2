/*
 * Declares the Install-Components verb, which installs named components of one product. Only the
 * product id and the component list are required. Source, version, build and languages are
 * optional, as are the checksum and pending-action flags and the overrides for application path,
 * help path, additional-component drive and offline help languages. Every list option is declared
 * with ';' as its separator. The class implements IInstallableComponents and IProductDetails,
 * whose members these properties must supply.
 */
using System.Collections.Generic;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options 
{
    [Verb("Install-Components", HelpText = "Install component/s by name")]
    public class InstallComponents : OptionsHelper, IInstallableComponents, IProductDetails
    {
        [Option("source", Default = "Online", Required = false,
            HelpText =
                "Change preselected installation source (example 1 USB: E:\\ProductList.sepl example 2: C:\\ExampleFolder\\ProductList.sepl)")]
        public string Source { get; set; }

        [Option("productId", Required = true, 
            HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        /// <summary>
        /// Optional, yet unlike Install-Product and Install-LatestComponents, its help text names
        /// no latest-version fallback, and no Default is declared.
        /// </summary>
        [Option("productVersion", Required = false, 
            HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        [Option("productBuild", Required = false,
            HelpText = "Build of the version, list of builds is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 18.11.15.01)")]
        public string Build { get; set; }

        [Option("languages", Separator = ';', Required = false, 
            HelpText = "Languages which should be installed, by default all available languages are installed (example: en;fr;de;ch)")]
        public IEnumerable<string> Languages { get; set; }

        [Option("components", Separator = ';', Required = true, 
            HelpText = "Names of components to install (example: LogicBuilder_1.0.0.0_12.4.5.8;Core_1.2.3.1_1.2.8.7;Vijeo_1.0.0.0_98.1.5.3)")]
        public IEnumerable<string> Components { get; set; }

        [Option("ignoreWrongChecksumOrSignatures", Required = false, Default = false,
            HelpText = "Ignore wrong checksum or signature issue of components and continue installation. Using this option could be a security issue and is only recommended if installation package was received from trusted source.")]
        public bool IgnoreWrongChecksumOrSignatures { get; set; }

        /// <summary>
        /// Per its help text, setting this flag deletes pending actions left by earlier runs
        /// instead of keeping them. It is false unless given.
        /// </summary>
        [Option("ignorePendingActions", Required = false, Default = false,
            HelpText = "Ignore and delete Pending Actions of former executions.")]
        public bool IgnorePendingActions { get; set; }

        [Option("installationPathApplication", Required = false,
            HelpText = "Set the applications installation path (example: \"C:\\NewApplicationPath\") ")]
        public string InstallationPathApplication { get; set; }

        /// <summary>
        /// The command-line option is spelled installationPathHelp, while the property is
        /// InstallationPathOlh. The spelling comes from the attribute string, so renaming the
        /// property does not change it.
        /// </summary>
        [Option("installationPathHelp", Required = false,
            HelpText = "Set the installation path for help (example: \"C:\\NewHelpFilePath\") ")]
        public string InstallationPathOlh { get; set; }

        [Option("installationDriveAdditionalComponents", Required = false,
            HelpText = "Set the installation drive for additional components (example: \"D:\\\") ")]
        public string InstallationDriveAdditionalComponents { get; set; }

        /// <summary>
        /// This list is separate from Languages. Help languages for offline use are set here on
        /// their own, split on ';' like 'en;fr;de;ch'.
        /// </summary>
        [Option("offlineHelpLanguages", Required = false, Separator = ';',
            HelpText = "Installs help files in specified language to be able to use help offline. Attention: time and disk space consuming! Only recommended if no internet connection available. (example: en;fr;de;ch)")]
        public IEnumerable<string> OfflineHelpLanguages { get; set; }
    }
}
