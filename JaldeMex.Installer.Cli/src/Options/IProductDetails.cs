/*
 * Identifies a product to act on: source, product id, version and build.
 */
namespace JaldeMex.Installer.Cli.Options
{
    public interface IProductDetails
    {
        string Source { get; set; }
          
        string ProductId { get; set; }

        string Version { get; set; }

        string Build { get; set; }
    }
}
