namespace JaldeMex.Installer.Engine.Facade
{
    /// <summary>
    /// List of possible status for the InstallerStatus component.
    /// </summary>
    public enum InstallerStatusDto
    {
        /// <summary>
        /// Not running. Executions paused.
        /// </summary>
        Paused,

        /// <summary>
        /// Not running. Executions canceled.
        /// </summary>
        Canceled,

        /// <summary>
        /// Running executions and installations.
        /// </summary>
        Running,

        /// <summary>
        /// Completed without issues.
        /// </summary>
        Completed
    }
}
