/*
 * Declares the Get-AvailableAddOns command: the command-line parser fills these properties from
 * the named options and hands them on through IProductDetails.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-AvailableAddOns", HelpText = "List AddOns of specified product version")]
    public class AvailableAddOns : OptionsHelper, IProductDetails
    {
        /// <summary>
        /// Default is the string "Online" taken from nameof(SourceMode.Online), not an enum value.
        /// A path to a product list file replaces it.
        /// </summary>
        [Option("source", Default = nameof(SourceMode.Online), Required = false, HelpText = "Change preselected installation source (example 1 USB: E:\\ProductList.sepl example 2: C:\\ExampleFolder\\ProductList.sepl)")]
        public string Source { get; set; }

        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        /// <summary>
        /// Not required, so it stays null when omitted; the example shows the expected four-part
        /// form.
        /// </summary>
        [Option("productVersion", Required = false, HelpText = "Version of the product, by default the latest version is used, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        /// <summary>
        /// Also optional and null when omitted; it selects a build within the chosen version.
        /// </summary>
        [Option("productBuild", Required = false, HelpText = "Build of the version, by default the latest build is used, list of builds is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 18.11.15.01)")]
        public string Build { get; set; }
    }
}
