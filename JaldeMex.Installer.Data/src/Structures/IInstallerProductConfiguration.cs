namespace JaldeMex.Installer.Data.Structures
{
    /// <summary>
    /// The product version fields that the database stores.
    /// </summary>
    public interface IInstallerProductConfiguration
    {
        string Id { get; }

        /// <summary>
        /// Has the form ProductId_Version_Build, so Converters.GetProductId recovers Id from it.
        /// </summary>
        string Label { get; }

        string Name { get; }

        string Version { get; }

        string Build { get; }

        string State { get; }

        string InstallationPath { get; }

        string ComponentsRequiredProductName { get; }
    }
}
