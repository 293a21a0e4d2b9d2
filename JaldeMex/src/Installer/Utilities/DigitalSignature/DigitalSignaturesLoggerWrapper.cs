using JaldeMex.Installer.Logging;

namespace JaldeMex.Installer.Utilities.DigitalSignature
{
    /// <summary>
    /// Writes the messages of the digital signature check to the installer log.
    /// </summary>
    public class DigitalSignaturesLoggerWrapper
    {
        /// <summary>
        /// Static, so the log path is available before any wrapper exists; both members forward to
        /// UpdateLog.
        /// </summary>
        public static string GetLogFilePath()
        {
            return UpdateLog.GetInstallerLogFilePath();
        }

        public void Info(string message)
        {
            UpdateLog.Info(message);
        }
    }
}
