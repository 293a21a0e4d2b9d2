using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace JaldeMex.Platform.DigitalSignatures.Common
{
    public interface IDigitalSignaturesService
    {
        #region Methods (and Properties) on files to verify

        /// <summary>
        /// Returns list of all files successfully verified.
        /// </summary>
        /// <returns>list of successfully verified files.</returns>
        IEnumerable<IVerificationResult> VerifiedFiles { get; }

        // Core system files
        /// <summary>
        /// Returns list of important core system files.
        /// </summary>
        IEnumerable<string> CoreSystemFiles { get; }

        /// <summary>
        /// Returns list of files for additional verifications.
        /// </summary>
        IEnumerable<IAdditionalFile> AdditionalFiles { get; }

        /// <summary>
        /// Specifies to add files reported as important to core system.
        /// </summary>
        /// <param name="files">List of file names.</param>
        void AddCoreSystemFiles(IEnumerable<string> files);

        #endregion

        #region Methods on allowed keys to load

        /// <summary>
        /// Specifies the location of valid public keys as stream.
        /// </summary>
        /// <param name="stream">Arbitrary stream containing keys in structured form.</param>
        void LoadAllowedPublicKeysFromStream(Stream stream);

        /// <summary>
        /// Specifies the location of valid public keys as string.
        /// </summary>
        /// <param name="xmlString">XML formatted stream containing keys in structured form.</param>
        void LoadAllowedPublicKeysFromString(string xmlString);

        /// <summary>
        /// Specifies the location of valid public keys.
        /// </summary>
        /// <param name="fileName">Filename with structured key information</param>
        void LoadAllowedPublicKeysFromFile(string fileName);

        #endregion
        #region Verification support methods

        /// <summary>
        /// Returns information whether list of already verified file contains at least one file which verification result is not satisfactory.
        /// </summary>
        /// <returns>true if there is file with invalid verification result or no files are verified, otherwise false.</returns>
        bool ContainsInvalidResults();

        /// <summary>
        /// Returns information whether list of already verified file with core system attribute contains at least one file which verification result is not satisfactory.
        /// </summary>
        /// <returns>true if there is file with invalid verification result or no files are verified, otherwise false.</returns>
        bool ContainsInvalidCoreSystemResults();

        /// <summary>
        /// Checks if UI popup notification can be suppressed - from properties and globally
        /// </summary>
        /// <returns>True when notification can be suppressed - false when notification can NOT be suppressed</returns>
        bool CanSuppressUiPopupNotification();

        /// <summary>
        /// Precheck if there are any problems with any modules/components and determine initial reaction.
        /// </summary>
        /// <returns>Returns true if verification failed</returns>
        bool InitialReactionRequired();

        #endregion

        #region VerifyNativeModules

        /// <summary>
        /// Runs signature verification for all binary modules in the current process. Use the predicate parameter to filter the modules you want to verify.
        /// </summary>
        /// <param name="predicate">A predicate used to filter the verified modules, use null parameter or return true from the predicate to verify the module.</param>
        void VerifyNativeModules(Func<string, bool> predicate = null);

        /// <summary>
        /// Enables cyclic binary module signature verification and adds the results to the verified files results.
        /// </summary>
        /// <param name="period">The period, in milliseconds, of the cyclic verification.</param>
        /// <param name="predicate">A predicate used to filter the verified modules, use null parameter or return true from the predicate to verify the module.</param>
        void EnableCyclicNativeModulesVerification(int period, Func<string, bool> predicate = null);

        #endregion

        /// <summary>
        /// Waits until all active verifications are finished.
        /// </summary>
        /// <returns>True when there are no verifications in pending state left, false when the method times out</returns>
        bool FinalizePendingVerifications();

        /// <summary>
        /// Waits until all active verifications are finished. This method also waits for cyclic native verification until it cycles off.
        /// Use the millisecondsTimeout to cause the wait to end and get the finalization state.
        /// </summary>
        /// <param name="millisecondsTimeout">The maximum amount of time in milliseconds to wait for the method to return within.</param>
        /// <returns>True when there are no verifications in pending state left, false when the method times out</returns>
        bool FinalizePendingVerifications(int millisecondsTimeout);

        /// <summary>
        /// Checks if there are any pending verifications in the queue.
        /// </summary>
        /// <returns>True when there are verifications in pending state waiting to be resolved.</returns>
        bool PendingVerifications();

        #region Other methods

        /// <summary>
        /// Returns the whole results in human readable format.
        /// </summary>
        /// <param name="asXml">specifies whether to return data as XML or plain text.</param>
        /// <returns>Results in human readable format.</returns>
        string GetReadableInformation(bool asXml = true);

        /// <summary>
        /// Returns information regarding specific file.
        /// </summary>
        /// <param name="verifiedFile">Verified file for which to get the information.</param>
        /// <returns></returns>
        string GetVerificationSummary(IVerificationResult verifiedFile);

        /// <summary>
        /// Shows built-in signing certificate popup.
        /// </summary>
        /// <param name="verifiedFile">File with certificate</param>
        void ShowX509CertificateUI(IVerificationResult verifiedFile);

        #endregion

        #region Events

        // Single verification result is in queue to process.
        event EventHandler<VerificationResultUpdateEventArgs> SingleVerificationResult;
        // Single verification result is not valid.
        event EventHandler<VerificationResultUpdateEventArgs> InvalidVerificationResult;

        #endregion

        /// <summary>
        /// Current warning level.
        /// </summary>
        SignatureVerificationWarningLevel WarningLevel { get; }
    }
}
