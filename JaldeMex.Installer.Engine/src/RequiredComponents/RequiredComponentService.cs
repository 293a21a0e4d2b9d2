using System;
using Microsoft.Win32;

namespace JaldeMex.Installer.Engine.RequiredComponents
{
    /// <summary>
    /// Checks the system components (frameworks) that components of a product require.
    /// </summary>
    public class RequiredComponentService : IDisposable
    {
        /// <summary>
        /// Whether the given .NET Framework version (e.g. "v3.5") is installed, as its setup key in the registry says.
        /// </summary>
        public static bool IsDotNetVersionInstalled(string version)
        {
            // A missing key reads as 0, and only an Install value of exactly 1 counts as
            // installed. A 32-bit process sees the redirected 32-bit registry view.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\" + version))
            {
                return Convert.ToInt32(key?.GetValue("Install") ?? 0) == 1;
            }
        }

        public void Dispose()
        {
        }
    }
}
