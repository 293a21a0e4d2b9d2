using System;

namespace JaldeMex.Installer.Engine.Extractor
{
    /// <summary>
    /// A seco or zip file could not be extracted.
    /// </summary>
    public class ExtractorServiceException : Exception
    {
        /// <summary>
        /// The original failure is kept as the inner exception.
        /// </summary>
        public ExtractorServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
