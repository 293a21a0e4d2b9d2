/*
 * Builds a text report on a file's signing certificate at construction time. With a certificate,
 * it builds an X509 chain with online revocation checking while ignoring validity-period errors.
 * It then writes the certificate dump, the chain summary and per-element details into Log. Without
 * a certificate, Log only states that none is available. The chain result is held privately and
 * appears only inside the report.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace JaldeMex.Platform.DigitalSignatures
{
    public sealed class CertificateVerificationDetails
    {
        /// <summary>
        /// Set only by Initialize, and stays false when there is no certificate.
        /// </summary>
        private bool isChainValid;

        /// <summary>
        /// A null certificate is allowed and produces the no-certificate report; only the file name
        /// is required.
        /// </summary>
        public CertificateVerificationDetails(string filename, X509Certificate2 certificate)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException(nameof(filename));

            Filename = filename;
            Certificate = certificate;

            Initialize();
        }

        private void Initialize()
        {
            if (Certificate != null)
            {
                var chain = new X509Chain();
                try
                {
                    // Online revocation mode may need network access during Build.
                    // IgnoreNotTimeValid means an expired certificate alone does not make the
                    // chain invalid.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags |= X509VerificationFlags.IgnoreNotTimeValid;
                    isChainValid = chain.Build(Certificate);

                    // isChainValid must be set before the summary is written, because the summary
                    // prints it.
                    var builder = new StringBuilder();
                    DumpCertificateInfo(builder);
                    DumpChainSummaryInfo(builder, chain);
                    DumpChainElementInfo(chain, builder);

                    Log = builder.ToString();
                } finally
                {
                    (chain as IDisposable)?.Dispose();
                }
            }
            else
            {
                var builder = new StringBuilder();
                DumpNoCertificateInfo(builder);
                Log = builder.ToString();
            }
        }

        private void DumpChainElementInfo(X509Chain chain, StringBuilder sb)
        {
            sb.AppendLine("Chain Element Information");
            sb.AppendLine("=========================");
            sb.AppendLine("  Number of chain elements    : " + chain.ChainElements.Count);
            sb.AppendLine("  Chain elements synchronized : " + chain.ChainElements.IsSynchronized);

            bool chainTerminated = false;
            int indentcount = 0;
            // Walks from the last element, normally the root, down to the first, which is the
            // signing certificate, indenting each by four more spaces. With three elements, the
            // root sits at indent 0, the intermediate at 4 and the leaf at 8.
            for (int i = chain.ChainElements.Count - 1; i >= 0; i--)
            {
                X509ChainElement element = chain.ChainElements[i];
                var cert = element.Certificate;
                string indent = new string(' ', indentcount * 4);
                sb.AppendLine(indent + "=== Certificate Information ===");
                sb.AppendLine(indent + "Valid until        : " + cert.NotAfter.ToString());
                sb.AppendLine(indent + "Subject            : " + cert.SubjectName.Name);
                sb.AppendLine(indent + "Issuer             : " + cert.Issuer);
                sb.AppendLine(indent + "Algorithm          : " + cert.SignatureAlgorithm.FriendlyName);
                sb.AppendLine(indent + "Valid From         : " + cert.GetEffectiveDateString());
                sb.AppendLine(indent + "Valid To           : " + cert.GetExpirationDateString());
                sb.AppendLine(indent + "SHA1 Hash          : " + cert.GetCertHashString());
                DumpChainElementInfos(sb, element, indent);
                sb.AppendLine(indent + "Number of element extensions: " + element.Certificate.Extensions.Count);
                sb.AppendLine();

                // A certificate anywhere in the chain whose subject name equals its issuer name
                // marks the chain as terminated.
                if (cert.SubjectName.Name == cert.Issuer)
                    chainTerminated = true;

                indentcount++;
            }

            // In the three-element example with no self-issued certificate, this warning is
            // written at indent 12, one level below the leaf.
            if (!chainTerminated)
            {
                string indent = new string(' ', indentcount * 4);
                sb.AppendLine(indent + "##### CERTIFICATE CHAIN INCOMPLETE - CHAIN NOT VALID #####");
            }
        }

        private void DumpChainElementInfos(StringBuilder sb, X509ChainElement element, string indent)
        {
            bool needsNewLine = false;

            // A blank separator line is added only when a status or information line was written,
            // so elements with nothing to report add no extra lines.
            if (element.ChainElementStatus.Length != 0)
            {
                needsNewLine = true;
                sb.AppendLine(indent + "ChainElementStatus : "
                              + string.Join(", ", from s in element.ChainElementStatus
                                                  select s.Status.ToString() + " " + s.StatusInformation));
            }

            if (!string.IsNullOrEmpty(element.Information))
            {
                needsNewLine = true;
                sb.AppendLine(indent + $"Information        : {element.Information}");
            }

            if (needsNewLine)
                sb.AppendLine();
        }

        private void DumpChainSummaryInfo(StringBuilder sb, X509Chain chain)
        {
            sb.AppendLine("Chain Information");
            sb.AppendLine("=================");
            sb.AppendLine("  Valid                   : " + isChainValid);
            sb.AppendLine("  Revocation flag         : " + chain.ChainPolicy.RevocationFlag);
            sb.AppendLine("  Revocation mode         : " + chain.ChainPolicy.RevocationMode);
            sb.AppendLine("  Verification flag       : " + chain.ChainPolicy.VerificationFlags);
            sb.AppendLine("  Verification time       : " + chain.ChainPolicy.VerificationTime);
            sb.AppendLine("  Status length           : " + chain.ChainStatus.Length);
            sb.AppendLine("  Application policy count: " + chain.ChainPolicy.ApplicationPolicy.Count);
            sb.AppendLine("  Certificate policy count: " + chain.ChainPolicy.CertificatePolicy.Count);
            sb.AppendLine();
        }

        private void DumpCertificateInfo(StringBuilder sb)
        {
            sb.AppendLine("Filename: " + Filename);
            sb.AppendLine();
            sb.AppendLine(Certificate.ToString());

            sb.AppendLine();
        }

        private void DumpNoCertificateInfo(StringBuilder sb)
        {
            sb.AppendLine("Filename: " + Filename);
            sb.AppendLine();
            sb.AppendLine("No certificate available");

            sb.AppendLine();
        }

        public string Filename { get; private set; }

        public X509Certificate2 Certificate { get; private set; }

        public string Log { get; private set; }
    }
}
