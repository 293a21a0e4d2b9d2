namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// A component action (an InstallerAction name) that was not finished and is retried at the next start.
    /// </summary>
    public class ComponentPendingAction
    {
        public string ProductLabel { get; set; }

        public string ProductName { get; set; }

        public string SecoLabel { get; set; }

        public string SecoName { get; set; }

        /// <summary>
        /// Local path of the source the action was started from.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Nothing is validated here; every property stays null until set, so readers must handle
        /// missing values.
        /// </summary>
        public string Action { get; set; }
    }
}
