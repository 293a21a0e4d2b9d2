/*
 * Plain settable holder for a product's source, ID, version and build, exposed through
 * IUninstallDetails.
 */
using JaldeMex.Installer.Cli.Options;

namespace JaldeMex.Installer.Cli
{
    class ProductDetails : IUninstallDetails
    {
        public string Source { get; set; }
        public string ProductId { get; set; }
        public string Version { get; set; }
        public string Build { get; set; }
    }
}
