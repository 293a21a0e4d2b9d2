/*
 * Defines the UnInstall-AddOns verb, which removes add-ons of an installed product by label. It
 * implements IUnInstallAddOns, so ICommandHandler.UnInstallAddOns takes it just as it takes
 * UnInstallLatestAddOns.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Utilities.CommandLineParser;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("UnInstall-AddOns", HelpText = "Uninstall AddOns by label")]
    public class UnInstallAddOns : OptionsHelper, IUnInstallAddOns
    {
        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        [Option("addOns", Separator = ';', Required = true, HelpText = "AddOns to uninstall (example: LogicBuilder_5.0.0.0_12.4.5.8;Core_5.2.3.1_1.2.8.7;Vijeo_5.0.0.0_98.1.5.3)")]
        public IEnumerable<string> AddOns { get; set; }

        [Option("ignorePendingActions", Required = false, Default = false, HelpText = "Ignore and delete Pending Actions of former executions.")]
        public bool IgnorePendingActions { get; set; }
    }
}
