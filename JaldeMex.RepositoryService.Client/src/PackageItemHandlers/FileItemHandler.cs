/*
 * Installs and removes plain files, online help files and whole folders that a package carries in
 * its extracted temporary directory, all through IFileSystemManager. Each Install records where
 * the item went in the item's UniqueId, and each Uninstall works only from that value, so UniqueId
 * must hold what Install wrote when Uninstall runs. FileItemHandler and FolderItemHandler store
 * the target path before placeholder expansion and expand it again when removing.
 * OnlineHelpFileItemHandler stores its path relative to the installation version path. A missing
 * source or target is reported as FileNotFound rather than thrown.
 */
using System;
using System.IO;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Utilities;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    internal class FileItemHandler : IOItemHandler, IPackageItemHandler
    {
        private readonly PackageComponentItemsFile fileItem;
        IFileSystemManager _fileSystemManager;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public FileItemHandler(PackageComponentItemsFile fileItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager) :
            base(targetConfiguration)
        {
            if (fileItem == null) throw new ArgumentNullException("fileItem", "fileItem is null.");
            this.fileItem = fileItem;
            _fileSystemManager = fileSystemManager;
        }

        /// <summary>Whether the Overwrite option of the item lets the file replace an existing one.</summary>
        internal bool MayOverwrite(string sourceFileName, string targetFileName)
        {
            // Copying is allowed when no Overwrite setting exists or nothing is at the target yet;
            // Yes and No decide without looking at versions.
            if (fileItem.Overwrite == null || !_fileSystemManager.FileExists(targetFileName))
            {
                return true;
            }
            switch (fileItem.Overwrite.Option)
            {
                case PackageComponentItemsFileOverwriteOption.Yes:
                    return true;
                case PackageComponentItemsFileOverwriteOption.No:
                    return false;
            }
            // Compares the target's version with the source's: with target 1.0 and source 2.0 the
            // result is negative, so TargetVersionSmaller allows the copy and TargetVersionGreater
            // refuses it.
            int comparison = _fileSystemManager.GetFileVersion(targetFileName).CompareTo(_fileSystemManager.GetFileVersion(sourceFileName));
            switch (fileItem.Overwrite.Option)
            {
                case PackageComponentItemsFileOverwriteOption.TargetVersionSmaller:
                    return comparison < 0;
                case PackageComponentItemsFileOverwriteOption.TargetVersionEqual:
                    return comparison == 0;
                case PackageComponentItemsFileOverwriteOption.TargetVersionGreater:
                    return comparison > 0;
                case PackageComponentItemsFileOverwriteOption.TargetVersionSmallerOrEqual:
                    return comparison <= 0;
                // Any option not listed above allows the copy when the target version is equal or
                // greater.
                default:
                    return comparison >= 0;
            }
        }

        /// <summary>Copies a file to the computer's file system.</summary>
        /// <param name="tempDirPath">Path to the temporary directory.</param>
        /// <param name="package">Extended packag information.</param>
        /// <returns>Remoting result.</returns>
        public RemotingResult Install(string tempDirPath, Package package)
        {
            string sourceFileName = Path.Combine(tempDirPath, fileItem.Path);
            // IgnoreArchiveFolder must be exactly "true" to flatten the path; Path "bin\a.dll"
            // then lands as "a.dll" directly in the target folder.
            string relativeTargetPath = fileItem.IgnoreArchiveFolder == "true" ? Path.GetFileName(fileItem.Path) : fileItem.Path;
            string targetFileName = Path.Combine(package.ResolveTargetDirectoryReference(fileItem.TargetFolder), relativeTargetPath);

            // Checked before UniqueId is set, so a missing source leaves the item unchanged.
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            // Write uid info into package item.
            fileItem.UniqueId = targetFileName;

            // Resolve environment variables.
            targetFileName = ExpandEnvironmentVariables(targetFileName);
            // Decided on the expanded path, where the file actually lands; a refusal returns
            // SkippedBecauseExistingItemIsBetter without copying.
            if (!MayOverwrite(sourceFileName, targetFileName))
            {
                return new RemotingResult(RepositoryActionResult.SkippedBecauseExistingItemIsBetter, string.Empty, string.Empty);
            }
            _fileSystemManager.CreateDirectory(Path.GetDirectoryName(targetFileName));
            // The directory is created first so the copy does not fail on a missing folder;
            // overwrite is passed as true because MayOverwrite has already decided.
            _fileSystemManager.CopyFile(sourceFileName, targetFileName, true);

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }

        public RemotingResult Uninstall(Package package)
        {
            // ExpandEnvironmentVariables throws ArgumentNullException when UniqueId is null.
            string path = ExpandEnvironmentVariables(fileItem.UniqueId);
            if (!_fileSystemManager.FileExists(path))
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            // Normal attributes are set first so read-only or hidden flags do not block the
            // deletion.
            _fileSystemManager.FileSetAttributes(path, FileAttributes.Normal);
            _fileSystemManager.FileDelete(path);

            // remove directory if empty
            DirectoryInfo di = _fileSystemManager.DirectoryInfo(Path.GetDirectoryName(path));
            // Only the file's own directory is removed, and only when it is left empty; parent
            // directories are not touched.
            if (di.IsEmpty())
            {
                di.SafeDelete(false);
            }

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }
    } // FileItemHandler

    /// <summary>
    /// Installs a help file into the add-on folder of the help for its language, but only when help
    /// for that language is present.
    /// </summary>
    internal class OnlineHelpFileItemHandler  : IOItemHandler, IPackageItemHandler
    {
        internal readonly PackageComponentItemsOnlineHelpFile onlineHelpFileItem;
        IFileSystemManager _fileSystemManager;
        /// <summary>
        ///     Constructor.
        /// </summary>
        public OnlineHelpFileItemHandler(PackageComponentItemsOnlineHelpFile onlineHelpFileItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager) :
            base(targetConfiguration)
        {
            if (onlineHelpFileItem == null) throw new ArgumentNullException("onlineHelpFileItem", "onlineHelpFileItem is null.");
            this.onlineHelpFileItem = onlineHelpFileItem;
            _fileSystemManager = fileSystemManager;
        }

        public RemotingResult Install(string tempDirPath, Package package)
        {
            // The first two letters of Culture choose the language, so "de-DE" gives "de"; a
            // Culture shorter than two characters makes Substring throw.
            string onlineHelpLanguage = onlineHelpFileItem.Culture.Substring(0, 2).ToLower();

            // Is target online help available?
            if (!_fileSystemManager.DirectoryExists(targetConfiguration.GetOnlineHelpPath(onlineHelpLanguage)))
            {
                return new RemotingResult(RepositoryActionResult.NotCompatible, string.Empty, string.Empty);
            }

            string sourceFileName = Path.Combine(tempDirPath, onlineHelpFileItem.Path);
            // Only the file name is kept, so any folders inside Path are dropped.
            string targetFileName = Path.Combine(targetConfiguration.GetOnlineHelpAddOnsPath(onlineHelpLanguage), Path.GetFileName(sourceFileName));

            // UniqueId is stored relative to the installation version path: every occurrence of
            // that path is removed and leading separators are trimmed, so "<base>\help\a.chm"
            // becomes "help\a.chm". Uninstall joins it back onto the same base.
            if (_fileSystemManager.FileExists(sourceFileName))
            {
                // Write uid info into package item.
                onlineHelpFileItem.UniqueId = targetFileName.Replace(targetConfiguration.GetSoMachineInstallationVersionPath(), string.Empty).TrimStart(Path.DirectorySeparatorChar).TrimStart(Path.AltDirectorySeparatorChar);

                // Ensure that target directory exists.
                string path = Path.GetDirectoryName(targetFileName);
                if (!_fileSystemManager.DirectoryExists(path))
                {
                    _fileSystemManager.CreateDirectory(path);
                }
                // Install file
                _fileSystemManager.CopyFile(sourceFileName, targetFileName, true);
            }
            else
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }

        public RemotingResult Uninstall(Package package)
        {
            // Rebuilds the absolute path from the relative UniqueId and the current installation
            // version path.
            string path = Path.Combine(this.targetConfiguration.GetSoMachineInstallationVersionPath(), onlineHelpFileItem.UniqueId);

            if (_fileSystemManager.FileExists(path))
            {
                _fileSystemManager.FileSetAttributes(path, FileAttributes.Normal);
                _fileSystemManager.FileDelete(path);

                // remove directory if empty
                DirectoryInfo di = _fileSystemManager.DirectoryInfo(Path.GetDirectoryName(path));
                // Errors while removing the emptied directory are swallowed, so a deleted file
                // always reports Ok.
                try
                {
                    bool bIsEmpty = di.IsEmpty();
                    if (bIsEmpty)
                    {
                        di.SafeDelete(false);
                    }
                }
                catch
                {
                    //Nothing to log - Directory not empty or access denied
                }
            }
            else
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Copies a whole folder out of the package and removes it again recursively.
    /// </summary>
    internal class FolderItemHandler : IOItemHandler, IPackageItemHandler
    {
        private readonly PackageComponentItemsFolder folderItem;
        IFileSystemManager _fileSystemManager;
        
        /// <summary>
        ///     Constructor.
        /// </summary>
        public FolderItemHandler(PackageComponentItemsFolder folderItem, TargetConfiguration targetConfiguration,IFileSystemManager fileSystemManager):
            base(targetConfiguration)
        {
            if (folderItem == null) throw new ArgumentNullException("folderItem", "folderItem is null.");
            this.folderItem = folderItem;
            _fileSystemManager = fileSystemManager;
        }

        /// <remarks>
        ///     Based on 
        ///     http://msdn.microsoft.com/en-us/library/bb762914.aspx
        /// </remarks>
        internal void CopyDirectory(string sourcePath, string targetPath, bool recursive)
        {
            // Copies the files of sourcePath into targetPath, creating targetPath when missing,
            // then descends into each subdirectory when recursive is true.
            DirectoryInfo source = _fileSystemManager.DirectoryInfo(sourcePath);

            // Check if the target directory exists, if not, create it.
            if (!_fileSystemManager.DirectoryExists(targetPath))
            {
                _fileSystemManager.CreateDirectory(targetPath);
            }

            // Copy each file into it's new directory.
            foreach (FileInfo fi in _fileSystemManager.GetFiles(source))
            {
                string destinationFileName = Path.Combine(targetPath, fi.Name);
                // Files with the same name at the target are overwritten; other files already
                // there are left alone.
                _fileSystemManager.FileCopyTo(fi, destinationFileName, true);
            }

            if (recursive) {
                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in _fileSystemManager.GetSubDirectories(source))
                {
                    string nextTargetSubDir = Path.Combine(targetPath, diSourceSubDir.Name);
                    // Each subdirectory maps to a directory of the same name under the target, so
                    // the tree shape is kept.
                    this.CopyDirectory(diSourceSubDir.FullName, nextTargetSubDir, recursive);
                }
            }
        }

        /// <summary>Copies a directory to the computer's file system.</summary>
        /// <param name="tempDirPath">Path to the temporary directory.</param>
        /// <param name="package">Extended packag information.</param>
        /// <returns>Remoting result.</returns>
        public RemotingResult Install(string tempDirPath, Package package)
        {
            string sourceDirectoryName = Path.Combine(tempDirPath, folderItem.Path);

            // The last segment of the item path names the target subfolder; trailing separators
            // are trimmed first, so "docs\manual\" yields "manual" rather than an empty name.
            string subFolder = Path.GetFileName(folderItem.Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            string targetDirectoryName = Path.Combine(package.ResolveTargetDirectoryReference(folderItem.TargetFolder), subFolder);

            // As with files, UniqueId keeps the path before expansion, and a missing source
            // returns FileNotFound with UniqueId unchanged.
            if (_fileSystemManager.DirectoryExists(sourceDirectoryName))
            {
                // Write uid info into package item.
                folderItem.UniqueId = targetDirectoryName;
                
                // Resolve environment variables.
                targetDirectoryName = ExpandEnvironmentVariables(targetDirectoryName);
                CopyDirectory(sourceDirectoryName, targetDirectoryName, true);
            }
            else
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }

        public RemotingResult Uninstall(Package package)
        {
            // The stored UniqueId is expanded again to find the installed folder.
            var path = _fileSystemManager.DirectoryInfo(ExpandEnvironmentVariables(folderItem.UniqueId));
            if (_fileSystemManager.DirectoryExists(path))
            {
                // Deletes the tree recursively; errors are swallowed and the result is still Ok.
                try
                {
                    path.SafeDelete(true);
                }
                catch
                {
                    //Nothing to log - Directory not empty or access denied
                }
            }
            else
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }
    } // FolderItemHandler
} // JaldeMex.RepositoryService.Client.PackageItemHandlers
