using System;

namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// Selecting, downloading, installing or removing components failed.
    /// </summary>
    public class ComponentServiceException : Exception
    {
        public ComponentServiceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so the log shows what actually went
        /// wrong.
        /// </summary>
        public ComponentServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
