/*
 * Defines the UnInstall-Sets verb, which removes named sets from a product version and is passed
 * to ICommandHandler.UnInstallSets. Of the uninstall details, it carries only the product id and
 * version.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("UnInstall-Sets", HelpText = "Uninstall set/s")]
    public class UnInstallSets : OptionsHelper, IUninstallDetails
    {
        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        /// <summary>
        /// Set names may contain spaces, so the whole list is quoted on the command line and split
        /// on ';' into entries such as Program Machine Safety.
        /// </summary>
        [Option("sets", Separator = ';', Required = true, HelpText = "Sets to uninstall (example: \"Great Machine components;Program Machine Safety;Advanced Engineering tools\"")]
        public IEnumerable<string> Sets { get; set; }

        [Option("ignorePendingActions", Required = false, Default = false, HelpText = "Ignore and delete Pending Actions of former executions.")]
        public bool IgnorePendingActions { get; set; }
    }
}
