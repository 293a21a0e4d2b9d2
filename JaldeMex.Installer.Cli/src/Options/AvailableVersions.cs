/*
 * Declares the Get-AvailableVersions verb, which lists versions for one required product id from
 * the source, "Online" by default.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-AvailableVersions", HelpText = "List versions of specified product available at selected source")]
    public class AvailableVersions : OptionsHelper
    {
        [Option("source", Default = nameof(SourceMode.Online), Required = false, HelpText = "Change preselected installation source (example 1 USB: E:\\ProductList.sepl example 2: C:\\ExampleFolder\\ProductList.sepl)")]
        public string Source { get; set; }

        /// <summary>
        /// Only the product id is asked for, with no version or build, because this verb lists the
        /// versions from which those are later chosen.
        /// </summary>
        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }
    }
}
