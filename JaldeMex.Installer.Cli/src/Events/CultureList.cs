namespace JaldeMex.Installer.Cli.Events
{
    /// <summary>
    /// The cultures the command-line program runs in, by their locale id.
    /// </summary>
    public enum CultureList
    {
        /// <summary>
        /// 1033 is the Windows locale id for English (United States).
        /// </summary>
        English = 1033
    }
}
