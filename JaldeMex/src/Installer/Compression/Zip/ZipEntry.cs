/*
 * Wraps one ZipArchiveEntry, exposes its path with '/' separators, and extracts it either to a
 * stream or below a folder. Extraction to a folder resolves the full target path and rejects any
 * entry that would land outside that folder. Directory entries then get a folder created, and
 * existing files are skipped under DoNotOverwrite. File content is copied in chunks, with the
 * running byte count sent to an optional callback that ZipFile.ExtractAll uses for progress
 * events.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace JaldeMex.Installer.Compression.Zip
{
    /// <summary>
    /// A file or folder in a zip archive.
    /// </summary>
    public class ZipEntry
    {
        private readonly ZipArchiveEntry entry;

        internal ZipEntry(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// Gets the path of the entry in the archive, with '/' between folders.
        /// </summary>
        public string FileName => entry.FullName.Replace('\\', '/');

        /// <summary>
        /// Directory entries are recognised only by a trailing '/', and FileName has already turned
        /// any '\' into '/'.
        /// </summary>
        public bool IsDirectory => FileName.EndsWith("/");

        public long UncompressedSize => entry.Length;

        /// <summary>
        /// The Extract overloads take the action as a parameter and do not read this property.
        /// </summary>
        public ExtractExistingFileAction ExtractExistingFile { get; set; }

        /// <summary>
        /// Writes the content of the entry to a stream.
        /// </summary>
        public void Extract(Stream stream)
        {
            // Writes at the stream's current position and leaves the stream open for the caller.
            using (var source = entry.Open())
            {
                source.CopyTo(stream);
            }
        }

        /// <summary>
        /// Extracts the entry below a folder, keeping its path in the archive.
        /// </summary>
        public void Extract(string baseDirectory, ExtractExistingFileAction extractExistingFile)
        {
            Extract(baseDirectory, extractExistingFile, null);
        }

        internal void Extract(string baseDirectory, ExtractExistingFileAction extractExistingFile, Action<long> bytesWritten)
        {
            // The trailing separator keeps the prefix check exact. Without it, root "C:\out" would
            // also accept a target in "C:\out2".
            var root = Path.GetFullPath(baseDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            // With base "C:\out" and FileName "../x.txt", the target resolves to "C:\x.txt", which
            // does not start with "C:\out\", so an IOException is thrown. The comparison is
            // ordinal and case-sensitive.
            var target = Path.GetFullPath(Path.Combine(root, FileName));
            if (!target.StartsWith(root, StringComparison.Ordinal))
            {
                throw new IOException("The entry '" + FileName + "' would be extracted outside the target folder.");
            }
            // Directory entries are created even under DoNotOverwrite, and the callback is not
            // invoked for them.
            if (IsDirectory)
            {
                Directory.CreateDirectory(target);
                return;
            }

            // An existing file is skipped without error and without any callback.
            if (extractExistingFile == ExtractExistingFileAction.DoNotOverwrite && File.Exists(target))
            {
                return;
            }

            // File.Create replaces and truncates an existing file under OverwriteSilently.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var source = entry.Open())
            using (var output = File.Create(target))
            {
                // The callback receives the cumulative count. A 200000-byte entry reports 81920,
                // 163840, then 200000.
                var buffer = new byte[81920];
                long written = 0;
                int count;
                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, count);
                    written += count;
                    bytesWritten?.Invoke(written);
                }
            }
        }
    }
}
