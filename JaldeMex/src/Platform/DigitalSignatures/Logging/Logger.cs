using System;
using JaldeMex.Installer.Logging;

namespace JaldeMex.Platform.DigitalSignatures.Logging
{
    /// <summary>
    /// Writes the messages of the digital signatures library to the installer log.
    /// </summary>
    internal static class Logger
    {
        public static void Error(string message, Exception exception)
        {
            UpdateLog.Error(message + " " + exception);
        }

        /// <summary>
        /// Warnings go to the info level of UpdateLog and are marked only by the prefix.
        /// </summary>
        public static void Warn(string message)
        {
            UpdateLog.Info("Warning: " + message);
        }
    }
}
