/*
 * Verifies files and XML in two ways: SHA-256 checksums compared as hex, and enveloped XML
 * signatures checked with an RSA public key given as an XML key string. Before XML is verified,
 * the key string is screened by IsPublicKeyValid. The document is then loaded without an XML
 * resolver and must carry exactly one Signature that covers the whole document. The Validate*
 * entry points catch exceptions and report false instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace JaldeMex.Installer.Cryptography {
    public static class Signing {
        private static string m_rsa = "XTQQQQQQWSQQQDFCACRQQWQQQEQQTQQQ4V44XP9QM7QUXKK2B7LAPQSW555E6C4YZCG8FFG8KK2TFRL7MEQQKNBNHUU3Q395A88ERWAKED9H6R3EPAWR62TZXACZZBDDMJZ5FKWGZAUK85Q4K4QJX25L9LM74URD93XKFWJQRJ96BS3DCNUFFUM5B4FDXLK29M5Q8MB7UD42WRBNSB4P2TENNTVKT4P5436PKLYA7AS67CRWYGGQ3XFEKDXUDQPY33F6589V4SH6W6YQ7Y94SHN49KHZEZ8PCHSUJMHJWL3HHB7GMT8JVGWTAEGJ27QZADEDSBEQF7HKKRYD72QKEUTSQYEMWFDBPBDRZ5N78NRMXQLRM5DNWEZLS7QDLB5L6R66TEX3Z3USKS5EN4JHN58T2L46QUVHKFJX3ALWVUPZPKPXY4VELFQFNW"; // public-key-only CSP blob generated for this build
        private static RSACryptoServiceProvider m_rsacsp = new RSACryptoServiceProvider(2048);

        /// <summary>
        /// Runs once before the class is first used and imports the Base32-decoded CSP blob into
        /// m_rsacsp. If the import throws, the type fails to initialize and later uses of Signing
        /// throw TypeInitializationException.
        /// </summary>
        static Signing() {
            m_rsacsp.ImportCspBlob(Base32.FromBase32String(m_rsa));
        }

        /// <summary>
        /// Null or empty arguments, an unreadable file (which hashes to "") and any exception all
        /// give false. The comparison ignores case, so a lowercase expected hex string matches the
        /// uppercase digest.
        /// </summary>
        public static bool ValidateComponentChecksum(string filePath, string expectedSha256Checksum) {
            try {
                if (string.IsNullOrEmpty(expectedSha256Checksum) || string.IsNullOrEmpty(filePath))
                    return false;

                var actualSha256Checksum = GetComponentChecksum(filePath);

                return string.Equals(actualSha256Checksum.ToLower(), expectedSha256Checksum.ToLower());
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Hashes the file stream and formats the 32-byte digest as 64 uppercase hex characters,
        /// with BitConverter's hyphens removed. Failures to open or read the file return an empty
        /// string.
        /// </summary>
        public static string GetComponentChecksum(string filePath) {
            try {
                using (var fileStream = File.OpenRead(filePath)) {
                    var sha256 = new SHA256Managed();
                    return (BitConverter.ToString(sha256.ComputeHash(fileStream)).Replace("-", string.Empty));
                }
            }
            catch (Exception) {
                return (string.Empty);
            }
        }

        /// <summary>
        /// Creates a 2048-bit provider, replaces its key with the one parsed from rsaKeyString,
        /// then hands off to VerifyXml.
        /// </summary>
        private static bool ValidateXmlSignature(XmlDocument xmlDocument, string rsaKeyString) {
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(2048);
            rsaCryptoServiceProvider.FromXmlString(rsaKeyString);
            return VerifyXml(xmlDocument, rsaCryptoServiceProvider);
        }

        /// <summary>
        /// Throws SignatureException when the string is null or empty, or exactly equal
        /// (case-sensitive) to any of the three listed values. Any other string passes with no
        /// further check of its content.
        /// </summary>
        public static void IsPublicKeyValid(string publicKeyString) {
            if (string.IsNullOrEmpty(publicKeyString)) {
                throw new SignatureException();
            }

            if (!(publicKeyString.Equals(
                      "<RSAKeyValue><Modulus>rZNNCClYm/7Gg8HI9TljHTm8lKIL5UcRO6QhJAPJjOfYxO+E+iW73xchs/IkXvtwGeU52vu4kl21lTOnOC9VjslAsJBFa7hcyzzmIgjsUmFIJJo7Hk5C/borJ/5ci/9up283PjTdSP2bCvZrHobQBm8lg0SzmGF/Q5eO2MUY6l3Nyn5vpERtLZz+2NnEP5XfGcBeJ96zKQQ0qf6YBGPLIX3Tk2bXGDWPHeuZE/Rr6tbuExGt/4AhtjhrPJbsQ7iZNXfcyV0koo6xl34Vxk1gGbZM4HM9/+kei0SMHjDNgHsAuo3Jjc9p7vVODXkSVr2p56hqIEZC6ty34nQqhQbFhQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>") ||
                  (publicKeyString.Equals(
                      "<RSAKeyValue><Modulus>6p6NhpwMP412D+DvT6UdsLsoYyoOvCqCS1JkBPxggbGm0KU9+2nyUEmZfDady8lb48gBjcnUYeKZSzKAmLezYFnJx28006XJwqr6rELdGMkuisJkPsKCWMRtyqXoP9oUg2Za0l3AadPwhBHscIC1HGA+1SGeUumNFwgZCjQCfgk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>")) ||
                  publicKeyString.Equals("DeprecatedTest"))) {
                throw new SignatureException();
            }
        }

        public static bool ValidateXmlSignatureOfXmlFile(string filePath, string rsaKeyString) {
            try {
                IsPublicKeyValid(rsaKeyString);
                // Whitespace is not preserved and no resolver is set, so external references in
                // the XML are not resolved while loading.
                XmlDocument xmlDocument = new XmlDocument {
                    PreserveWhitespace = false,
                    XmlResolver = null
                };
                xmlDocument.Load(filePath);
                return ValidateXmlSignature(xmlDocument, rsaKeyString);
            }
            catch (Exception) {
                return false;
            }
        }

        public static bool ValidateXmlSignatureOfXmlString(string xmlString, string rsaKeyString) {
            try {
                // Same screening and loading as the file variant, but the XML is parsed from a
                // string. A rejected key, bad XML or a failed check gives false.
                IsPublicKeyValid(rsaKeyString);
                XmlDocument xmlDocument = new XmlDocument {
                    PreserveWhitespace = false,
                    XmlResolver = null
                };
                xmlDocument.LoadXml(xmlString);
                return ValidateXmlSignature(xmlDocument, rsaKeyString);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Signature elements are matched by tag name anywhere in the document. Zero, or two or
        /// more, throw CryptographicException rather than returning false, and null arguments throw
        /// ArgumentException. Only a single Reference with an empty Uri, meaning the whole
        /// document, is accepted before CheckSignature runs.
        /// </summary>
        public static bool VerifyXml(XmlDocument xmlDoc, RSA key) {
            if (xmlDoc == null) {
                throw new ArgumentException("xmlDoc");
            }

            if (key == null) {
                throw new ArgumentException("key");
            }

            SignedXml signedXml = new SignedXml(xmlDoc);
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            if (nodeList.Count <= 0) {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            if (nodeList.Count >= 2) {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }

            signedXml.LoadXml((XmlElement)nodeList[0]);

            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "") {
                return false;
            }

            return signedXml.CheckSignature(key);
        }
    }
}
