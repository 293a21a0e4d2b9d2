using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Manifest;

namespace JaldeMex.Installer.Engine.Product
{
    using Environment = System.Environment;

    /// <summary>
    /// Class to handle the ReleaseNotes
    /// </summary>
    public class ReleaseNotesHandler
    {
        /// <summary>
        /// DownloadManager
        /// </summary>
        private readonly IDownloadService _downloadManager;

        /// <summary>
        /// FileSystemManager
        /// </summary>
        private readonly IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Offline Release Notes Path
        /// </summary>
        private string _offlineReleaseNotesPath;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="downloadManagerService">Download Manager</param>
        /// <param name="fileSystemManager">File System Manager</param>
        public ReleaseNotesHandler(IDownloadService downloadManagerService, IFileSystemManager fileSystemManager)
        {
            _downloadManager = downloadManagerService;

            _fileSystemManager = fileSystemManager;
        }

        /// <summary>
        /// Downloads the released release notes on server.
        /// </summary>
        /// <param name="releaseInformation">The release information.</param>
        /// <param name="version">Version of the product, which should be updated</param>
        /// <param name="productName">Product Name</param>
        /// <param name="productFolderName">The product folder name.</param>
        /// <returns>Returns true, if the Release Notes are downloaded successfully; false otherwise.</returns>
        public bool DownloadReleaseNotes(List<Manifest.ProductVersionList.ReleaseInformation> releaseInformation, Version version,
            string productName, string productFolderName)
        {
            // Returns false for an empty list, a null version or an empty productName. A null list
            // throws inside the try and also gives false. The status turns false only when a file
            // gets no server response.
            var downloadReleaseNotesStatus = true;

            try
            {
                if ((releaseInformation.Count == 0) || version == null || string.IsNullOrEmpty(productName))
                    return false;

                var hostUri = _downloadManager.GetServerUri();

                var files = from y in releaseInformation select y.File;

                foreach (var fileName in files)
                {
                    // hostUri might have a sub folder
                    var serverUri = new Uri(hostUri, Path.Combine(productFolderName, fileName));

                    // Only the file name is kept, so files in different subfolders with the same
                    // name land on one target. If the path comes back empty, the relative target
                    // makes new Uri throw, and the whole run returns false.
                    _offlineReleaseNotesPath = Path.Combine(GetOfflineReleaseNotesPath(version, productName),
                        Path.GetFileName(fileName));

                    if (_downloadManager.GetServerResponse(serverUri))
                    {
                        _downloadManager.StartDownload(serverUri, new Uri(_offlineReleaseNotesPath), null);
                    }
                    else
                        downloadReleaseNotesStatus = false;
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
                return false;
            }

            return downloadReleaseNotesStatus;
        }

        /// <summary>
        /// Downloads the released release notes to offline medium.
        /// </summary>
        /// <param name="releaseInformation">The release information.</param>
        /// <param name="version">Version of the product, which should be updated</param>
        /// <param name="productName">Product Name</param>
        /// <param name="productFolderName">The product folder name.</param>
        /// <param name="offlineMediumPath">The product path.</param>
        /// <returns>Returns true, if the Release Notes are downloaded successfully; false otherwise.</returns>
        public bool DownloadReleaseNotesToOfflineMedium(List<Manifest.ProductVersionList.ReleaseInformation> releaseInformation,
            Version version,
            string productName, string productFolderName, string offlineMediumPath)
        {
            // Unlike DownloadReleaseNotes, this keeps the productFolderName/fileName layout under
            // offlineMediumPath. The status turns false only when a file gets no server response.
            var downloadReleaseNotesStatus = true;
            try
            {
                if ((releaseInformation.Count == 0) || version == null || string.IsNullOrEmpty(productName))
                    return false;

                var hostUri = _downloadManager.GetServerUri();

                var files = from y in releaseInformation select y.File;

                foreach (var fileName in files)
                {
                    // hostUri might have a sub folder
                    var serverUri = new Uri(hostUri, Path.Combine(productFolderName, fileName));

                    if (_downloadManager.GetServerResponse(serverUri))
                    {
                        _downloadManager.StartDownload(serverUri,
                            new Uri(Path.Combine(offlineMediumPath, productFolderName, fileName)), null);
                    }
                    else
                        downloadReleaseNotesStatus = false;
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
                return false;
            }

            return downloadReleaseNotesStatus;
        }

        /// <summary>
        /// Gets the offline release notes path.
        /// </summary>
        /// <param name="version">Version of the product, which should be updated</param>
        /// <param name="productName">Product Name</param>
        /// <returns>Returns the offline release notes path, if there is no Error; empty string otherwise.</returns>
        public string GetOfflineReleaseNotesPath(Version version, string productName)
        {
            // This creates the folder as a side effect. On a null version, an empty productName or
            // any error it returns an empty string.
            try
            {
                if (version == null || string.IsNullOrEmpty(productName))
                    return string.Empty;

                // Only Major and Minor are used, so 3.2.1 and 3.2.7 share the folder "V3.2". The
                // full path is CommonDocuments\productName\V3.2\Documents\ReleaseNotes.
                var versionString = "V" + version.Major + "." + version.Minor;

                var offlineReleaseNotesPath = Path.Combine(JaldeMex.Installer.Environment.SpecialFolders.Folder(Environment.SpecialFolder.CommonDocuments).FullName,
                                                            productName,
                                                            versionString,
                                                            "Documents",
                                                            "ReleaseNotes");

                // Creates the folder, if it does not exist.
                if (!_fileSystemManager.DirectoryExists(offlineReleaseNotesPath))
                    _fileSystemManager.CreateDirectory(offlineReleaseNotesPath);

                return offlineReleaseNotesPath;
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the release notes.
        /// </summary>
        /// <param name="productPath">The product path.</param>
        /// <param name="releaseInformation">The release information.</param>
        /// <param name="version">Version of the product, which should be updated</param>
        /// <param name="productName">Product Name</param>
        /// <returns>Returns true, if the copying process is successful; false otherwise.</returns>
        public bool CopyReleaseNotes(string productPath, List<Manifest.ProductVersionList.ReleaseInformation> releaseInformation,
            Version version, string productName)
        {
            // Source files are read from productPath joined with File, subfolders kept. Targets
            // are flattened to the file name. A missing source makes the result false, but the
            // remaining files are still copied.
            var releaseNotesCopyStatus = true;

            try
            {
                if (string.IsNullOrEmpty(productPath) || releaseInformation.Count == 0 ||
                    (version == null) || string.IsNullOrEmpty(productName))
                    return false;

                _offlineReleaseNotesPath = GetOfflineReleaseNotesPath(version, productName);

                var files = from y in releaseInformation select y.File;

                foreach (var fileName in files)
                {
                    var offlineReleaseNotesFile = Path.Combine(productPath, fileName);
                    if (_fileSystemManager.FileExists(offlineReleaseNotesFile))
                    {
                        var targetFile = Path.Combine(_offlineReleaseNotesPath, Path.GetFileName(fileName));

                        if (_fileSystemManager.FileExists(targetFile))
                            _fileSystemManager.FileDelete(targetFile);

                        _fileSystemManager.CopyFile(
                            offlineReleaseNotesFile, Path.Combine(_offlineReleaseNotesPath, Path.GetFileName(fileName)), true);
                    }
                    else
                        releaseNotesCopyStatus = false;
                }
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
                return false;
            }

            return releaseNotesCopyStatus;
        }
    }
}
