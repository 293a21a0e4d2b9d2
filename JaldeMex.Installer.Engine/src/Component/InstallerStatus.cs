namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// List of values for the InstallerStatus enumeration.
    /// </summary>
    public enum InstallerStatus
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
