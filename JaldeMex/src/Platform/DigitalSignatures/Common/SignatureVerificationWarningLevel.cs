namespace JaldeMex.Platform.DigitalSignatures.Common
{
    /// <summary>
    /// Defines the warning level of signature verification.
    /// </summary>
    public enum SignatureVerificationWarningLevel
    {
        /// <summary>
        /// Error is 0, so an unset or default level reads as Error.
        /// </summary>
        Error = 0,
        Warning = 1,
        Silent = 2
    }
}
