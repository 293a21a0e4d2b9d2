using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JaldeMex.Platform.DigitalSignatures;
using JaldeMex.Platform.DigitalSignatures.Common;

namespace JaldeMex.Installer.Utilities.DigitalSignature
{
    /// <summary>
    /// Verifies the digital signatures of the application's binaries at start. The window that the GUI shows for
    /// the result is opened by its callers; this class holds no view.
    /// </summary>
    public class DigitalSignatureVerificationWpf : IDisposable
    {
        private readonly string publicKeyXml;

        private readonly DigitalSignaturesLoggerWrapper logger;

        private DigitalSignaturesService digitalSignaturesService;

        public DigitalSignatureVerificationWpf(string publicKeyXml, DigitalSignaturesLoggerWrapper logger)
        {
            this.publicKeyXml = publicKeyXml;
            this.logger = logger;
        }

        public string ApplicationName { get; set; }

        public string LoggerPath { get; set; }

        /// <summary>
        /// Verifies the binaries (*.dll, *.exe) of the application's folder once and returns how many of them are not verified as validly signed.
        /// </summary>
        public (int unverfiedFiles, int numberOfFiles, IDigitalSignaturesService digitalSignatureService) GetInformationAboutUnverifiedFiles()
        {
            // Files are verified only on the first call; later calls recount the stored results
            // and log again.
            if (digitalSignaturesService == null)
            {
                // ApplicationName must be set before the first call. LoggerPath is read through a
                // delegate, so its value when the service asks is the one used.
                var environmentInfo = new ClientEnvironmentInfo(ApplicationName, Assembly.GetExecutingAssembly().GetName().Version, false, null, ApplicationName, () => LoggerPath);
                // The service gets just this one public key and an empty second list.
                digitalSignaturesService = new DigitalSignaturesService(new[] { publicKeyXml }, new string[0], environmentInfo, new DigitalSignatureConfiguration());
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                // Only the top level of the base folder is checked, *.dll and *.exe files only;
                // binaries in subfolders are not verified.
                digitalSignaturesService.VerifyFiles(Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")));
            }

            var results = digitalSignaturesService.VerifiedFiles.ToList();
            // For example, 10 files with 2 invalid return (2, 10, service).
            var unverifiedFiles = results.Count(l => !l.Valid);
            logger.Info(string.Format("Digital signatures: {0} of {1} files are not verified.", unverifiedFiles, results.Count));
            return (unverifiedFiles, results.Count, digitalSignaturesService);
        }

        public void Dispose()
        {
            // The service is created lazily, so disposing before any call does nothing.
            digitalSignaturesService?.Dispose();
        }
    }
}
