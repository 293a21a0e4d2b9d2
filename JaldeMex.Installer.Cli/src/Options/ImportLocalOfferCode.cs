/*
 * Declares the Import-LocalOfferCode verb, whose single required option is the code to import.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Import-LocalOfferCode", HelpText = "Import local offer code to unlock components of versions installed later")]
    public class ImportLocalOfferCode : OptionsHelper
    {
        [Option("code", Required = true, HelpText = "Valid Local Offer Code")]
        public string Code { get; set; }
    }
}
