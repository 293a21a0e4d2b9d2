using Seco.Common.RemotingTypes;
using System;
using System.IO;
using System.Xml;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Installs an item of a SECO package by copying its file below <see cref="DestinationPathRoot"/>.
    /// </summary>
    internal abstract class FileItemHandler : IInstallationItemHandler
    {
        internal readonly InstallationItem installationItem;
        private readonly IFileSystemManager _fileSystemManager;

        protected FileItemHandler(InstallationItem installationItem, IFileSystemManager fileSystemManager)
        {
            if (installationItem == null)
            {
                throw new ArgumentNullException("installationItem", "installationItem is null.");
            }

            this.installationItem = installationItem;
            _fileSystemManager = fileSystemManager;
        }

        /// <summary>
        /// Install, Uninstall and CheckAvailability each read this again. It must yield the same
        /// root each time, or uninstall looks somewhere other than where install copied.
        /// </summary>
        protected abstract string DestinationPathRoot { get; }

        /// <summary>
        /// Whether the file keeps the package's top folder (e.g. "examples") below <see cref="DestinationPathRoot"/>.
        /// </summary>
        protected virtual bool KeepLocalSecoFileStructure
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// For example, LocalPath "examples/Demo/a.txt" gives "Demo/a.txt" unless a subclass
        /// returns true from KeepLocalSecoFileStructure.
        /// </summary>
        internal string RelativeDestinationPath
        {
            get
            {
                return KeepLocalSecoFileStructure ? installationItem.LocalPath : PathHelper.RemoveRootDirectoryOfRelativePath(installationItem.LocalPath);
            }
        }

        /// <summary>
        /// copy the file to its destination
        /// </summary>
        /// <param name="tempDirPath">Temporary source directory for the SECO package.</param>
        /// <returns>RemotingResult</returns>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            string sourceFileName = Path.Combine(tempDirPath, installationItem.LocalPath);
            // A missing source file is reported as ManifestFileNotFound rather than thrown.
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, string.Empty, string.Empty);
            }

            string destinationFileName = Path.Combine(DestinationPathRoot, RelativeDestinationPath);
            // The destination folder is created before the copy. An existing file at the
            // destination is overwritten.
            _fileSystemManager.CreateDirectory(Path.GetDirectoryName(destinationFileName));
            _fileSystemManager.CopyFile(sourceFileName, destinationFileName, true);
            return new RemotingResult(RepositoryActionResult.Success, installationItem.DisplayName, string.Empty);
        }

        /// <summary>
        /// delete the file and the folders it leaves empty below <see cref="DestinationPathRoot"/>
        /// </summary>
        public RemotingResult Uninstall()
        {
            string destinationFileName = Path.Combine(DestinationPathRoot, RelativeDestinationPath);
            // Uninstalling a file that is already gone yields FileNotFound, not Success.
            if (!_fileSystemManager.FileExists(destinationFileName))
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            _fileSystemManager.FileDelete(destinationFileName);
            // The limit is the number of folders in the relative path. For example,
            // "Demo/Sub/a.txt" splits into 3 parts, giving 2.
            PathHelper.DeleteEmptyParentFoldersRecursively(destinationFileName, PathHelper.SplitRelativePath(RelativeDestinationPath).Length - 1);
            return new RemotingResult(RepositoryActionResult.Success, installationItem.DisplayName, string.Empty);
        }

        /// <summary>
        /// check whether the file is in place
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            if (!_fileSystemManager.FileExists(Path.Combine(DestinationPathRoot, RelativeDestinationPath)))
            {
                return ItemAvailability.NotAvailable;
            }

            return ItemAvailability.Available;
        }
    }
}
