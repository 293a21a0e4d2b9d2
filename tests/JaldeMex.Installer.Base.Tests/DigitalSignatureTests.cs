/*
 * Runs the WPF signature verification over the application's own files with the shared public key
 * and logger, and expects every scanned file to be reported as unverified with a ProviderUnknown
 * trust result.
 */
using JaldeMex.Installer.Utilities.DigitalSignature;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class DigitalSignatureTests
    {
        [Fact]
        public void ApplicationFilesComeOutUnverified()
        {
            using (var verification = new DigitalSignatureVerificationWpf(Singletons.PUBLIC_KEY_XML, Singletons.Logger))
            {
                verification.ApplicationName = "Installer";
                verification.LoggerPath = DigitalSignaturesLoggerWrapper.GetLogFilePath();

                var information = verification.GetInformationAboutUnverifiedFiles();

                // Requires at least one scanned file, since the equality below would otherwise
                // hold with zero.
                Assert.True(information.numberOfFiles > 0);
                Assert.Equal(information.numberOfFiles, information.unverfiedFiles);
                Assert.Contains("TrustResult=\"ProviderUnknown\"", information.digitalSignatureService.GetReadableInformation());
            }
        }
    }
}
