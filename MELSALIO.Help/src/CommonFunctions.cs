/*
 * Helper routines for a local help service. They probe a content delivery backend over one shared
 * HTTP client, check the machine's HTTPS port setup through netsh and the certificate store, and
 * list locally stored books. They then ask the backend which of those books have updates, and
 * compute hex hashes of strings and files. GetBookUpdateData sends the book names that
 * GetLocalBookList finds. The backend URL is joined to endpoint names by plain string
 * concatenation, so it needs a trailing slash. LockHelpSources and UnlockHelpSources share a flag
 * owned by the caller: a lock call leaves it set until an unlock clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Newtonsoft.Json;

namespace MELSALIO.Help
{
    internal static class CommonFunctions
    {
        /// <summary>
        /// Used both as the read buffer size and as the length of the derived prefix in
        /// CalculateSaltedHash.
        /// </summary>
        public const int EightKiloBytes = 8192;

        internal static bool CheckForBackendConnection(Uri contentDeliveryServiceUrl)
        {
            var checkAliveUri = new Uri(contentDeliveryServiceUrl + "isAlive");
            try
            {
                // The async call runs on the thread pool and is awaited through Result, so this
                // method blocks the caller for up to the client's ten-second timeout.
                var result = Task.Run(async () => (await Client.GetAsync(checkAliveUri).ConfigureAwait(false)).StatusCode).Result;
                return System.Net.HttpStatusCode.OK == result;
            }
            catch
            {
                // Timeouts, DNS failures and refused connections all count as an unreachable
                // backend.
                return false;
            }
        }

        internal static bool IsPortConfiguredForSsl(int port)
        {
            var isPortConfiguredForSsl = false;
            var processInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.SystemDirectory, "netsh.exe"),
                Arguments = string.Format("http show sslcert ipport=0.0.0.0:{0}", port),
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var netsh = new Process())
            {
                netsh.StartInfo = processInfo;
                netsh.Start();

                // Spaces are removed so the label matches as "CertificateHash:" whatever padding
                // netsh uses, and the thumbprint comes out as a continuous hex string.
                var output = netsh.StandardOutput.ReadToEnd().Replace(" ", "");

                var pos = output.IndexOf("CertificateHash:", StringComparison.OrdinalIgnoreCase);
                if (pos != -1)
                {
                    pos += "CertificateHash:".Length;
                    // The thumbprint runs from just after the label up to the end of that output
                    // line.
                    var pos2 = output.IndexOf(Environment.NewLine, pos, StringComparison.OrdinalIgnoreCase);
                    if (pos2 != -1)
                    {
                        var thumbprint = output.Substring(pos, pos2 - pos);
                        var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                        store.Open(OpenFlags.ReadOnly);
                        // Passing false returns certificates regardless of validity, so the chain
                        // is checked separately by Verify below.
                        var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                        // Only the first match is checked, and a certificate that fails chain
                        // verification leaves the port reported as not configured.
                        if (certificates.Count > 0 && certificates[0].Verify())
                        {
                            isPortConfiguredForSsl = true;
                        }
                        store.Close();
                    }
                }
            }

            if (isPortConfiguredForSsl)
            {
                processInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.SystemDirectory, "netsh.exe"),
                    Arguments = string.Format("http show urlacl url=https://localhost:{0}/", port),
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var netsh = new Process())
                {
                    netsh.StartInfo = processInfo;
                    netsh.Start();

                    var output = netsh.StandardOutput.ReadToEnd().Replace(" ", "");

                    if (output.IndexOf("ReservedURL:", StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        isPortConfiguredForSsl = false;
                    }
                }
            }
            return isPortConfiguredForSsl;
        }

        internal static string GetLanguageCountryId(string language)
        {
            // Values that already hold a region, such as "de-AT", are returned unchanged.
            if (language.Contains("-"))
            {
                return language;
            }

            // A two-letter code is mapped to a culture identifier and turned into its full culture
            // name; a code missing from the map throws KeyNotFoundException.
            return new CultureInfo(LanguageLocaleMap[language]).Name;
        }

        internal static List<string> GetLocalBookList(Uri baseUri, HelpBrickLogger helpBrickLogger)
        {
            var localBookList = new List<string>();
            try
            {
                // CreateDirectory returns the existing folder or creates an empty one, so a first
                // run yields an empty list instead of an error.
                var baseDirectory = Directory.CreateDirectory(Path.Combine(baseUri.LocalPath, "books"));
                var localBooks = baseDirectory.GetFiles();
                foreach (var localBook in localBooks)
                {
                    // The book id is the file name without its extension, so "guide.zip" is
                    // reported as "guide".
                    localBookList.Add(Path.GetFileNameWithoutExtension(localBook.Name));
                }
            }
            catch (Exception exception)
            {
                // Failures are logged only as warnings, and whatever names were collected so far
                // are still returned.
                helpBrickLogger.Warn("GetLocalBookList: " + exception.Message);
            }
            return localBookList;
        }
        
        internal static async Task<List<BookUpdateData>> GetBookUpdateData(Uri baseUri, Uri contentDeliveryServiceUrl, string product , string productVersion , HelpBrickLogger helpBrickLogger, bool offlineHelp = false)
        {
            var bookUpdateData = new List<BookUpdateData>();
            try
            {
                var localBookList = GetLocalBookList(baseUri, helpBrickLogger);
                // With no local books no request is sent and the empty list is returned.
                if (localBookList != null && localBookList.Any())
                {
                    string responseData = null;
                    var content = new StringContent(
                        JsonConvert.SerializeObject(new Dictionary<string, object> { { "product", product }, 
                                                                                    { "productVersion", productVersion },
                                                                                    { "bookIds", localBookList } }),
                        Encoding.UTF8, "application/json");
                    var url = new Uri(contentDeliveryServiceUrl + "checkForBookUpdates");
                    helpBrickLogger.Info(string.Format("GetBookUpdateData - Request is: {0}", url));
                    var response = await Client.PostAsync(url, content).ConfigureAwait(false);
                    if (response != null)
                    {
                        responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                    
                    // An empty body or an empty JSON array both leave the result as an empty list.
                    if (!string.IsNullOrEmpty(responseData) && (responseData != "[]"))
                    {
                        bookUpdateData = JsonConvert.DeserializeObject<List<BookUpdateData>>(responseData);
                    }
                }
            }
            catch (Exception exception)
            {
                // Network, timeout and JSON errors are logged and swallowed, so callers always get
                // a list, never an exception.
                helpBrickLogger.Error("Error in GetBookUpdateData: " + exception.Message);
            }
            return bookUpdateData;
        }


        private static byte[] HashFile(string algorithmName, FileInfo fileInfo, HelpBrickLogger helpBrickLogger)
        {
            byte[] hash;
            try
            {
                // HashAlgorithm.Create returns null for an unknown name, and the null-conditional
                // call then leaves the result null.
                using (var hashingAlgorithm = HashAlgorithm.Create(algorithmName))
                {
                    using (var fileStream = fileInfo.OpenRead())
                    {
                        hash = hashingAlgorithm?.ComputeHash(fileStream);
                    }
                }
            }
            catch (Exception exception)
            {
                helpBrickLogger.Error("Error in HashFile: " + exception.Message);
                throw;
            }

            return hash;
        }

        /// <summary>
        /// The result is uppercase hex without separators: bytes 0x0A and 0xFF give "0A-FF" from
        /// BitConverter and then "0AFF".
        /// </summary>
        internal static string CreateCustomHash(string algorithmName, string hashContent, HelpBrickLogger helpBrickLogger)
        {
            byte[] hash;
            try
            {
                var stringStream = new MemoryStream(Encoding.UTF8.GetBytes(hashContent));

                using (var hashingAlgorithm = HashAlgorithm.Create(algorithmName))
                {
                    hash = hashingAlgorithm?.ComputeHash(stringStream);
                }
            }
            catch (Exception exception)
            {
                helpBrickLogger.Error("Error in CreateSHA256Hash: " + exception.Message);
                throw;
            }

            // An unknown algorithm name yields an empty string instead of throwing.
            return BitConverter.ToString(hash ?? Array.Empty<byte>()).Replace("-", "");
        }

        /// <summary>
        /// The digest covers a prefix derived from the file name plus the file's bytes, so it
        /// changes when either changes but not when only the directory differs.
        /// </summary>
        internal static string CalculateSaltedHash(Uri baseFileUri, string relativeFilePath, HelpBrickLogger helpBrickLogger)
        {
            if (!File.Exists(Path.Combine(baseFileUri.LocalPath, relativeFilePath)))
            {
                throw new FileNotFoundException();
            }
            var fileName = Path.GetFileName(relativeFilePath);

            using (var hashingAlgorithm = SHA256.Create())
            {
                // the salt is the file name, filled up with zero bytes to the eight bytes that Rfc2898DeriveBytes needs
                var salt = Encoding.UTF8.GetBytes(fileName);
                // A five-byte name such as "a.htm" gains three zero bytes; names of eight bytes or
                // more are left as they are.
                Array.Resize(ref salt, Math.Max(salt.Length, 8));
                using (var deriveBytes = new Rfc2898DeriveBytes(fileName, salt))
                {
                    // The 8192 derived bytes go into the hash first, with no output buffer, ahead
                    // of any file content.
                    hashingAlgorithm.TransformBlock(deriveBytes.GetBytes(EightKiloBytes), 0, EightKiloBytes, null, 0);
                }

                using (var fileStream = new FileStream(Path.Combine(baseFileUri.LocalPath, relativeFilePath), FileMode.Open, FileAccess.Read))
                {
                    var buffer = new byte[EightKiloBytes];
                    int readBytes;
                    // Reading in 8 KB chunks keeps memory flat for large files; each chunk is
                    // hashed only up to the bytes actually read.
                    while ((readBytes = fileStream.Read(buffer, 0, EightKiloBytes)) > 0)
                    {
                        hashingAlgorithm.TransformBlock(buffer, 0, readBytes, null, 0);
                    }
                }

                // finalize the hash
                hashingAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                // The SHA-256 digest of 32 bytes becomes 64 uppercase hex characters.
                return BitConverter.ToString(hashingAlgorithm.Hash).Replace("-", "");
            }
        }

        /// <summary>
        /// Values are culture identifiers for the CultureInfo integer constructor used in
        /// GetLanguageCountryId.
        /// </summary>
        internal static readonly Dictionary<string, int> LanguageLocaleMap = new Dictionary<string, int>()
        {
            { "en", 1033}, { "fr", 1036}, { "de", 1031}, { "es", 1034}, { "it", 1040}, { "pt", 2070}, { "zh", 2052}, { "ja", 1041}, { "ko", 1042}, { "ru", 1049}, { "tr", 1055}
        };

        /// <summary>
        /// One client is reused for all requests, and its ten-second timeout bounds both the alive
        /// check and the update query.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private static readonly object HelpSourcesLock = new object();

        internal enum SourceType
        {
            HelpBook,
            Frontend
        }
        
        /// <summary>
        /// The monitor lets only one caller at a time wait on and then set the flag, so two callers
        /// cannot both see it clear and take it together.
        /// </summary>
        internal static void LockHelpSources(ref bool isLocked)
        {
            lock (HelpSourcesLock)
            {
                var timeElapsed = 0;
                // Polls once per second. When thirty sleeps have passed it throws
                // TimeoutException, leaving the flag untouched.
                while (Volatile.Read(ref isLocked) && timeElapsed <= 30)
                {
                    Thread.Sleep(1000);
                    timeElapsed++;
                    if (timeElapsed == 30)
                    {
                        throw new TimeoutException(string.Format("LockHelpSources: Help Sources still locked after {0} seconds!", 30));
                    }
                }
                Volatile.Write(ref isLocked, true);
            }
        }
        
        internal static void UnlockHelpSources(ref bool isLocked)
        {
            // Clears the flag without taking the monitor, so a caller waiting in LockHelpSources
            // sees it at its next one-second poll.
            Volatile.Write(ref isLocked, false);
        }
    }
}
