/*
 * Builds an in-memory allow list for signature checks from XML key store documents. Each document
 * is accepted only when its enveloped XML signature verifies against one of the RSA public keys
 * given to the constructor. A verified document contributes allowed and revoked certificate keys,
 * additional file hashes, core system file names, suppress markers and option flags, and after
 * every load revoked keys are removed from the allowed set. The constructor loads the given files
 * first, then optionally adds keys from the Local Machine Root certificate store and from scanned
 * shell extension assemblies; neither source adds a key already recorded as revoked. Callers then
 * query the store through the Is... and Get... methods, and may load further documents later
 * through the public Load methods.
 */
using JaldeMex.Platform.DigitalSignatures.Common;
using JaldeMex.Platform.DigitalSignatures.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace JaldeMex.Platform.DigitalSignatures
{
    /// <summary>
    /// Public key store with methods to load and verify the store against the internal public key.
    /// </summary>
    public sealed class AllowedPublicKeysStore
    {
        /// <summary>
        /// Flags read from the Options section of key store documents. Each new instance ORs its
        /// arguments onto the previous instance, so once a flag turns true it stays true for the
        /// life of the store.
        /// </summary>
        public class VerificationOptions
        {
            public VerificationOptions(VerificationOptions previousOptions, bool skipRevokeCertificateCheck,
                bool tryThenSkipRevokeCertificateCheck, bool skipWinMDAssemblies)
            {
                var previousInclusiveOrValue = previousOptions != null && previousOptions.SkipRevokeCertificateCheck;
                SkipRevokeCertificateCheck = previousInclusiveOrValue || skipRevokeCertificateCheck;
                var tryThenSkipRevokeCertificateCheckpreviousInclusiveOrValue = previousOptions != null && previousOptions.TryThenSkipRevokeCertificateCheck;
                // Setting SkipRevokeCertificateCheck also turns this flag on. With all previous
                // flags false, skipRevokeCertificateCheck true gives both flags true, while
                // tryThenSkipRevokeCertificateCheck alone leaves SkipRevokeCertificateCheck false.
                TryThenSkipRevokeCertificateCheck = tryThenSkipRevokeCertificateCheckpreviousInclusiveOrValue || skipRevokeCertificateCheck ||
                                                     tryThenSkipRevokeCertificateCheck;
                var previousInclusiveOrValue2 = previousOptions != null && previousOptions.SkipWinMDAssemblies;
                SkipWinMDAssemblies = previousInclusiveOrValue2 || skipWinMDAssemblies;

            }

            public bool SkipRevokeCertificateCheck { get; private set; }

            public bool TryThenSkipRevokeCertificateCheck { get; private set; }

            public bool SkipWinMDAssemblies { get; private set; }


        }

        /// <summary>
        /// RSA keys used to check each key store document's signature. Only the public constructor
        /// fills this list, and documents are tried against the keys in list order.
        /// </summary>
        private readonly List<RSA> xmlSigningKeys = new List<RSA>();

        /// <summary>
        /// Pairing of PublicKeys to Subjects 
        /// </summary>
        private readonly Dictionary<string, string> publicKeys = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Pairing of File Names to Hashes, a filename may have multiple hashes
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> additionalFileHashes = new Dictionary<string, HashSet<string>>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// filenames for all application files to be checked by verification
        /// </summary>
        private readonly HashSet<string> coreSystemFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Collection of allowed markers to suppress verification warnings
        /// </summary>
        private readonly List<SuppressMarker> suppressMarkers = new List<SuppressMarker>();


        /// <summary>
        /// Pairing of PublicKeys to Subjects 
        /// </summary>
        private readonly Dictionary<string, string> revokedKeys = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

       

        /// <summary>
        /// Setup shared by all constructors: an empty log and all option flags false, so the first
        /// loaded document's options merge onto an all-false state.
        /// </summary>
        private AllowedPublicKeysStore()
        {
            VerificationLog = new List<string>();
            Options = new VerificationOptions(null, false, false, false);
        }
        public AllowedPublicKeysStore(IEnumerable<string> publicKeysXml, IEnumerable<string> allowedKeysFiles) 
            : this(publicKeysXml, allowedKeysFiles, false, false)
        {
        }
        public AllowedPublicKeysStore(IEnumerable<string> publicKeysXml, IEnumerable<string> allowedKeysFiles, bool considerShellExtensionKeys)
            : this(publicKeysXml, allowedKeysFiles, considerShellExtensionKeys, false)
        {
        }

        /// <summary>
        /// Order matters here. Key store files load before the certificate store and shell
        /// extensions, so those later sources can see the revoked keys already recorded. A
        /// revocation that arrives in a later Load call still removes matching keys from the
        /// allowed set at that point.
        /// </summary>
        public AllowedPublicKeysStore(IEnumerable<string> publicKeysXml, IEnumerable<string> allowedKeysFiles, bool considerShellExtensionKeys, bool disableLocalMachineCertificateStore) : this()
        {
            if (publicKeysXml == null)
                throw new ArgumentNullException(nameof(publicKeysXml));
            if (allowedKeysFiles == null)
                throw new ArgumentNullException(nameof(allowedKeysFiles));
            
            foreach (string publicKeyXml in publicKeysXml)
            {              
                // A key whose XML cannot be parsed is logged and skipped. If no key loads, every
                // key store document later fails verification and is ignored.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                try
                {
                    rsa.FromXmlString(publicKeyXml);
                    xmlSigningKeys.Add(rsa);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to load public key xml. {0}", ex.Message);
                    VerificationLog.Add(message);
                    Logging.Logger.Error(message, ex);
                }
            }

            // This overload skips files that do not exist.
            LoadAllowedPublicKeysFromFile(allowedKeysFiles);

            // add root certificates from Local Machine Trust Store.
            if (!disableLocalMachineCertificateStore)
            {
                LoadLocalMachineTrustRootFiles();
            }

            // add root certificates of Shell Extensions
            if (considerShellExtensionKeys)
            {
                LoadShellExtensionKeys();
            }
        }

        /// <summary>
        /// Acquire Root certificates from Local Machine Trust store.
        /// </summary>
        private void LoadLocalMachineTrustRootFiles()
        {
            // Opening Local Machine Trust Store (Root) for Read
            X509Store localMachineRootTrustStore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            localMachineRootTrustStore.Open(OpenFlags.ReadOnly);

            // Adding trusted certificates to cache
            foreach (X509Certificate2 certificate in localMachineRootTrustStore.Certificates)
            {
                // A key already present keeps the subject it got from the key store, and a key
                // listed as revoked is not added. If two root certificates share a public key,
                // only the first is added.
                string subject;

                // Filter certificates that are the same to our predefined hardcoded certificates
                if (!publicKeys.TryGetValue(certificate.GetPublicKeyString(), out subject) && !revokedKeys.ContainsKey(certificate.GetPublicKeyString()))
                {
                    publicKeys.Add(certificate.GetPublicKeyString(),certificate.Subject);
                }
            }
        }
        
        /// <summary>
        /// used for unit testing of existing keystore XML data
        /// </summary>
        /// <param name="publicKeys">mapping of public keys as dictionary with Key=Pub and Value=Subject</param>
        [Obsolete("Use in Unit Tests only")]
        internal AllowedPublicKeysStore(Dictionary<string, string> publicKeys, List<SuppressMarker> suppressMarkers)
            : this()
        {
            // Replaces the field collections with the caller's own instances, so lookups use
            // whatever comparer the caller's dictionary has. xmlSigningKeys stays empty here, so
            // any later Load call on this instance logs the document as not valid.
            this.publicKeys = publicKeys;
            this.suppressMarkers = suppressMarkers;
        }

        public IEnumerable<KeySubjectPair> GetAllowedPublicKeys()
        {
            // Builds a new list on each call, so later changes to the store do not show up in a
            // list already returned.
            return publicKeys.Select(l => new KeySubjectPair
            {
                PublicKey = l.Key,
                Subject = l.Value
            }).ToList();
        }

        public IEnumerable<FilenameHashesPair> GetAllowedAdditionalFiles()
        {
            // The list is new, but each Hash is the store's own set. Changing it therefore changes
            // later IsAllowedAdditionalFileHash results.
            return additionalFileHashes.Select(l => new FilenameHashesPair
            {
                Filename = l.Key,
                Hash = l.Value
            }).ToList();
        }
        public IEnumerable<string> GetCoreSystemFiles()
        {
            return coreSystemFiles.ToList();
        }

        public IEnumerable<SuppressMarker> GetAllowedSuppressMarkers()
        {
            // Returns the internal list itself, not a copy.
            return suppressMarkers;
        }

        public IList<string> VerificationLog { get; private set; }

        public VerificationOptions Options { get; private set; }

        /// <summary>
        /// The default comparer ignores case, so "AB01" and "ab01" match the same entry.
        /// </summary>
        public bool IsAllowedPublicKey(string publicKey)
        {
            return publicKeys.ContainsKey(publicKey);
        }

        public bool IsAllowedAdditionalFile(string filename)
        {
            return additionalFileHashes.ContainsKey(filename);
        }

        public bool IsAllowedAdditionalFileHash(string filename, string hash)
        {

            // An unknown file name gives false. A known name matches a hash only if that hash was
            // listed for it; the hash comparison ignores case.
            if (!additionalFileHashes.ContainsKey(filename))
                return false;
            
            return additionalFileHashes[filename].Contains(hash);
        }

        public bool IsCoreSystemFile(string filename)
        {
            return coreSystemFiles.Contains(filename);
        }

        public void AddCoreSystemFiles(IEnumerable<string> files)
        {
            // Rooted paths are reduced to the file name, so "C:\App\Tool.dll" becomes "Tool.dll".
            // Relative paths such as "bin\Tool.dll" are stored as given, so IsCoreSystemFile must
            // be asked with the same form.
            foreach (string f in files)
                coreSystemFiles.Add(Path.IsPathRooted(f) ? Path.GetFileName(f) : f);
        }

        public void LoadAllowedPublicKeysFromStream(Stream stream)
        {
            var doc = Utilities.LoadXmlDocInSecureWay(stream);
            // Stream and string sources pass no file name, so a failed-verification warning from
            // them has no source suffix.
            LoadAllowedPublicKeys(doc, null);
        }

        public void LoadAllowedPublicKeysFromString(string xmlString)
        {
            var doc = Utilities.LoadXmlStringInSecureWay(xmlString);
            LoadAllowedPublicKeys(doc, null);
        }

        public void LoadAllowedPublicKeysFromFile(string fileName)
        {
            var doc = Utilities.LoadXmlDocInSecureWay(fileName);
            LoadAllowedPublicKeys(doc, fileName);
        }

        /// <summary>
        /// Applies one document to the store. Any exception inside the try is logged and stops that
        /// document partway, for example a document with no Signature element or an option value
        /// that is not a boolean. Entries and options read before the failure are kept, because the
        /// revocation pass and the option merge run after the catch.
        /// </summary>
        private void LoadAllowedPublicKeys(XmlDocument doc, string informativeText)
        {
            bool skipRevokeCertificateCheck = false;
            bool tryThenSkipRevokeCertificateCheck = false;
            bool skipWinMDAssemblies = false;
            try
            {
                bool verified = false;
                // Keys are tried in order. The first key that verifies the document imports its
                // content and ends the loop, so a document is never imported twice.
                foreach (RSA key in xmlSigningKeys)
                {
                    if (VerifyXmlFile(doc, key))
                    {
                        foreach (var item in GetCertificates(doc.SelectNodes("DigitalCertificates/AllowedCertificates/Certificate")))
                        {
                            // The indexer lets a later document overwrite the subject of a key
                            // already present instead of throwing on a duplicate key.
                            publicKeys[item.PublicKey] = item.Subject;
                        }

                        foreach (var item in GetCertificates(doc.SelectNodes("DigitalCertificates/RevokedCertificates/Certificate")))
                        {
                            revokedKeys[item.PublicKey] = item.Subject;
                        }

                        var additionalFileHashNodes = doc.SelectNodes("DigitalCertificates/AdditionalFiles/File");

                        foreach (var item in GetAdditionalFileHashes(additionalFileHashNodes))
                        {
                            if (!additionalFileHashes.ContainsKey(item.Filename))
                                additionalFileHashes[item.Filename] = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

                            // One file name can collect several hashes across nodes and documents,
                            // and duplicate hashes collapse in the set.
                            additionalFileHashes[item.Filename].Add(item.Hash);
                        }

                        foreach (XmlNode coreFileNode in doc.SelectNodes("DigitalCertificates/CoreSystem/File"))
                        {
                            // File nodes without a Name attribute are skipped.
                            var nameAttribute = coreFileNode.Attributes != null ? coreFileNode.Attributes["Name"] : null;
                            if (nameAttribute != null)
                                coreSystemFiles.Add(nameAttribute.Value);
                        }
                       
                        foreach (XmlNode suppressMarkerFileNode in doc.SelectNodes("DigitalCertificates/SuppressMarkers/SuppressMarker"))
                        {
                            var textAttribute = suppressMarkerFileNode.Attributes != null ? suppressMarkerFileNode.Attributes["Text"] : null;
                            if (textAttribute != null)
                            {
                                var typeAttribute = suppressMarkerFileNode.Attributes != null ? suppressMarkerFileNode.Attributes["Type"] : null;
                                SuppressMarker.MarkerType markerType;
                                // A marker needs both a Text attribute and a Type that parses
                                // case-sensitively to a MarkerType name or number. Otherwise the
                                // node is dropped without a log entry.
                                if (typeAttribute != null && Enum.TryParse(typeAttribute.Value, out markerType))
                                    suppressMarkers.Add(new SuppressMarker(textAttribute.InnerText, markerType));
                            }
                               
                        }

                        foreach (XmlNode optionNode in doc.SelectNodes("DigitalCertificates/Options/Option"))
                        {
                            var nameAttribute = optionNode.Attributes != null ? optionNode.Attributes["Name"] : null;
                            if (nameAttribute != null)
                            {
                                var valueAttribute = optionNode.Attributes != null ? optionNode.Attributes["Value"] : null;
                                if (valueAttribute != null)
                                {
                                    // Option names must match exactly, including case, and unknown
                                    // names are ignored. A value other than "true" or "false" (in
                                    // any case) makes bool.Parse throw, which ends this document's
                                    // import.
                                    switch (nameAttribute.Value)
                                    {
                                        case "SkipRevokeCertificateCheck":
                                            skipRevokeCertificateCheck = bool.Parse(valueAttribute.Value);
                                            break;
                                        case "TryThenSkipRevokeCertificateCheck":
                                            tryThenSkipRevokeCertificateCheck = bool.Parse(valueAttribute.Value);
                                            break;
                                        case "SkipWinMDAssemblies":
                                            skipWinMDAssemblies = bool.Parse(valueAttribute.Value);
                                            break;
                                    }
                                }
                            }

                            
                        }//foreach

                        verified = true;
                        break;
                    }//if

                }//foreach
                // Reached when no key verified the document, including when no signing keys were
                // loaded at all.
                if (!verified)
                {
                    string message = string.Format("Digital Signature of key store not valid. Keystore ignored. {0}", !string.IsNullOrEmpty(informativeText) ? "(" + informativeText + ")" : string.Empty);
                    VerificationLog.Add(message);
                    Logging.Logger.Warn(message);
                }
            }//try
            catch (Exception ex)
            {
                Logging.Logger.Error("Failed to load key store document.", ex);
            }

            // checking revoked keys and remove if they are still in list
            foreach (var key in revokedKeys)
            {
                // Runs after every load, even one that failed, so a revoked key that a later
                // verified document re-adds is removed again here. Each removal is logged.
                if (publicKeys.ContainsKey(key.Key))
                {
                    // found a match! so remove it.
                    publicKeys.Remove(key.Key);
                    string message = string.Format("Revoked Digital Signature: '{0}' ({1})", key.Value, key.Key);
                    VerificationLog.Add(message);
                    Logging.Logger.Warn(message);
                }
            }

            // Merges this document's flags onto the current ones. An unverified document
            // contributes all-false values, which leave the existing flags unchanged.
            this.Options = new VerificationOptions(this.Options, skipRevokeCertificateCheck, tryThenSkipRevokeCertificateCheck, skipWinMDAssemblies);
        }

        private void LoadAllowedPublicKeysFromFile(IEnumerable<string> allowedKeysFiles)
        {
            foreach (string file in allowedKeysFiles)
            {
                // Missing files are skipped with no log entry, unlike files that fail
                // verification.
                if (File.Exists(file))
                {
                    var doc = Utilities.LoadXmlDocInSecureWay(file);
                    LoadAllowedPublicKeys(doc, file);
                }
            }
        }


        private void LoadShellExtensionKeys()
        {
            try
            {
                var scanner = new DotNetShellExtensionScanner();
                foreach (var shellc in scanner.Scan())
                {
                    // Any exception while scanning or reading a certificate stops processing of
                    // the remaining extensions and is only logged.
                    var certificate = VerifySignedFile.GetX509Certificate(shellc.AssemblyFile);
                    string publicKey = certificate.GetPublicKeyString();
                    // Unlike the certificate store, a shell extension key overwrites an existing
                    // subject. Revoked keys are skipped.
                    if (publicKey != null && !revokedKeys.ContainsKey(publicKey))
                        publicKeys[publicKey] = certificate.Subject;
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Failed to load Shell Extension public keys", ex);
            }
        }

        /// <summary>
        /// Yields one pair for each File node that has both Name and Hash attributes. A null node
        /// list yields nothing.
        /// </summary>
        private IEnumerable<FilenameHashPair> GetAdditionalFileHashes(XmlNodeList additionalFileHashNodes)
        {
            if (additionalFileHashNodes != null)
            {
                foreach (XmlNode x in additionalFileHashNodes)
                {
                    if (x.Attributes != null)
                    {
                        var nameAttribute = x.Attributes["Name"];
                        if (nameAttribute != null)
                        {
                            var hashAttribute = x.Attributes["Hash"];
                            if (hashAttribute != null)
                                yield return new FilenameHashPair { Filename = nameAttribute.Value, Hash = hashAttribute.Value };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Certificate nodes without a PublicKey child are skipped. A missing Subject child yields
        /// a null subject, which is then stored as that key's subject.
        /// </summary>
        private static IEnumerable<KeySubjectPair> GetCertificates(XmlNodeList certificateNodes)
        {
            if (certificateNodes != null)
            {
                foreach (XmlNode x in certificateNodes)
                {
                    var publicKey = x.SelectSingleNode("PublicKey");
                    if (publicKey != null)
                    {
                        var subject = x.SelectSingleNode("Subject");
                        yield return new KeySubjectPair { PublicKey = publicKey.InnerText, Subject = subject != null ? subject.InnerText : null };
                    }

                }

            }
        }

        /// <summary>
        /// Accepts only a signature with exactly one reference whose URI is empty, meaning it
        /// covers the whole document. Signatures that refer to part of the document return false
        /// before the RSA check, and only the first Signature element is examined.
        /// </summary>
        private static bool VerifyXmlFile(XmlDocument doc, RSA key)
        {
            SignedXml signedXml = new SignedXml(doc);
            XmlNodeList nodeList = doc.GetElementsByTagName("Signature");
            signedXml.LoadXml((XmlElement)nodeList[0]);
            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "")
                return false;
            return signedXml.CheckSignature(key);
        }

        /// <summary>
        /// Plain data holders used by the Get... methods and the XML readers; they do no
        /// validation.
        /// </summary>
        public class KeySubjectPair
        {
            public string PublicKey { get; set; }

            public string Subject { get; set; }

        }

        public class FilenameHashPair
        {
            public string Filename { get; set; }

            public string Hash { get; set; }

        }

        public class FilenameHashesPair
        {
            public string Filename { get; set; }

            public HashSet<string> Hash { get; set; }

        }
    }
}
