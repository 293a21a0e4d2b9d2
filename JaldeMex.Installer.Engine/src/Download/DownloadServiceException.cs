using System;

namespace JaldeMex.Installer.Engine.Download
{
    /// <summary>
    /// A file could not be downloaded from the server.
    /// </summary>
    public class DownloadServiceException : Exception
    {
        /// <summary>
        /// Only a message is kept, with no inner exception.
        /// </summary>
        public DownloadServiceException(string message) : base(message)
        {
        }
    }
}
