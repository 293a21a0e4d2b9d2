/*
 * Brings the files of a product's advertisement, the html page and any images, from the download
 * server or from a local source folder into a destination folder, and gives the per-product folder
 * under the installer's data path where they belong. Both transfer methods walk the list from
 * GetFiles. They keep going after a failed file and return false if any file failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Product
{
    /// <summary>
    /// Fetches the advertisement of a product version (an html page and its images, in the product's folder of the
    /// source) into the installer's data folder.
    /// </summary>
    public class AdvertisementHandler : IAdvertisementHandler
    {
        private readonly IDownloadService _downloadService;
        private readonly IFileSystemManager _fileSystemManager;

        public AdvertisementHandler(IDownloadService downloadService, IFileSystemManager fileSystemManager)
        {
            _downloadService = downloadService;
            _fileSystemManager = fileSystemManager;
        }

        /// <summary>
        /// Server paths are relative to the server base and local paths to the download folder, so
        /// the folder structure inside the file names is kept.
        /// </summary>
        public bool DownloadAdvertisement(string advertisementHtml, List<string> advertisementImage, string productId, string downloadPath)
        {
            bool downloaded = true;
            foreach (string file in GetFiles(advertisementHtml, advertisementImage))
            {
                // The file is looked for as productId/file below the server base, e.g. P1/ad.html.
                var serverUri = new Uri(_downloadService.GetServerUri(), productId + "/" + file);
                // The &= keeps the loop going after a failure so every file is tried. A file
                // counts only when the server answers for it and the finished download reports it
                // ready to use.
                downloaded &= _downloadService.GetServerResponse(serverUri) &&
                              _downloadService.StartDownload(serverUri, new Uri(Path.Combine(downloadPath, file))).IsFileReadyToUse;
            }

            return downloaded;
        }

        public bool CopyAdvertisement(string advertisementHtml, List<string> advertisementImage, string productId, string source, string destinationPath)
        {
            bool copied = true;
            foreach (string file in GetFiles(advertisementHtml, advertisementImage))
            {
                // The local layout mirrors the server: source\productId\file.
                string sourceFile = Path.Combine(source, productId, file);
                if (!_fileSystemManager.FileExists(sourceFile))
                {
                    UpdateLog.Error("Advertisement file not found: " + sourceFile);
                    copied = false;
                    // A missing file is logged and skipped, so the others are still copied;
                    // existing destination files are overwritten.
                    continue;
                }

                string destinationFile = Path.Combine(destinationPath, file);
                _fileSystemManager.CreateDirectory(Path.GetDirectoryName(destinationFile));
                _fileSystemManager.CopyFile(sourceFile, destinationFile, true);
            }

            return copied;
        }

        public string GetAdvertisementDataPath(string productId)
        {
            // Advertisements live in Advertisement\productId of the installer's data folder; the
            // version-specific path adds the html file name to it.
            return Path.Combine(Utility.WebInstallerPath, "Advertisement", productId);
        }

        public string GetAdvertisementVersionSpecificDataPath(string productId, string advertisementHtml)
        {
            return Path.Combine(GetAdvertisementDataPath(productId), advertisementHtml);
        }

        private static IEnumerable<string> GetFiles(string advertisementHtml, List<string> advertisementImage)
        {
            // The html comes first. A null image list and null or empty names are skipped, so with
            // an empty html and no images there is nothing to transfer and both methods return
            // true.
            return new[] { advertisementHtml }.Concat(advertisementImage ?? new List<string>()).Where(file => !string.IsNullOrEmpty(file));
        }
    }
}
