/*
 * Declares the Continue-PendingActions verb, which takes no options of its own.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Continue-PendingActions", HelpText = "Execute pending actions of former executions")]
    public class ContinuePendingActions : OptionsHelper
    {
    }
}
