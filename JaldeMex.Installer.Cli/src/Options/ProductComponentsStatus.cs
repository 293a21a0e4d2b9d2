/*
 * Declares the Get-ProductDetailedList verb, which lists product, component and set details.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-ProductDetailedList", HelpText = "List detailed information about product, components and sets")]
    public class ProductComponentsStatus : OptionsHelper
    {
        /// <summary>
        /// The option is spelled configPath but fills JsonOutputPath. It is optional, with no
        /// Default declared.
        /// </summary>
        [Option("configPath", Required = false, 
            HelpText = "Local path where configuration file will be saved (example C:\\ExampleFolder)")]
        public string JsonOutputPath { get; set; }
    }
}
