namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Ends the process through System.Environment.
    /// </summary>
    public class EnvironmentManager : IEnvironmentManager
    {
        /// <summary>
        /// Ends the process at once, so no code after a call to Exit ever runs.
        /// </summary>
        public void Exit(int exitCode) => System.Environment.Exit(exitCode);
    }
}
