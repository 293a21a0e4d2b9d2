using System;

namespace JaldeMex.DownloadBrick
{
    /// <summary>
    /// What <see cref="RemoteFileExplorer"/> found out about a remote file.
    /// </summary>
    public class RemoteFileInfo
    {
        /// <summary>
        /// Only this assembly builds instances. A null exception means the file was reached.
        /// </summary>
        internal RemoteFileInfo(Exception exceptionCaughtDuringLastRetrieval)
        {
            ExceptionCaughtDuringLastRetrieval = exceptionCaughtDuringLastRetrieval;
        }

        /// <summary>
        /// True if the file could be reached.
        /// </summary>
        public bool IsValid => ExceptionCaughtDuringLastRetrieval == null;

        /// <summary>
        /// Why the file could not be reached; null if it could.
        /// </summary>
        public Exception ExceptionCaughtDuringLastRetrieval { get; }
    }
}
