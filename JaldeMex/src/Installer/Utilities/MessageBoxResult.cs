namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Represents the button selected in a message box of the installer.
    /// </summary>
    public enum MessageBoxResult
    {
        /// <summary>
        /// None is the zero value, so a Result never set reads as None.
        /// </summary>
        None,
        Ok,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        Help,
        TryAgain,
        Continue,
        Ignored
    }
}
