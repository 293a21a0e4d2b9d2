/*
 * Holds signature verification settings with these defaults: Error warning level, an event log
 * delay of 60000, shell extension keys off and LoadSeSuDistributedSharedCertificates on.
 */
using JaldeMex.Platform.DigitalSignatures.Common;

namespace JaldeMex.Platform.DigitalSignatures
{
    public class DigitalSignatureConfiguration
    {
        public DigitalSignatureConfiguration()
        {
            WarningLevel = SignatureVerificationWarningLevel.Error;
            EmitToEventLogDelay = 60000; // = 60 seconds
            ConsiderShellExtensionKeys = false;
            LoadSeSuDistributedSharedCertificates = true;
        }

        public SignatureVerificationWarningLevel WarningLevel { get; set; }

        public int EmitToEventLogDelay { get; set; }

        public bool ConsiderShellExtensionKeys { get; set; }

        public bool LoadSeSuDistributedSharedCertificates { get; set; }
    }
}
