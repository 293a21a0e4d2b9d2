/*
 * Abstract base that every options class here derives from, so each verb carries the
 * ignoreDigitalSignatureCheckNotification flag, which is false unless given.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    public abstract class OptionsHelper
    {
        [Option("ignoreDigitalSignatureCheckNotification", Default = false, Required =false, 
            HelpText = "Ignore digital signature issue of dll files. ")]
        public bool IgnoreDigitalSignatureCheckNotification { get; set; }
    }
}
