namespace JaldeMex.Installer.Engine.Extractor
{
    using System;
    using System.IO;
    using System.Text;
    using JaldeMex.Installer.Compression.Zip;
    using JaldeMex.Installer.Logging;

    /// <summary>
    /// Contains helper methods for easier use of ZIP functions
    /// </summary>
    public static class ZipHandler
    {
        #region Public Methods

        /// <summary>
        /// Gets a file from a zip archive
        /// </summary>
        /// <param name="zipFile">Containing the component</param>
        /// <param name="filePath">Path of the file inside the zip file</param>
        /// <param name="encoding">Encoding of the file, UTF-8 if not given</param>
        /// <returns>Extracted file as string</returns>
        public static string GetSingleFile(FileInfo zipFile, string filePath, Encoding encoding = null)
        {
            // Failures are logged and rethrown with throw; so callers still see the original
            // exception and stack trace.
            try
            {
                string result;
                using (ZipFile zip = ZipFile.Read(zipFile.FullName))
                {

                    using (MemoryStream stream = GetSingleFileStream(zipFile, filePath))
                    {
                        // Falls back to UTF-8 when no encoding is given. Disposing the reader also
                        // disposes the memory stream.
                        using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Gets a file from a zip archive as memory stream
        /// </summary>
        /// <param name="zipFile">Containing the component</param>
        /// <param name="filePath">Path of the file inside the zip file</param>
        /// <returns>Extracted file as memory stream</returns>
        public static MemoryStream GetSingleFileStream(FileInfo zipFile, string filePath)
        {
            // The returned stream belongs to the caller, who must dispose it.
            MemoryStream stream = new MemoryStream();
            // A null archive yields an empty stream rather than an exception.
            if(zipFile == null)
            {
                return stream;
            }

            using (ZipFile zip = ZipFile.Read(zipFile.FullName))
            {
                var entry = zip[filePath];
                if (entry == null)
                {
                    // Only the file name is reported, not its folder path inside the archive.
                    throw new Exception(Path.GetFileName(filePath) + " not valid.");
                }

                entry.Extract(stream);
                // Extraction leaves the position at the end, so rewinding lets readers start at
                // the first byte.
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary>
        /// Gets the installer's metadata from the manifest file for a product component
        /// </summary>
        /// <param name="componentFileInfo">The Products component FileInfo.</param>
        /// <returns>Manifest file for the product component</returns>
        public static string GetManifest(FileInfo componentFileInfo)
        {
            return GetSingleFile(componentFileInfo, "meta-inf/Manifest.xml");
        }

        /// <summary>
        /// Gets the sum of the uncompressed sizes of all files in a component.
        /// </summary>
        /// <param name="componentFileName">Name of the considered component.</param>
        /// <returns>The uncompressed size of all files.</returns>
        public static long GetUncompressedSize(string componentFileName)
        {
            long uncompressedSizeSum = 0;
            try
            {
                using (ZipFile zip = new ZipFile(componentFileName))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        // Directory entries are skipped so only file contents are counted. An
                        // archive with no files gives 0.
                        if (!entry.IsDirectory)
                        {
                            uncompressedSizeSum += entry.UncompressedSize;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                throw;
            }

            return uncompressedSizeSum;
        }
        #endregion
    }
}
