namespace JaldeMex.Installer.Helper
{
    /// <summary>
    /// Starts processes for the installer window; the window hands in the implementation.
    /// </summary>
    public interface IDispatcherProcess
    {
        /// <summary>
        /// Opens a file or a folder with its default program.
        /// </summary>
        void StartProcess(string path, bool hideWindow);

        /// <summary>
        /// Restarts the computer.
        /// </summary>
        void StartRestartProcess();
    }
}
