using System;

namespace JaldeMex.Installer.WindowsApi.WindowsApi.Msi {

    /// <summary>
    /// A Windows Installer operation ended with an error code
    /// </summary>
    public class MsiInstallerException : Exception {

        /// <summary>
        /// Example message: "Windows Installer error MsiErrorInstallFailure (1603)"; a code not
        /// named in MsiError prints its number twice.
        /// </summary>
        public MsiInstallerException(MsiError msiError)
            : base("Windows Installer error " + msiError + " (" + (uint)msiError + ")") {
        }
    }
}
