/*
 * Immutable result of one download attempt: the file name, whether the downloaded file is ready to
 * use, and whether the process was cancelled.
 */
using System;

namespace JaldeMex.Installer.Engine.Download
{
    public class DownloadFileResponseEventArgs : EventArgs
    {
        public DownloadFileResponseEventArgs(string fileName, bool isFileReadyToUse, bool isProcessCanceled)
        {
            FileName = fileName;
            IsFileReadyToUse = isFileReadyToUse;
            IsProcessCanceled = isProcessCanceled;
        }

        public string FileName { get; }

        public bool IsFileReadyToUse { get; }

        public bool IsProcessCanceled { get; }
    }
}
