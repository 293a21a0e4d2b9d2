using System.Collections.Generic;

namespace JaldeMex.Platform.DigitalSignatures.Common
{
    /// <summary>
    /// Represents a file for additional verifications.
    /// </summary>
    public interface IAdditionalFile
    {
        /// <summary>
        /// Name of the file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Accepted hashes of the file.
        /// </summary>
        IEnumerable<string> Hashes { get; }
    }
}
