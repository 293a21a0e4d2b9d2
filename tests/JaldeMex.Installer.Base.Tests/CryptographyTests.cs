/*
 * Exercises the installer's cryptography helpers in isolation: a Base32 encode and decode round
 * trip, a checksum computed and validated for a temporary file, and an enveloped XML signature
 * that verifies against its own key but is refused once that key is checked against the accepted
 * public keys.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using JaldeMex.Installer.Cryptography;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void Base32RoundTrip()
        {
            // Includes 0 and 255 so both ends of the byte range pass through the encoding, and six
            // bytes so the length is not a multiple of the five-byte Base32 group.
            var bytes = new byte[] { 0, 1, 2, 250, 255, 17 };
            Assert.Equal(bytes, Base32.FromBase32String(Base32.ToBase32String(bytes)));
        }

        [Fact]
        public void Sha256ChecksumOfAFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");

            // The checksum comes back as upper-case hex, and the next assertion shows validation
            // accepting the same digest in lower case; a mismatching string yields false rather
            // than an exception.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Signing.GetComponentChecksum(path));
            Assert.True(Signing.ValidateComponentChecksum(path, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad"));
            Assert.False(Signing.ValidateComponentChecksum(path, "00"));
        }

        [Fact]
        public void XmlSignatureWithAKeyOutsideTheWhitelistIsRefused()
        {
            var key = new RSACryptoServiceProvider(2048);
            var doc = new XmlDocument();
            doc.LoadXml("<SecoPackage><Name>Lib</Name></SecoPackage>");
            var signedXml = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

            // A fresh random key signs and verifies its own document, yet IsPublicKeyValid throws
            // for it and the string-based check returns false, so acceptance depends on the key
            // being known, not only on the signature matching.
            Assert.True(Signing.VerifyXml(doc, key));
            Assert.Throws<SignatureException>(() => Signing.IsPublicKeyValid(key.ToXmlString(false)));
            Assert.False(Signing.ValidateXmlSignatureOfXmlString(doc.OuterXml, key.ToXmlString(false)));
        }
    }
}
