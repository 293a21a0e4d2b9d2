/*
 * Declares the Get-MEIVersionNumber verb, which reports the installed installer version and takes
 * no options of its own.
 */
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Get-MEIVersionNumber", HelpText = "Get installed Installer version")]
    public class MeiVersion :OptionsHelper
    {
    }
}
