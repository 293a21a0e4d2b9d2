/*
 * Declares the Get-AvailableProducts verb with one optional source. Through nameof, the default is
 * the string "Online", while the help text shows a product list file path as the other kind of
 * value.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-AvailableProducts", HelpText = "List products available at selected source")]
    public class AvailableProducts : OptionsHelper
    {
        [Option("source", Default = nameof(SourceMode.Online), Required = false, HelpText = "Change preselected installation source (example 1 USB: E:\\ProductList.sepl example 2: C:\\ExampleFolder\\ProductList.sepl)")]
        public string Source { get; set; }
    }
}
