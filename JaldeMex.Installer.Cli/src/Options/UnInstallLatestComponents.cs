/*
 * Defines the UnInstall-LatestComponents verb, which picks components by name. Its switches match
 * UnInstallComponents one for one, and both go through IUnInstallComponents to
 * ICommandHandler.UnInstallComponents.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("UnInstall-LatestComponents", HelpText = "Uninstall component/s by name")]
    public class UnInstallLatestComponents : OptionsHelper, IUnInstallComponents
    {
        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        /// <summary>
        /// A required list split on ';', so LogicBuilder;Core;Vijeo yields three names.
        /// </summary>
        [Option("components", Separator = ';', Required = true, HelpText = "Components to install (example: LogicBuilder;Core;Vijeo)")]
        public IEnumerable<string> Components { get; set; }

        /// <summary>
        /// False unless set, as in the other uninstall verbs that offer this switch.
        /// </summary>
        [Option("ignorePendingActions", Required = false, Default = false, HelpText = "Ignore and delete Pending Actions of former executions.")]
        public bool IgnorePendingActions { get; set; }
    }
}
