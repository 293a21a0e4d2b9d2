/*
 * Declares the Install-CDSPackage verb, which installs a CoDeSys package, chosen by label, into a
 * product version. The label, product id and version are required, and languages are optional.
 * Unlike most install verbs here, it has no source, build or pending-actions option and implements
 * no interface; it only derives from OptionsHelper.
 */
using System.Collections.Generic;
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    [Verb("Install-CDSPackage", HelpText = "Installs CoDeSys Package")]
    public class InstallCDSPackage : OptionsHelper
    {
        [Option("cdsPackageLabel", Required = true, HelpText = "Label of the CDS Package, list of labels is available by command Get-AvailableCDSPackages")]
        public string CDSPackageLabel { get; set; }

        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }

        /// <summary>
        /// Optional and declared with ';' as separator, so 'en;fr;de;ch' names four languages. Per
        /// the help text, all available languages are installed when the list is left out.
        /// </summary>
        [Option("languages", Separator = ';', Required = false, HelpText = "Languages which should be installed, by default all available languages are installed (example: en;fr;de;ch)")]
        public IEnumerable<string> Languages { get; set; }

        [Option("ignoreWrongChecksumOrSignatures", Required = false, Default = false,
            HelpText = "Ignore wrong checksum or signature issue of components and continue installation. Using this option could be a security issue and is only recommended if installation package was received from trusted source.")]
        public bool IgnoreWrongChecksumOrSignatures { get; set; }
    }
}
