/*
 * Wraps one entry of a package zip archive, exposing its path, whether it is a file or a folder, a
 * readable content stream, and extraction to disk. Instances share the archive's ZipFile, so every
 * operation needs that archive to still be open.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Evberen.XO.Seco
{
    /// <summary>
    /// Represents an Artifact (subfolder/file) in a SECO package file.
    /// </summary>
    public class SecoArtifact
    {
        public enum SecoArtifactType
        {
            File = 0,
            Folder
        }

        private ZipFile zipFile;
        private ZipEntry zipEntry;
        /// <summary>
        /// Chunk size for CopyStream; it only changes how many reads are made, not the result.
        /// </summary>
        private const int BUFFER_SIZE = 2048;

        internal SecoArtifact(ZipFile zipFile, ZipEntry zipEntry)
        {
            this.zipFile = zipFile;
            this.zipEntry = zipEntry;
        }

        public String ArtifactPath
        {
            get { return this.zipEntry.Name; }
        }

        public SecoArtifactType ArtifactType
        {
            get
            {
                return zipEntry.IsDirectory ? SecoArtifactType.Folder : SecoArtifactType.File;
            }
        }

        /// <summary>
        /// Each call opens a new stream over the entry's data, and the caller must dispose it.
        /// </summary>
        public Stream GetContentStream()
        {
            return zipFile.GetInputStream(this.zipEntry);
        }

        /// <summary>
        /// Unpack artifact to the file system.
        /// File structure from SECO package is copied to the file system.
        /// </summary>
        /// <example>first			-> basePath\first
        ///          first/a.txt		-> basePath\first\a.txt
        ///          second/a.txt		-> basePath\second\a.txt
        /// </example>
        /// <param name="basePath"></param>
        public void UnpackToFileSystem(String basePath, bool recreateArchiveDirectoryStructure)
        {
            String fileSystemPath;
            // With recreateArchiveDirectoryStructure false, only the last '/'-separated segment is
            // kept. So "first/a.txt" lands at basePath\a.txt, and files with the same name in
            // different folders overwrite each other.
            if (recreateArchiveDirectoryStructure)
            {
                fileSystemPath = Path.Combine(basePath, ArtifactPath);
            }
            else
            {
                string[] array = ArtifactPath.Split('/');
                fileSystemPath = Path.Combine(basePath, array[array.Length - 1]);
            }
            // The containment check runs after full-path normalization. With basePath C:\out, an
            // entry "../x.txt" resolves to C:\x.txt, fails the prefix test against C:\out\ and
            // throws. The equality clause admits a path that resolves to basePath itself, such as
            // a folder entry "first/" unpacked flat, whose last segment is empty. The prefix
            // comparison is ordinal and therefore case-sensitive.
            String fullBasePath = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            fileSystemPath = Path.GetFullPath(fileSystemPath);
            if (!fileSystemPath.StartsWith(fullBasePath, StringComparison.Ordinal)
                && !String.Equals(fileSystemPath + Path.DirectorySeparatorChar, fullBasePath, StringComparison.Ordinal))
            {
                throw new IOException("Artifact path '" + ArtifactPath + "' resolves outside the base directory.");
            }
            

            // Parent folders are created first because the archive need not list folder entries,
            // or may list them only after their files.
            if (ArtifactType == SecoArtifactType.File)
            {
                //pre create directories
                Directory.CreateDirectory(Path.GetDirectoryName(fileSystemPath));

                // FileMode.Create overwrites any existing file at the target path.
                using(Stream inputStream = this.GetContentStream())
                using(Stream outputStream = new FileStream(fileSystemPath, FileMode.Create))
                {
                    this.CopyStream(inputStream, outputStream);
                }
            }
            else
            {
                Directory.CreateDirectory(fileSystemPath);
            }
        }

        /// <summary>
        /// Copies until Read returns 0, which marks the end of the stream; a short read is written
        /// as it is and does not end the loop.
        /// </summary>
        private void CopyStream(Stream inputStream, Stream outputStream)
        {
            int read;
            byte[] buffer = new byte[BUFFER_SIZE];
            do
            {
                read = inputStream.Read(buffer, 0, buffer.Length);
                if (read > 0)
                {
                    outputStream.Write(buffer, 0, read);
                }
            } while (read > 0);
        }

        public override string ToString()
        {
            return ArtifactPath;
        }
    }
}
