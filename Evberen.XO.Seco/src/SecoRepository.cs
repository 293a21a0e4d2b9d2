/*
 * Manages a folder of package files. On construction it scans the folder tree, loads every file
 * that parses as a package into an in-memory list, and reports progress through an optional
 * callback. That list then serves lookups by identification and duplicate checks. Adding copies a
 * package file into a subfolder named after its category, picks a free file name, and appends the
 * reloaded copy to the list. Removing deletes the file of the listed package with the same
 * identification. The default folder location comes from a machine-wide registry value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Evberen.XO.Seco
{
    public class SecoRepository : IEnumerable<SecoFile>
    {
        /// <summary>
        /// A fixed location under the machine-wide application data folder; the constructors take
        /// their default path from the registry value, not from this field.
        /// </summary>
        public static readonly string DEFAULT_REPOSITORY_DEFAULT_PATH = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Path.Combine("EcoStruxure Machine Expert", "Component Repository"));

        private const String KEY_VENDOR = @"SOFTWARE\Zallanex Electric";
        private const String VALUE_REPOSITORY_PATH = "PacDrive3 Component Repository";

        /// <summary>
        /// Number of candidate names tried when copying: n runs from 0 to 98, giving the plain name
        /// and then the suffixes _1 to _98.
        /// </summary>
        private const int FILES_WITH_SAME_BASENAME_MAX_NUMBER = 99;

        private String repositoryPath;
        private List<SecoFile> secoFiles;

        /// <summary>
        /// Receives the total file count and the zero-based index of the file about to be read.
        /// </summary>
        public delegate void InitProgressCallback(int totalCount, int currentElement);
        private InitProgressCallback progressCallback;

        /// <summary>
        /// Get path of SECO repository as it is defined in registry (HKLM) for the whole machine (not user dependent).
        /// </summary>
        public static String DefaultRepositoryPath
        {
            get 
            {
                // Returns null when the key is missing, or when the value is absent or not a
                // string.
                RegistryKey vendorKey = Registry.LocalMachine.OpenSubKey(KEY_VENDOR);
                if(vendorKey == null)
                    return null;

                return vendorKey.GetValue(VALUE_REPOSITORY_PATH) as String;
            }
            set 
            {
                if(value == null)
                    throw new ArgumentNullException("value - must not be null");

                // CreateSubKey opens the key or creates it; writing under HKEY_LOCAL_MACHINE
                // normally needs administrative rights.
                RegistryKey vendorKey = Registry.LocalMachine.CreateSubKey(KEY_VENDOR);
                vendorKey.SetValue(VALUE_REPOSITORY_PATH, value, RegistryValueKind.String);
            }
        }

        public SecoRepository(InitProgressCallback progressCallback)
        {
            String repositoryPath = SecoRepository.DefaultRepositoryPath;
            if(repositoryPath == null)
                throw new InvalidOperationException("default repository path not defined (missing registry value?)");

            Init(repositoryPath, progressCallback);
        }

        public SecoRepository(String repositoryPath, InitProgressCallback progressCallback)
        {
            Init(repositoryPath, progressCallback);
        }

        private void Init(String repositoryPath, InitProgressCallback progressCallback)
        {
            if (repositoryPath == null)
                throw new ArgumentNullException("repositoryPath", "must not be null");

            if (!Directory.Exists(repositoryPath))
                throw new ArgumentOutOfRangeException("repositoryPath", "directory does not exist in file system");

            this.repositoryPath = repositoryPath;
            this.progressCallback = progressCallback;

            this.secoFiles = new List<SecoFile>();

            // Every file at any depth is tried, whatever its extension. Files that are not zip
            // archives, or that lack a valid manifest, fail in the SecoFile constructor and are
            // silently skipped.
            String[] files = Directory.GetFiles(this.repositoryPath, "*", SearchOption.AllDirectories);
            int count = files.Length;
            for (int i = 0; i < count; i++)
            {
                String file = files[i];
                // Called before each file with indexes 0 to count-1. It is never called with an
                // index equal to count, and not at all for an empty folder.
                DoInitProgressCallback(count, i);

                try
                {
                    SecoFile secoFile = new SecoFile(file);
                    this.secoFiles.Add(secoFile);
                }
                catch
                {
                }
            }
        }

        private void DoInitProgressCallback(int totalCount, int currentElement)
        {
            if (progressCallback != null)
                progressCallback(totalCount, currentElement);
        }

        public String RepositoryPath
        {
            get { return this.repositoryPath; }
        }

        public Boolean IsSecoWithSameIdInRepository(SecoFile secoFile)
        {
            if (secoFile == null)
                throw new ArgumentNullException("secoPackage", "must not be null");

            // Matches by package identification only, not by file path.
            return this.secoFiles.Exists(secoFile.HasSamePackageIdentification);
        }

        public Boolean IsSecoFileInRepositoryDirectory(SecoFile secoFile)
        {
            if (secoFile == null)
                throw new ArgumentNullException("secoPackage - must not be null");

            String fullRepoPath = Path.GetFullPath(this.repositoryPath);
            String fullSecoFilePath = Path.GetFullPath(secoFile.FilePath);

            // A plain case-insensitive prefix test on the full paths; it does not require a
            // separator after the repository path.
            return fullSecoFilePath.StartsWith(fullRepoPath, StringComparison.OrdinalIgnoreCase);
        }

        public SecoFile this[SecoIdentification identification]
        {
            get
            {
                // Returns the first listed package with an equal identification, or null.
                return secoFiles.Find(file => file.MetaInformation.Identification == identification);
            }
        }

        public SecoFile AddSecoToRepository(SecoFile secoFile)
        {
            if (secoFile == null)
                throw new ArgumentNullException("secoPackage");

            if (IsSecoWithSameIdInRepository(secoFile))
                throw new InvalidOperationException("identical package already installed - uninstall first");

            // The category comes from the package manifest, so the path is resolved and checked to
            // stay inside the repository. "..\x" or an absolute path such as D:\pkg resolves
            // outside and is rejected. An empty category resolves to the repository itself and
            // puts the file at its root.
            String secoRepositoryCategoryPath = Path.Combine(this.repositoryPath, secoFile.MetaInformation.Category);
            String fullRepoPath = Path.GetFullPath(this.repositoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            String fullCategoryPath = Path.GetFullPath(secoRepositoryCategoryPath);
            if (!fullCategoryPath.Equals(fullRepoPath, StringComparison.OrdinalIgnoreCase) &&
                !fullCategoryPath.StartsWith(fullRepoPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("package category must denote a folder inside the repository");
            Directory.CreateDirectory(secoRepositoryCategoryPath);

            String targetFilePath = CopyFileToTargetDirectoryModifyNameIfNeeded(secoFile.FilePath, secoRepositoryCategoryPath);
            // The copy is read again so the listed instance points at the repository file, not at
            // the source.
            SecoFile newSecoFileInRepository = new SecoFile(targetFilePath);

            this.secoFiles.Add(newSecoFileInRepository);

            return newSecoFileInRepository;
        }

        private String CopyFileToTargetDirectoryModifyNameIfNeeded(String sourceFilePath, String targetDirectoryPath)
        {
            String fileName = Path.GetFileNameWithoutExtension(sourceFilePath);
            String fileExt = Path.GetExtension(sourceFilePath);

            for (int n = 0; n < FILES_WITH_SAME_BASENAME_MAX_NUMBER; n++)
            {
                String nStr = (n == 0) ? String.Empty : "_" + n;
                String fullPackageName = String.Format("{0}{1}{2}", fileName, nStr, fileExt);
                String fullPackagePath = Path.Combine(targetDirectoryPath, fullPackageName);

                // Example: if pkg.seco and pkg_1.seco already exist, the copy is named pkg_2.seco.
                if (File.Exists(fullPackagePath))
                    continue;

                try
                {
                    // File.Copy without overwrite throws an IOException if the name was taken
                    // after the existence check. That and any other IOException move on to the
                    // next name, while other exception types, such as UnauthorizedAccessException,
                    // propagate.
                    File.Copy(sourceFilePath, fullPackagePath);

                    // Remove file attribute, which limits write access afterwards 
                    File.SetAttributes(fullPackagePath, FileAttributes.Normal);

                    return fullPackagePath;
                }
                catch (IOException)
                {
                    // another one copied the file (or access denied) while we copying -> try next filename
                    continue;
                }
            }
            // Reached only after all 99 names were taken or failed.
            throw new IOException("coldn't copy file to target directory.");
        }

        public void RemoveSecoFromRepository(SecoFile secoFile)
        {
            if (secoFile == null)
                throw new ArgumentNullException("secoPackage");

            // The lookup is by identification, so the file removed is the listed one, whose path
            // can differ from secoFile's own. No match returns without an error.
            SecoFile secoPackageInRepository = this.secoFiles.Find(secoFile.HasSamePackageIdentification);
            if (secoPackageInRepository == null)
                return;
            // The entry leaves the list before the file is deleted, so if the deletion throws, the
            // list no longer holds it.
            this.secoFiles.Remove(secoPackageInRepository);

            // Clearing the attributes first lets a read-only file be deleted.
            File.SetAttributes(secoPackageInRepository.FilePath, FileAttributes.Normal);
            File.Delete(secoPackageInRepository.FilePath);
        }

        #region IEnumerable<SecoFile> Members

        /// <summary>
        /// Enumerates the in-memory list. It reflects adds and removes made through this instance
        /// but not later changes on disk, and adding or removing during enumeration makes the List
        /// enumerator throw.
        /// </summary>
        public IEnumerator<SecoFile> GetEnumerator()
        {
            return this.secoFiles.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.secoFiles.GetEnumerator();
        }

        #endregion
    }
}
