/*
 * Lists the possible outcomes of a trust verification, each pinned to an explicit number from 0 to
 * 12.
 */
namespace JaldeMex.Platform.DigitalSignatures.Common
{
    /// <summary>
    /// Defines the results of a trust verification.
    /// </summary>
    public enum VerificationTrustResults
    {
        /// <summary>
        /// Zero, so this is the value an unassigned field or default of this enum holds.
        /// </summary>
        None = 0,
        Success = 1,
        SuccessButNotAllowed = 2,
        ProviderUnknown = 3,
        ActionUnknown = 4,
        SubjectFormUnknown = 5,
        SubjectNotTrusted = 6,
        FileNotSigned = 7,
        SubjectExplicitlyDistrusted = 8,
        SignatureOrFileCorrupt = 9,
        SubjectCertExpired = 10,
        SubjectCertificateRevoked = 11,
        UntrustedRoot = 12
    }
}
