using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Progress of the download of a component: percent, name, speed (Mbit/s) and status.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as passed; nothing limits progress to 0..100 or checks that the speed
        /// is positive.
        /// </summary>
        public DownloadProgressEventArgs(int progress, string componentName, double downloadSpeed, DownloadStatus status)
        {
            Progress = progress;
            ComponentName = componentName;
            DownloadSpeed = downloadSpeed;
            Status = status;
        }

        public int Progress { get; }

        public string ComponentName { get; }

        public double DownloadSpeed { get; }

        public DownloadStatus Status { get; }
    }
}
