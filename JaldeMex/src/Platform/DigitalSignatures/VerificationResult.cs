/*
 * Holds the outcome of verifying one file. The constructor records the file and the start time,
 * and code elsewhere in the assembly fills the internal setters. Log lines are added through Log
 * and read back through VerificationLog or joined by GetDisplayableTrustResultInfo.
 */
using JaldeMex.Platform.DigitalSignatures.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace JaldeMex.Platform.DigitalSignatures
{
    /// <summary>
    /// The verification result of one file.
    /// </summary>
    public sealed class VerificationResult : IVerificationResult
    {
        /// <summary>
        /// One list backs both Log, which is writable inside the assembly, and VerificationLog,
        /// which is an enumerable view for callers.
        /// </summary>
        private readonly List<string> verificationLog = new List<string>();

        internal VerificationResult(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
            // Uses local time. VerificationDuration is not derived from this value and has to be
            // set separately.
            VerificationStarted = DateTime.Now;
        }

        public FileInfo FileInfo { get; private set; }

        public bool Valid { get; internal set; }

        public bool Verified { get; internal set; }

        public X509Certificate2 Certificate { get; internal set; }

        public string Hash { get; internal set; }

        public DateTime VerificationStarted { get; private set; }

        public TimeSpan VerificationDuration { get; internal set; }

        public VerificationTrustResults TrustResult { get; internal set; }

        public bool CoreSystemFile { get; internal set; }

        public bool SuppressPopup { get; internal set; }

        /// <summary>
        /// Resource assembly of a culture (*.resources.dll).
        /// </summary>
        public bool SatelliteAssembly
        {
            // Compares case-insensitively, so "Tool.de.RESOURCES.DLL" counts. A file named just
            // "resources.dll" does not, because the dot before "resources" is required.
            get { return FileInfo.Name.EndsWith(".resources.dll", StringComparison.OrdinalIgnoreCase); }
        }

        public IEnumerable<string> VerificationLog
        {
            get { return verificationLog; }
        }

        internal IList<string> Log
        {
            get { return verificationLog; }
        }

        public string GetTrustResultInfo()
        {
            return FileInfo.Name + ": " + TrustResult;
        }

        public string GetDisplayableTrustResultInfo()
        {
            // Gives one log entry per line, and an empty string when nothing was logged.
            return string.Join(System.Environment.NewLine, verificationLog);
        }
    }
}
