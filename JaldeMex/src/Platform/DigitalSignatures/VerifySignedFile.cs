/*
 * Reads the signing certificate of a file and checks its Authenticode signature through
 * WinVerifyTrust with the generic verify v2 action. The native return code is mapped to a
 * VerificationTrustResults value. The caller chooses whether revocation is checked for the whole
 * chain or not at all. If the wintrust library or its entry point cannot be loaded, the failure is
 * written to the caller's log and ProviderUnknown is returned instead of an exception.
 */
using JaldeMex.Platform.DigitalSignatures.Common;
using JaldeMex.Platform.DigitalSignatures.Tools;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace JaldeMex.Platform.DigitalSignatures
{
    /// <summary>
    /// Reads and verifies the Authenticode signature of a file.
    /// </summary>
    public static class VerifySignedFile
    {
        /// <summary>
        /// Gets the signing certificate of a file.
        /// </summary>
        public static X509Certificate2 GetX509Certificate(string file)
        {
            // Wraps the certificate taken from the signature in an X509Certificate2 so callers get
            // its richer members, such as Subject.
            return new X509Certificate2(X509Certificate.CreateFromSignedFile(file));
        }

        /// <summary>
        /// Verifies the signature of a file with WinVerifyTrust. Where the trust provider (wintrust.dll) does not exist,
        /// the file stays unverified (ProviderUnknown).
        /// </summary>
        public static VerificationTrustResults Verify(string file, bool checkRevocation, IList<string> log)
        {
            try
            {
                // The using block disposes the trust data even though the method returns from
                // inside it.
                using (var data = new WinTrustData(file, checkRevocation ? RevocationCheckFlags.WholeChain : RevocationCheckFlags.None))
                {
                    // The raw uint from WinVerifyTrust is translated by ToTrustResult below.
                    return ToTrustResult(NativeMethods.WinVerifyTrust(IntPtr.Zero, NativeMethods.WintrustActionGenericVerifyV2, data));
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Only a missing library or entry point is caught here; every other exception
                // reaches the caller.
                log.Add("Trust provider not available: " + ex.Message);
                return VerificationTrustResults.ProviderUnknown;
            }
        }

        /// <summary>
        /// Only a result of 0 gives Success. For example, 0x800B0100 gives FileNotSigned, and any
        /// code not listed falls to SubjectNotTrusted, so an unknown failure is never reported as
        /// valid.
        /// </summary>
        private static VerificationTrustResults ToTrustResult(uint result)
        {
            switch (result)
            {
                case 0x00000000:
                    return VerificationTrustResults.Success;
                case 0x800B0001: // TRUST_E_PROVIDER_UNKNOWN
                    return VerificationTrustResults.ProviderUnknown;
                case 0x800B0002: // TRUST_E_ACTION_UNKNOWN
                    return VerificationTrustResults.ActionUnknown;
                case 0x800B0003: // TRUST_E_SUBJECT_FORM_UNKNOWN
                    return VerificationTrustResults.SubjectFormUnknown;
                case 0x800B0100: // TRUST_E_NOSIGNATURE
                    return VerificationTrustResults.FileNotSigned;
                case 0x800B0111: // TRUST_E_EXPLICIT_DISTRUST
                    return VerificationTrustResults.SubjectExplicitlyDistrusted;
                case 0x80096010: // TRUST_E_BAD_DIGEST
                    return VerificationTrustResults.SignatureOrFileCorrupt;
                case 0x800B0101: // CERT_E_EXPIRED
                    return VerificationTrustResults.SubjectCertExpired;
                case 0x800B010C: // CERT_E_REVOKED
                    return VerificationTrustResults.SubjectCertificateRevoked;
                case 0x800B0109: // CERT_E_UNTRUSTEDROOT
                    return VerificationTrustResults.UntrustedRoot;
                default: // TRUST_E_SUBJECT_NOT_TRUSTED and all other errors
                    return VerificationTrustResults.SubjectNotTrusted;
            }
        }
    }
}
