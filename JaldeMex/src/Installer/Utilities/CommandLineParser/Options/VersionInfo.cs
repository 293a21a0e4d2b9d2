namespace JaldeMex.Installer.Utilities.CommandLineParser.Options
{
    /// <summary>
    /// Represents the command line version info.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets the sub title.
        /// </summary>
        /// <value>The sub title.</value>
        public string SubTitle { get; set; }
    }
}
