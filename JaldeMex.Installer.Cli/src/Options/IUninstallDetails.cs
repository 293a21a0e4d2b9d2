/*
 * Identifies an installed product by id and version only, with no source or build.
 */
namespace JaldeMex.Installer.Cli.Options
{
    public interface IUninstallDetails
    {
        string ProductId { get; set; }

        string Version { get; set; }
    }
}
