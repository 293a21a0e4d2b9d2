/*
 * Declares the Get-AvailableLocalOfferCodes verb, which takes no options of its own.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-AvailableLocalOfferCodes", HelpText = "List imported local offer codes")]
    public class AvailableLocalOfferCodes : OptionsHelper
    {
    }
}
