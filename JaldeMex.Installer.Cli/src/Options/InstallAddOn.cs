/*
 * Declares the Install-AddOn verb, which installs one AddOn from a local file into a given product
 * version. Each option string in the attributes is the command-line spelling, and the property
 * beneath it holds the value. The class adds its options to the digital-signature flag it inherits
 * from OptionsHelper.
 */
using JaldeMex.Installer.Utilities.CommandLineParser;
using VerbAttribute = JaldeMex.Installer.Utilities.CommandLineParser.VerbAttribute;

namespace JaldeMex.Installer.Cli.Options
{
    /// <summary>
    /// Also implements IUninstallDetails, as the loc verb does, so these properties must supply
    /// that interface's members.
    /// </summary>
    [Verb("Install-AddOn", HelpText = "Install AddOn from local folder")]
    public class InstallAddOn : OptionsHelper, IUninstallDetails
    {
        [Option("productId", Required = true, HelpText = "Id of the product, list of Ids is available by commands Get-AvailableProducts and Get-InstalledProductList")]
        public string ProductId { get; set; }

        [Option("productVersion", Required = true, HelpText = "Version of the product, list of versions is available by commands Get-AvailableVersions and Get-InstalledProductList (example : 1.0.0.0)")]
        public string Version { get; set; }     

        /// <summary>
        /// This is the only install verb here that takes its AddOn from a single file path, such as
        /// a .seco file, rather than from the Online source or a .sepl product list.
        /// </summary>
        [Option("componentPath", Required =true, HelpText ="Path to the AddOn which should be installed (example: C:\\ExampleFolder\\ExampleAddOn.seco)" )]
        public string ComponentPath { get; set; }

        [Option("ignoreWrongChecksumOrSignatures", Required = false, Default = false, 
            HelpText = "Ignore wrong checksum or signature issue of components and continue installation. Using this option could be a security issue and is only recommended if installation package was received from trusted source.")]
        public bool IgnoreWrongChecksumOrSignatures { get; set; }

        [Option("ignorePendingActions", Required = false, Default = false,
            HelpText = "Ignore and delete Pending Actions of former executions.")]
        public bool IgnorePendingActions { get; set; }
    }
}
