/*
 * Checks files by hashing them with SHA-256, reading their signing certificate and checking the
 * signature through VerifySignedFile. A trusted signature is accepted only if the certificate or
 * one in its chain carries a key from the allowed public key store, and a file can also pass when
 * its name and hash are listed as an allowed additional file. Results collect in a locked list
 * that the queries, the text and XML reports and the repeated native-module check all read. When
 * any invalid result exists, VerifyFiles hands an event log write to Utilities.ContinueAfterDelay.
 */
using JaldeMex.Platform.DigitalSignatures.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;

namespace JaldeMex.Platform.DigitalSignatures
{
    /// <summary>
    /// Verifies the Authenticode signatures of files against the allowed public keys and reports the results.
    /// </summary>
    public sealed class DigitalSignaturesService : IDigitalSignaturesService, IDisposable
    {
        /// <summary>
        /// Every read and write takes a lock on this list itself, because the cyclic check's timer
        /// adds results from a thread-pool thread.
        /// </summary>
        private readonly List<VerificationResult> verifiedFiles = new List<VerificationResult>();

        private readonly AllowedPublicKeysStore allowedPublicKeysStore;

        private readonly ClientEnvironmentInfo clientEnvironmentInfo;

        private readonly DigitalSignatureConfiguration configuration;

        private Timer cyclicVerificationTimer;

        private bool disposed;

        public DigitalSignaturesService(IEnumerable<string> publicKeysXml, IEnumerable<string> allowedKeysFiles, ClientEnvironmentInfo clientEnvironmentInfo, DigitalSignatureConfiguration configuration)
        {
            this.clientEnvironmentInfo = clientEnvironmentInfo ?? throw new ArgumentNullException(nameof(clientEnvironmentInfo));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            allowedPublicKeysStore = new AllowedPublicKeysStore(publicKeysXml, allowedKeysFiles, configuration.ConsiderShellExtensionKeys);
            // The configured level is only the default given to CommandLineTools, whose method
            // returns the level that is kept.
            WarningLevel = new CommandLineTools { DefaultWarningLevel = configuration.WarningLevel }.GetSignatureVerificationWarningLevel();
        }

        public event EventHandler<VerificationResultUpdateEventArgs> SingleVerificationResult;

        public event EventHandler<VerificationResultUpdateEventArgs> InvalidVerificationResult;

        public SignatureVerificationWarningLevel WarningLevel { get; private set; }

        public IEnumerable<IVerificationResult> VerifiedFiles
        {
            get { lock (verifiedFiles) return verifiedFiles.ToList(); }
        }

        public IEnumerable<string> CoreSystemFiles
        {
            get { return allowedPublicKeysStore.GetCoreSystemFiles(); }
        }

        public IEnumerable<IAdditionalFile> AdditionalFiles
        {
            get { return allowedPublicKeysStore.GetAllowedAdditionalFiles().Select(l => new AdditionalFile(l.Filename, l.Hash)).ToList(); }
        }

        public void AddCoreSystemFiles(IEnumerable<string> files)
        {
            allowedPublicKeysStore.AddCoreSystemFiles(files);
        }

        public void LoadAllowedPublicKeysFromStream(Stream stream)
        {
            allowedPublicKeysStore.LoadAllowedPublicKeysFromStream(stream);
        }

        public void LoadAllowedPublicKeysFromString(string xmlString)
        {
            allowedPublicKeysStore.LoadAllowedPublicKeysFromString(xmlString);
        }

        public void LoadAllowedPublicKeysFromFile(string fileName)
        {
            allowedPublicKeysStore.LoadAllowedPublicKeysFromFile(fileName);
        }

        /// <summary>
        /// Verifies the given files and adds their results to the verified files.
        /// </summary>
        public void VerifyFiles(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                // Skipped .winmd files get no result at all, so they count neither as valid nor as
                // invalid.
                if (allowedPublicKeysStore.Options.SkipWinMDAssemblies && file.EndsWith(".winmd", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The slow work runs outside the lock; the lock is held only for the Add.
                var result = Verify(file);
                lock (verifiedFiles)
                {
                    verifiedFiles.Add(result);
                }

                // Both events are raised on the thread that called VerifyFiles; for an invalid
                // file, SingleVerificationResult is raised first, then InvalidVerificationResult.
                SingleVerificationResult?.Invoke(this, new VerificationResultUpdateEventArgs(result));
                if (!result.Valid)
                {
                    InvalidVerificationResult?.Invoke(this, new VerificationResultUpdateEventArgs(result));
                }
            }

            // Looks at all results gathered so far, not only at this batch, so once one file is
            // invalid every later call passes on another event log write.
            if (ContainsInvalidResults())
            {
                Utilities.ContinueAfterDelay(configuration.EmitToEventLogDelay, EmitInvalidResultsToEventLog);
            }
        }

        public bool ContainsInvalidResults()
        {
            var results = VerifiedFiles.ToList();
            // Having no results at all also counts as invalid, so before any file is verified this
            // returns true.
            return results.Count == 0 || results.Any(l => !l.Valid);
        }

        public bool ContainsInvalidCoreSystemResults()
        {
            // The same rule for core system files only: if none of the verified files is a core
            // system file, the answer is true.
            var results = VerifiedFiles.Where(l => l.CoreSystemFile).ToList();
            return results.Count == 0 || results.Any(l => !l.Valid);
        }

        public bool CanSuppressUiPopupNotification()
        {
            // All is true on an empty sequence, so when no file is invalid this returns true;
            // otherwise every invalid file needs a matching suppress marker.
            return WarningLevel == SignatureVerificationWarningLevel.Silent || VerifiedFiles.Where(l => !l.Valid).All(l => l.SuppressPopup);
        }

        public bool InitialReactionRequired()
        {
            return ContainsInvalidResults() && !CanSuppressUiPopupNotification();
        }

        public void VerifyNativeModules(Func<string, bool> predicate = null)
        {
            // Full paths already verified, compared ignoring case, so a module is not checked
            // twice across calls.
            var verified = new HashSet<string>(VerifiedFiles.Select(l => l.FileInfo.FullName), StringComparer.OrdinalIgnoreCase);
            var modules = Process.GetCurrentProcess().Modules.Cast<ProcessModule>().Select(l => l.FileName);
            // Keeps the modules whose file exists, that are not yet verified and that pass the
            // optional predicate; Distinct drops repeated paths within this call.
            VerifyFiles(modules.Where(l => File.Exists(l) && !verified.Contains(l) && (predicate == null || predicate(l))).Distinct().ToList());
        }

        public void EnableCyclicNativeModulesVerification(int period, Func<string, bool> predicate = null)
        {
            cyclicVerificationTimer?.Dispose();
            // A due time of 0 runs the first check at once, then again every period milliseconds;
            // the previous timer is disposed first, so only one timer exists.
            cyclicVerificationTimer = new Timer(_ => VerifyNativeModules(predicate), null, 0, period);
        }

        public bool FinalizePendingVerifications()
        {
            return FinalizePendingVerifications(Timeout.Infinite);
        }

        public bool FinalizePendingVerifications(int millisecondsTimeout)
        {
            // Files are verified synchronously; only the cyclic verification is left to stop.
            cyclicVerificationTimer?.Dispose();
            cyclicVerificationTimer = null;
            return true;
        }

        public bool PendingVerifications()
        {
            return false;
        }

        public string GetReadableInformation(bool asXml = true)
        {
            List<VerificationResult> results;
            lock (verifiedFiles)
            {
                results = verifiedFiles.ToList();
            }

            if (!asXml)
            {
                return new TextualVerificationResultsBuilder(results, allowedPublicKeysStore).Build();
            }

            // XAttribute does not accept null values, hence the empty-string fallbacks for hash
            // and subjects; the date uses the round-trip format "O".
            return new XElement("DigitalSignaturesVerification",
                new XAttribute("Product", clientEnvironmentInfo.ProductName),
                new XAttribute("Date", DateTime.Now.ToString("O")),
                results.Select(l => new XElement("File",
                    new XAttribute("Name", l.FileInfo.FullName),
                    new XAttribute("Valid", l.Valid),
                    new XAttribute("TrustResult", l.TrustResult),
                    new XAttribute("Hash", l.Hash ?? string.Empty),
                    new XAttribute("Subject", l.Certificate?.Subject ?? string.Empty),
                    l.VerificationLog.Select(log => new XElement("Log", log)))),
                allowedPublicKeysStore.GetAllowedPublicKeys().Select(l => new XElement("AllowedPublicKey",
                    new XAttribute("Subject", l.Subject ?? string.Empty),
                    new XAttribute("PublicKey", l.PublicKey))),
                allowedPublicKeysStore.VerificationLog.Select(l => new XElement("KeyStoreLog", l))).ToString();
        }

        public string GetVerificationSummary(IVerificationResult verifiedFile)
        {
            // Three parts separated by new lines: the trust result, its displayable text and the
            // certificate details log.
            return verifiedFile.GetTrustResultInfo() + System.Environment.NewLine + verifiedFile.GetDisplayableTrustResultInfo()
                   + System.Environment.NewLine + new CertificateVerificationDetails(verifiedFile.FileInfo.FullName, verifiedFile.Certificate).Log;
        }

        public void ShowX509CertificateUI(IVerificationResult verifiedFile)
        {
            X509Certificate2UI.DisplayCertificate(verifiedFile.Certificate);
        }

        public void Dispose()
        {
            // The flag is set before the timer stops, so that an event log write that runs later
            // returns without writing.
            disposed = true;
            FinalizePendingVerifications();
        }

        private VerificationResult Verify(string file)
        {
            var watch = Stopwatch.StartNew();
            var result = new VerificationResult(new FileInfo(file));
            // Matched on the file name only, not on its folder.
            result.CoreSystemFile = allowedPublicKeysStore.IsCoreSystemFile(result.FileInfo.Name);
            using (var sha256 = SHA256.Create())
            using (var stream = File.OpenRead(file))
            {
                // BitConverter gives uppercase pairs with dashes; for example, the bytes 0xAB 0x01
                // give "AB-01", which is stored as "AB01".
                result.Hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
            }

            try
            {
                // A file without a readable certificate is still checked; Certificate stays null,
                // so IsAllowed later rejects it.
                result.Certificate = VerifySignedFile.GetX509Certificate(file);
            }
            catch (Exception ex)
            {
                result.Log.Add("No signing certificate: " + ex.Message);
            }

            var options = allowedPublicKeysStore.Options;
            result.TrustResult = VerifySignedFile.Verify(file, !options.SkipRevokeCertificateCheck, result.Log);
            // A second check without revocation runs only when the first failed, revocation was
            // actually checked and the store options allow this fallback.
            if (result.TrustResult != VerificationTrustResults.Success && !options.SkipRevokeCertificateCheck && options.TryThenSkipRevokeCertificateCheck)
            {
                result.TrustResult = VerifySignedFile.Verify(file, false, result.Log);
            }

            // A trusted signature is not enough on its own: its certificate must also carry an
            // allowed key.
            if (result.TrustResult == VerificationTrustResults.Success && !IsAllowed(result.Certificate))
            {
                result.TrustResult = VerificationTrustResults.SuccessButNotAllowed;
            }

            result.Log.Add("Trust result: " + result.TrustResult);
            // A file with a failed or disallowed signature is still valid when its name and hash
            // match an allowed additional file.
            result.Valid = result.TrustResult == VerificationTrustResults.Success
                           || allowedPublicKeysStore.IsAllowedAdditionalFileHash(result.FileInfo.Name, result.Hash);
            result.SuppressPopup = allowedPublicKeysStore.GetAllowedSuppressMarkers().Any(l => l.Matches(result));
            result.Verified = true;
            result.VerificationDuration = watch.Elapsed;
            return result;
        }

        /// <summary>
        /// A certificate is allowed when it or a certificate of its chain has an allowed public key.
        /// </summary>
        private bool IsAllowed(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                return false;
            }

            using (var chain = new X509Chain())
            {
                // The chain is built only to reach issuer keys, so revocation is not checked here;
                // the return value of Build is not used, and whatever elements it found are still
                // searched.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate);
                return allowedPublicKeysStore.IsAllowedPublicKey(certificate.GetPublicKeyString())
                       || chain.ChainElements.Cast<X509ChainElement>().Any(l => allowedPublicKeysStore.IsAllowedPublicKey(l.Certificate.GetPublicKeyString()));
            }
        }

        private void EmitInvalidResultsToEventLog()
        {
            // Returns without writing once Dispose has set the flag.
            if (disposed)
            {
                return;
            }

            try
            {
                EventLog.WriteEntry(clientEnvironmentInfo.EventLogSourceName, GetReadableInformation(false), EventLogEntryType.Warning);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, since this runs from a callback with no
                // caller to handle them.
                Logging.Logger.Error("Failed to write the verification results to the event log.", ex);
            }
        }
    }
}
