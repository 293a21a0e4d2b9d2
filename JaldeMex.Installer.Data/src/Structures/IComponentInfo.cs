namespace JaldeMex.Installer.Data.Structures
{
    /// <summary>
    /// The identity of a component (seco) as the database and the pending actions see it.
    /// </summary>
    public interface IComponentInfo
    {
        /// <summary>
        /// ComponentInfo answers this with its own hiding Label, set in FromPackage.
        /// </summary>
        string Label { get; }

        string Name { get; }

        string ProductCode { get; }

        string Architecture { get; }
    }
}
