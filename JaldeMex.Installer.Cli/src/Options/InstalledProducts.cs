/*
 * Declares the Get-InstalledProductList verb, which takes no options beyond the flag inherited
 * from OptionsHelper.
 */
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-InstalledProductList", HelpText = "List installed products")]
    public class InstalledProducts : OptionsHelper
    {
    }
}
