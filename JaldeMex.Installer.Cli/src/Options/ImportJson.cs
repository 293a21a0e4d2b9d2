/*
 * Declares the Import-Json verb, which takes a configuration file exported by
 * Get-ProductDetailedList, an optional source ("Online" by default) and an optional build.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Import-Json", HelpText = "Install components listed in configuration file exported by command Get-ProductDetailedList")]
    public class ImportJson : OptionsHelper
    {
        [Option("source", Default = nameof(SourceMode.Online), Required = false, HelpText = "Change preselected installation source (example 1 USB: E:\\ProductList.sepl example 2: C:\\ExampleFolder\\ProductList.sepl)")]
        public string Source { get; set; }

        [Option("jsonPath", Required = true, HelpText = "Path to the configuration file (example: C:\\ExampleFolder\\ComponentList_Product_1.0.0.0_18.11.15.01.json)")]
        public string JsonPath { get; set; }

        /// <summary>
        /// Optional. When omitted the value stays null, and the help text says the build recorded
        /// in the configuration file applies instead.
        /// </summary>
        [Option("productBuild", Required = false, HelpText = "Build of the version, by default the build of the configuration file is used, list of builds is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 18.11.15.01)")]
        public string Build { get; set; }
    }
}
