using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace JaldeMex.Installer.Compression.Zip
{
    /// <summary>
    /// A zip archive: reads and extracts an existing one, or collects files and saves a new one.
    /// </summary>
    public class ZipFile : IEnumerable<ZipEntry>, IDisposable
    {
        private readonly string fileName;

        private readonly ZipArchive archive;

        private readonly List<ZipEntry> entries = new List<ZipEntry>();

        /// <summary>
        /// Entry name in the archive and the file to add, written by <see cref="Save"/>.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> addedFiles = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Opens the archive if the file exists, else starts a new archive that <see cref="Save"/> writes to it.
        /// </summary>
        public ZipFile(string fileName) : this(fileName, File.Exists(fileName))
        {
        }

        private ZipFile(string fileName, bool read)
        {
            this.fileName = fileName;
            if (read)
            {
                archive = new ZipArchive(File.OpenRead(fileName), ZipArchiveMode.Read);
                entries.AddRange(archive.Entries.Select(l => new ZipEntry(l)));
            }
        }

        public event EventHandler<ExtractProgressEventArgs> ExtractProgress;

        /// <summary>
        /// Gets the entry with the given path, ignoring case; null if there is none.
        /// </summary>
        public ZipEntry this[string fileName]
        {
            get
            {
                var name = fileName.Replace('\\', '/');
                return entries.FirstOrDefault(l => string.Equals(l.FileName, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Opens an existing archive.
        /// </summary>
        public static ZipFile Read(string fileName)
        {
            return new ZipFile(fileName, true);
        }

        /// <summary>
        /// Selects the entries whose name matches a pattern with '*' and '?', ignoring case. A pattern with a folder
        /// ("Html/*") is matched against the whole path, else against the file name.
        /// </summary>
        public ICollection<ZipEntry> SelectEntries(string selectionCriteria)
        {
            var criteria = selectionCriteria.Replace('\\', '/');
            var pattern = new Regex("^" + Regex.Escape(criteria).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            var wholePath = criteria.Contains("/");
            return entries.Where(l => pattern.IsMatch(wholePath ? l.FileName : Path.GetFileName(l.FileName.TrimEnd('/')))).ToList();
        }

        /// <summary>
        /// Extracts the selected entries (of the given folder in the archive, or of all folders if it is null) below a folder.
        /// </summary>
        public void ExtractSelectedEntries(string selectionCriteria, string directoryPathInArchive, string extractDirectory)
        {
            foreach (var entry in SelectEntries(selectionCriteria))
            {
                if (directoryPathInArchive == null || entry.FileName.StartsWith(directoryPathInArchive.Replace('\\', '/').TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                {
                    entry.Extract(extractDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// Extracts all entries below a folder and reports the progress through <see cref="ExtractProgress"/>.
        /// </summary>
        public void ExtractAll(string path, ExtractExistingFileAction extractExistingFile)
        {
            if (RaiseExtractProgress(ZipProgressEventType.Extracting_BeforeExtractAll, null, 0))
            {
                return;
            }

            foreach (var entry in entries)
            {
                entry.ExtractExistingFile = extractExistingFile;
                entry.Extract(path, entry.ExtractExistingFile, written => RaiseExtractProgress(ZipProgressEventType.Extracting_EntryBytesWritten, entry, written));
                if (RaiseExtractProgress(ZipProgressEventType.Extracting_AfterExtractEntry, entry, entry.UncompressedSize))
                {
                    return;
                }
            }

            RaiseExtractProgress(ZipProgressEventType.Extracting_AfterExtractAll, null, 0);
        }

        /// <summary>
        /// Adds a file under its own folder path (without the drive or root).
        /// </summary>
        public void AddFile(string fileName)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            AddFile(fileName, directory.Substring(Path.GetPathRoot(directory).Length));
        }

        /// <summary>
        /// Adds a file under the given folder of the archive.
        /// </summary>
        public void AddFile(string fileName, string directoryPathInArchive)
        {
            addedFiles.Add(new KeyValuePair<string, string>(CombineEntryName(directoryPathInArchive, Path.GetFileName(fileName)), fileName));
        }

        /// <summary>
        /// Adds the files of a folder and its sub folders under the given folder of the archive.
        /// </summary>
        public void AddDirectory(string directoryName, string directoryPathInArchive)
        {
            var root = Path.GetFullPath(directoryName);
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                AddFile(file, CombineEntryName(directoryPathInArchive, Path.GetDirectoryName(file).Substring(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length)));
            }
        }

        /// <summary>
        /// Writes the entries of the opened archive and the added files to the archive file.
        /// </summary>
        public void Save()
        {
            var tempFileName = fileName + ".tmp";
            using (var zip = new ZipArchive(File.Create(tempFileName), ZipArchiveMode.Create))
            {
                foreach (var entry in archive?.Entries ?? Enumerable.Empty<ZipArchiveEntry>())
                {
                    using (var output = zip.CreateEntry(entry.FullName).Open())
                    using (var input = entry.Open())
                    {
                        input.CopyTo(output);
                    }
                }

                foreach (var addedFile in addedFiles)
                {
                    using (var output = zip.CreateEntry(addedFile.Key).Open())
                    using (var input = File.OpenRead(addedFile.Value))
                    {
                        input.CopyTo(output);
                    }
                }
            }

            archive?.Dispose();
            File.Delete(fileName);
            File.Move(tempFileName, fileName);
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            archive?.Dispose();
        }

        private static string CombineEntryName(string directory, string name)
        {
            var parts = new[] { directory, name }.Select(l => (l ?? string.Empty).Replace('\\', '/').Trim('/')).Where(l => l.Length > 0);
            return string.Join("/", parts);
        }

        private bool RaiseExtractProgress(ZipProgressEventType eventType, ZipEntry entry, long bytesTransferred)
        {
            var handler = ExtractProgress;
            if (handler == null)
            {
                return false;
            }

            var args = new ExtractProgressEventArgs(eventType, entry, bytesTransferred);
            handler(this, args);
            return args.Cancel;
        }
    }
}
