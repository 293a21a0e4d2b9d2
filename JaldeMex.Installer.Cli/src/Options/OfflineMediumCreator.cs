/*
 * Declares the CreateOfflineMedium verb, which builds an offline installation medium for one
 * product. Only the product id is required. Destination, version, build and help-file inclusion
 * are optional, and the source is described as online only.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("CreateOfflineMedium", HelpText = "Create an offline medium")] 
    public class OfflineMediumCreator : OptionsHelper, IProductDetails
    {
        /// <summary>
        /// The Default is null even though the help text names a Downloads folder, so that folder
        /// is not set by this attribute.
        /// </summary>
        [Option("destinationPath", Required = false, Default = null,
            HelpText = "(Default: C:\\Users\\User\\Downloads\\OfflineMedium) Change preselected destination folder")]
        public string DestinationPath { get; set; }

        /// <summary>
        /// Defaults to "Online", the only value its help text allows, whereas the install verbs
        /// also accept a .sepl path here.
        /// </summary>
        [Option("source", Required = false, Default = "Online",
            HelpText = "Only Online")]
        public string Source { get; set; }

        [Option("productId", Required = true, 
            HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = false, 
            HelpText = "Version of the product, by default the latest version is used, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        [Option("productBuild", Required = false,
            HelpText = "Build of the version, by default the latest build is used, list of builds is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 18.11.15.01)")]
        public string Build { get; set; }

        /// <summary>
        /// Off by default. Per the help text, setting it adds help files to the medium at a cost in
        /// time and disk space.
        /// </summary>
        [Option("includeHelpFiles", Required = false, Default = false,
            HelpText = "Downloads help files to be able to use help offline. Attention: time and disk space consuming! Only recommended if no internet connection available.")]
        public bool IncludeHelpFiles { get; set; }
    }
}
