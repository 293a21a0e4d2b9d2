using System;

namespace JaldeMex.DownloadBrick
{
    /// <summary>
    /// The signature of a downloaded file was checked and found wrong.
    /// </summary>
    public class DownloadedFileHasWrongSignatureException : Exception
    {
        /// <summary>
        /// Carries only the message, with no inner exception.
        /// </summary>
        public DownloadedFileHasWrongSignatureException(string message) : base(message)
        {
        }
    }
}
