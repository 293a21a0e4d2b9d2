/*
 * Declares the Remove-CDSPackage verb, the counterpart of Install-CDSPackage, which removes a
 * CoDeSys package from a product version. All three of its options are required.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Remove-CDSPackage", HelpText = "Remove CoDeSys Package from product")]
    public class RemoveCDSPackage : OptionsHelper
    {
        [Option("cdsPackageLabel", Required = true, HelpText = "Label of CDSPackage to uninstall (example: CODESYS Profiler_1.2.0.0), list of CDSPackage labels is available by command Get-AvailableCDSPackages")]
        public string CDSPackageLabel { get; set; }

        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required =true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }
    }
}
