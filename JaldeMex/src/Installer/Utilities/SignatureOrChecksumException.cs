using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Thrown when a file has a wrong checksum or signature.
    /// </summary>
    public class SignatureOrChecksumException : Exception
    {
        /// <summary>
        /// Only a message is kept; no inner exception is passed on.
        /// </summary>
        public SignatureOrChecksumException(string message) : base(message)
        {
        }
    }
}
