/*
 * Declares the Get-AvailableCDSPackages command: the parser fills the id and version of an
 * installed product.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-AvailableCDSPackages", HelpText = "List CoDeSys Packages of installed product")]
    public class AvailableCDSPackages : OptionsHelper
    {
        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        /// <summary>
        /// Unlike the other listing verbs here, the version is required, and there is no source or
        /// build option.
        /// </summary>
        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }
    }
}
