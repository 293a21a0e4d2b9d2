using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace JaldeMex.Platform.DigitalSignatures.Common
{
    /// <summary>
    /// Outcome for one verified file. Valid reports the overall operation and Verified reports only
    /// the file check, so check both rather than assuming one implies the other. TrustResult
    /// carries the raw provider or analyzer code. CoreSystemFile corresponds to the core system
    /// attribute that ContainsInvalidCoreSystemResults filters on.
    /// </summary>
    public interface IVerificationResult
    {
        // General verification results
        /// <summary>
        /// File information
        /// </summary>
        FileInfo FileInfo { get; }

        /// <summary>
        /// Result of overall verification operation true/false
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Result of file verification.
        /// </summary>
        bool Verified { get; }

        /// <summary>
        /// Extracted certificate.
        /// </summary>
        X509Certificate2 Certificate { get; }

        /// <summary>
        /// Calculated hash of verified file.
        /// </summary>
        string Hash { get; }

        /// <summary>
        /// Timestamp - verification started
        /// </summary>
        DateTime VerificationStarted { get; }

        /// <summary>
        /// Timestamp - verification duration
        /// </summary>
        TimeSpan VerificationDuration { get; }

        /// <summary>
        /// Provides information as text.
        /// </summary>
        /// <returns></returns>
        string GetTrustResultInfo();

        /// <summary>
        /// Provides text output from Win32 trust provider.
        /// </summary>
        /// <returns></returns>
        string GetDisplayableTrustResultInfo();

        /// <summary>
        /// Provides raw data coming from Win32 trust provider or internal analyzer.
        /// </summary>
        VerificationTrustResults TrustResult { get; }

        /// <summary>
        /// Important core system file result
        /// </summary>
        bool CoreSystemFile { get; }

        /// <summary>
        /// Sets notification to be suppressed
        /// </summary>
        bool SuppressPopup { get; }
    }
}
