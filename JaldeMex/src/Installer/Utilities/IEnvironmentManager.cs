using System.Security.Permissions;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Interface defining a layer between the actual thing for testability etc.
    /// </summary>
    public interface IEnvironmentManager
    {
        /// <summary>
        /// Terminates the process with the specified exit code.
        /// </summary>
        /// <param name="exitCode">The exit code of the console application</param>
        void Exit(int exitCode);
    }
}
