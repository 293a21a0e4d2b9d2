/*
 * Declares the short verb 'loc', which unlocks components of an installed product version with a
 * local offer code. All three of its options are required.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    /// <summary>
    /// Implements IUninstallDetails, as Install-AddOn does, so ProductId and Version must supply
    /// that interface's members.
    /// </summary>
    [Verb("loc", HelpText = "Unlock components of installed version")]
    public class LocalOfferCode : OptionsHelper, IUninstallDetails
    {
        [Option("code", Required = true, HelpText = "Valid Local Offer Code")]
        public string Code { get; set; }

        [Option("productId", Required =true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }
    }
}
