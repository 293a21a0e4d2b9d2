namespace JaldeMex.Installer.Engine.Facade
{
    /// <summary>
    /// This enumeration contains the installer mode possibilities
    /// </summary>
    public enum InstallModeDto
    {
        /// <summary>
        /// Unlimited is the default value, 0.
        /// </summary>
        Unlimited,
        UniqueVersion,
        UniqueSystem
    }
}
