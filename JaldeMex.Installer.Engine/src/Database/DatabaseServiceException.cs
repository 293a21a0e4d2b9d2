using System;

namespace JaldeMex.Installer.Engine.Database
{
    /// <summary>
    /// The installer database refused an operation.
    /// </summary>
    public class DatabaseServiceException : Exception
    {
        /// <summary>
        /// Wraps the underlying failure so callers keep its cause as InnerException.
        /// </summary>
        public DatabaseServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
