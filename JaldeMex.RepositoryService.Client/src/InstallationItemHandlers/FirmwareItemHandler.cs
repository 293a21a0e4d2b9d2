/*
 * Installs firmware by rebuilding a .sefirmware zip from the unpacked package into a
 * FirmwareRepository folder under the product's shared settings, without going through the
 * repository service. Install reads name, version, vendor and category from the manifest and
 * builds the item's DisplayName and a UniqueId of the form category\Name_Version.sefirmware. It
 * checks that the target stays inside the repository folder, then writes the zip and copies the
 * package's PDFs next to it. Uninstall works from UniqueId alone: it deletes the package, removes
 * the folder's PDFs once no .sefirmware is left there, and deletes folders it has emptied.
 * CheckAvailability only tests whether that package file exists.
 */
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Manifest.SecoPackage;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using static JaldeMex.Installer.Environment.SpecialFolders;
using Evberen.XO.Seco;
using JaldeMex.Installer.Compression.Zip;
using JaldeMex.Installer.Utilities;
using JaldeMex.RepositoryService.Client.SecoExtensions;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    internal sealed class FirmwareItemHandler : IInstallationItemHandler
    {
        /// <summary>
        /// Folder inside the unpacked package from which firmware files and PDFs are taken.
        /// </summary>
        private const string CONTENT_DIRECTORY_NAME = "content";
        private const string META_INF_DIRECTORY_NAME = "META-INF";
        private const string PDMAPPING_DIRECTORY_NAME = "PacDriveMapping";
        private const string MANIFEST_XML_FILE_NAME = "manifest.xml";
        /// <summary>
        /// Artifact type, compared case-insensitively, whose version and description go into the
        /// display name.
        /// </summary>
        private const string LMCFW = "LMCFW";
        /// <summary>
        /// Folder under the product's shared settings path that holds every installed firmware
        /// package.
        /// </summary>
        internal const string FIRMWAREREPOSITORY_DIRECTORY_NAME = "FirmwareRepository";

        private readonly InstallationItem installationItem;
        private readonly TargetConfiguration _targetConfiguration;
        private IFileSystemManager _fileSystemManager;
        public FirmwareItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager)
        {
            if (installationItem == null)
            {
                throw new ArgumentNullException("installationItem", "installationItem is null.");
            }

            this.installationItem = installationItem;
            _fileSystemManager = fileSystemManager;
            _targetConfiguration = targetConfiguration;
          
        }

        /// <summary>
        /// install firmware
        /// </summary>
        /// <param name="tempDirPath">Temporary source directory for the SECO package.</param>
        /// <returns>RemotingResult</returns>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            var secoMetaInformation = new SecoMetaInformation(manifest);
            // Only the first LMCFW artifact is used. When there is none, the package-level version
            // is shown instead.
            var packageArtifact = secoMetaInformation.ArtifactDescriptions.FirstOrDefault(item => item.Type.Equals(LMCFW, StringComparison.OrdinalIgnoreCase));
            if (packageArtifact == null)
            {
                // Example: Name 'Fw', Version '1.0' and Vendor 'V' give 'Fw, 1.0 (V)'.
                this.installationItem.DisplayName = string.Format("{0}, {1} ({2})", secoMetaInformation.Name, secoMetaInformation.Version, secoMetaInformation.Vendor);
            }
            else
            {
                if (packageArtifact.Description == null)
                {
                    this.installationItem.DisplayName = string.Format("{0}, {1} ({2})", secoMetaInformation.Name, packageArtifact.Version, secoMetaInformation.Vendor);
                }
                else
                {
                    // With artifact version '1.2' and description 'Rev B' this gives 'Fw, 1.2 (V)
                    // Rev B'; a null description drops the trailing part.
                    this.installationItem.DisplayName = string.Format("{0}, {1} ({2}) {3}", secoMetaInformation.Name, packageArtifact.Version, secoMetaInformation.Vendor, packageArtifact.Description);
                }
            }

            // The file name uses the package version even when the display name shows the artifact
            // version. Example: Name 'Fw' and Version '1.0' give 'Fw_1.0.sefirmware'.
            var firmwarePackageFileName = string.Format("{0}_{1}.sefirmware", secoMetaInformation.Name, secoMetaInformation.Version);
            var category = secoMetaInformation.Category;
            // UniqueId is set before any file work and is kept even if installation fails later;
            // Uninstall and CheckAvailability use it to find the package. With category 'Drives'
            // it becomes Drives\Fw_1.0.sefirmware. These steps run outside the try, so an
            // exception from reading the manifest or from a null category reaches the caller
            // instead of becoming a RemotingResult.
            this.installationItem.UniqueId = Path.Combine(category,firmwarePackageFileName);
            var firmwareRepositoryBasePath = GetFirmwareRepositoryBasePath();
            var destinationFirmwarePackageFilePath = Path.Combine(firmwareRepositoryBasePath, installationItem.UniqueId);
            try
            {
                // Category and name come from the manifest, so '..' segments or a rooted value
                // could resolve outside the repository folder. Such a package is refused, and the
                // exception is returned as a failed result by the catch below.
                if (!IsPathInsideDirectory(destinationFirmwarePackageFilePath, firmwareRepositoryBasePath))
                {
                    throw new InvalidDataException("The firmware destination path lies outside the firmware repository folder.");
                }

                var destinationFirmwareDirectoryName = Path.GetDirectoryName(destinationFirmwarePackageFilePath);
                // Creates the category folder so the zip can be written into it.
                _fileSystemManager.CreateDirectory(destinationFirmwareDirectoryName);
                // Repackaging runs before the PDF copy, so if it throws, no PDFs are copied.
                RepackageFirmwareTo(tempDirPath, destinationFirmwarePackageFilePath);
                CopyFirmwarePdfFiles(tempDirPath, destinationFirmwareDirectoryName);
                return new RemotingResult(RepositoryActionResult.Success, string.Empty, string.Empty); 
            }
            catch(Exception ex)
            {
                // Every failure inside the try, including the containment check, is returned as a
                // RemotingResult built from the exception instead of being thrown.
                return new RemotingResult(ex,string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// uninstall firmware
        /// </summary>
        public RemotingResult Uninstall()
        {
            var firmwareRepositoryBasePath = GetFirmwareRepositoryBasePath();
            var firmwareFilePath = Path.Combine(firmwareRepositoryBasePath, this.installationItem.UniqueId);
            // A UniqueId that resolves outside the repository and a package file that is already
            // gone both give ManifestFileNotFound without touching the disk.
            if (IsPathInsideDirectory(firmwareFilePath, firmwareRepositoryBasePath) && _fileSystemManager.FileExists(firmwareFilePath))
            {
                try
                {
                    
                    _fileSystemManager.FileDelete(firmwareFilePath);
                    // The parent is the category folder that Install created for this package.
                    var productVersionDir = this._fileSystemManager.DirectoryGetParent(firmwareFilePath);
                    // The PDFs in this folder were copied there by every package of the category,
                    // so they are removed only after its last .sefirmware is gone.
                    if (!this.IsAnyFirmwareFilePresentInDirectory(productVersionDir.FullName))
                    {
                        // Delete the Firmware related PDFs
                        this.DeleteFirmwarePdfFiles(productVersionDir.FullName);
                    }

                    // The folder is deleted only when empty, and without recursion; the repository
                    // folder is then removed as well if that left it empty. A folder that still
                    // holds other files stays.
                    if (_fileSystemManager.GetFileSystemInfos(productVersionDir).Length == 0)
                    {
                        _fileSystemManager.DirectoryDelete(productVersionDir, false);
                        if (_fileSystemManager.DirectoryExists(firmwareRepositoryBasePath) && _fileSystemManager.DirectoryGetFileSystemEntries(firmwareRepositoryBasePath).Length == 0)
                        {
                            _fileSystemManager.DirectoryDelete(firmwareRepositoryBasePath, false);
                        }
                    }
                    return new RemotingResult(RepositoryActionResult.Success, string.Empty, string.Empty); 
                }
                catch (Exception ex)
                {
                    return new RemotingResult(ex, string.Empty, string.Empty);
                }
            }
            else
            {
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// check availability of a firmware
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            var firmwareRepositoryBasePath = GetFirmwareRepositoryBasePath();
            var firmwareFilePath = Path.Combine(firmwareRepositoryBasePath, this.installationItem.UniqueId);
            // Only the presence of the file is tested; unlike Uninstall, there is no containment
            // check.
            if (_fileSystemManager.FileExists(firmwareFilePath))
            {
                return ItemAvailability.Available;
            }
            else 
            {
                return ItemAvailability.NotAvailable;
            }
        }

        internal string GetFirmwareRepositoryBasePath()
        {
            // For shared settings folder S this gives S\FirmwareRepository. Unlike the other
            // handlers it has no version folder, so every version of the product uses the same
            // firmware repository.
            return Path.Combine(getProductSharedSettingsPath(_targetConfiguration.ProductName).FullName, FIRMWAREREPOSITORY_DIRECTORY_NAME);
        }

        private static bool IsPathInsideDirectory(string path, string directoryPath)
        {
            // A separator is appended after trimming so that a sibling such as
            // ...\FirmwareRepositoryOld does not pass as a prefix match for
            // ...\FirmwareRepository. GetFullPath resolves '..' segments before the comparison,
            // which ignores case.
            var fullDirectoryPath = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullDirectoryPath, StringComparison.OrdinalIgnoreCase);
        }

        private void RepackageFirmwareTo(string sourceTempDirPath, string destinationPackageFilePath)
        {
            // Any existing package at the destination is deleted before the new archive is created
            // at that path.
            if (_fileSystemManager.FileExists(destinationPackageFilePath))
            {
                _fileSystemManager.FileDelete(destinationPackageFilePath);
            }

            using (var zipFile = new ZipFile(destinationPackageFilePath))
            {
                var metaInfoDirPath = Path.Combine(sourceTempDirPath, META_INF_DIRECTORY_NAME);
                // META-INF is always added; the PacDriveMapping folder is added only when it
                // exists.
                zipFile.AddDirectory(metaInfoDirPath, META_INF_DIRECTORY_NAME);

                var pdmappingDirPath = Path.Combine(sourceTempDirPath, PDMAPPING_DIRECTORY_NAME);
                if (_fileSystemManager.DirectoryExists(pdmappingDirPath))
                {
                    zipFile.AddDirectory(pdmappingDirPath, PDMAPPING_DIRECTORY_NAME);
                }

                var contentDirPath = Path.Combine(sourceTempDirPath, CONTENT_DIRECTORY_NAME);
                // Files under content at any depth are listed, but only those whose extension,
                // ignoring case, is in ContentExtension.FirmwareArtifactExtensions are added to
                // the archive's content entry.
                var allFilePaths = this._fileSystemManager.DirectoryEnumerateFiles(contentDirPath, "*", SearchOption.AllDirectories);
                foreach (string filePath in allFilePaths)
                {
                    var fileExtension = Path.GetExtension(filePath);
                    if (ContentExtension.FirmwareArtifactExtensions.Contains(fileExtension, StringComparer.OrdinalIgnoreCase))
                    {
                        zipFile.AddFile(filePath, CONTENT_DIRECTORY_NAME);
                    }
                }

                zipFile.Save();
            }
        }

        internal void CopyFirmwarePdfFiles(string sourceTempDirPath, string destinationDirectoryPath)
        {
            var sourceContentDirPath = Path.Combine(sourceTempDirPath, CONTENT_DIRECTORY_NAME);
            var contentFilePaths = this._fileSystemManager.DirectoryEnumerateFiles(sourceContentDirPath, "*.pdf", SearchOption.AllDirectories);
            foreach (var contentFilePath in contentFilePaths)
            {
                // Only the file name is kept, so PDFs from nested folders land flat in the
                // destination, and two PDFs with the same name map to the same target path.
                this._fileSystemManager.CopyFile(contentFilePath, Path.Combine(destinationDirectoryPath, Path.GetFileName(contentFilePath)), true);
            }
        }

        internal void DeleteFirmwarePdfFiles(string directoryPath)
        {
            // Searches the top directory only and deletes every PDF there, whichever package
            // copied it.
            var firmwarePdfFilePaths = this._fileSystemManager.DirectoryEnumerateFiles(directoryPath, "*.pdf", SearchOption.TopDirectoryOnly);
            foreach (var firmwarePdfFilePath in firmwarePdfFilePaths)
            {
                this._fileSystemManager.FileDelete(firmwarePdfFilePath);
            }   
        }

        internal bool IsAnyFirmwareFilePresentInDirectory(string directoryPath)
        {
            var firmwareFilePaths = this._fileSystemManager.DirectoryEnumerateFiles(directoryPath, "*.sefirmware", SearchOption.TopDirectoryOnly);
            // Count() walks the whole enumeration; a single .sefirmware at the top level is enough
            // to return true.
            return firmwareFilePaths.Count() > 0;
        }
    }
}
