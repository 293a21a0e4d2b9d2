/*
 * Declares the Remove-LocalOfferCode verb, which removes one local offer code. Unlike loc, it
 * takes no product id or version.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Remove-LocalOfferCode", HelpText = "Remove specified local offer code")]
    public class RemoveLocalOfferCode : OptionsHelper
    {
        [Option("code", Required = true, HelpText = "Local Offer Code to be removed")]
        public string Code { get; set; }
    }
}
