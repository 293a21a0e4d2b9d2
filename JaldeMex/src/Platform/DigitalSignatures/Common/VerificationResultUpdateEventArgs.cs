using System;

namespace JaldeMex.Platform.DigitalSignatures.Common
{
    /// <summary>
    /// Carries the result of one verified file.
    /// </summary>
    public class VerificationResultUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The result is the same instance the service stores in VerifiedFiles.
        /// </summary>
        public VerificationResultUpdateEventArgs(IVerificationResult result)
        {
            Result = result;
        }

        public IVerificationResult Result { get; private set; }
    }
}
