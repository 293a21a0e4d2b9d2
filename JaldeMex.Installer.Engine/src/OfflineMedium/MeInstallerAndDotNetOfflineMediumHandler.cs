namespace JaldeMex.Installer.Engine.OfflineMedium
{
    using System;
    using System.IO;
    using JaldeMex.Installer.Engine.Download;
    using JaldeMex.Installer.Logging;

    /// <summary>The me installer and dot net offline medium handler.</summary>
    public class MeInstallerAndDotNetOfflineMediumHandler
    {
        /// <summary>
        /// Supplies the server root and does the existence checks and the downloads.
        /// </summary>
        private readonly IDownloadService _downloadManager;

        /// <summary>The me installer setup file name.</summary>
        public const string SetupFileName = "JaldeMexSoftwareInstallerSetup.exe";

        /// <summary>The micorsoft dot net setup file name.</summary>
        public const string MicrosoftDotNetSetupFileName = "Microsoft.net.exe";

        /// <summary>The offline medium folder name.</summary>
        public const string OfflineMediumFolderName = "offlineMedium";

        /// <summary>Initializes a new instance of the handler.</summary>
        public MeInstallerAndDotNetOfflineMediumHandler(IDownloadService downloadManagerService)
        {
            _downloadManager = downloadManagerService;
        }

        /// <summary>Downloads all files for Installer and .Net offline medium creation.</summary>
        public bool DownloadMeInstallerAndDotNetFramework(string downloadPath)
        {
            // Returns false only when an exception escapes. A file the server does not answer for
            // is logged, but the result is still true.
            try
            {
                DownloadMeInstallerAndDotNetFrameworkFiles(downloadPath);
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + "\n" + e.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>Downloads all files for Installer and .Net offline medium creation.</summary>
        private void DownloadMeInstallerAndDotNetFrameworkFiles(string destinationPath)
        {
            //we expect the installer and .Net setup files in a special folder which has to be put into installer server folder
            string serverFolder = Path.Combine(_downloadManager.GetServerUri().AbsoluteUri, OfflineMediumFolderName);

            string meInstallerSetupFile = Path.Combine(serverFolder, SetupFileName);
            string meInstallerDotNetSetupFile = Path.Combine(serverFolder, MicrosoftDotNetSetupFileName);

            // Each file is checked and downloaded on its own, so a missing installer setup does
            // not stop the .NET setup download.
            if (_downloadManager.GetServerResponse(new Uri(meInstallerSetupFile)))
            {
                Uri destinationUri = new Uri(Path.Combine(destinationPath, OfflineMediumFolderName, SetupFileName));
                _downloadManager.StartDownload(new Uri(meInstallerSetupFile), destinationUri, null);
            }
            else
            {
                UpdateLog.Error("No Server response for file: " + meInstallerSetupFile);
            }

            if (_downloadManager.GetServerResponse(new Uri(meInstallerDotNetSetupFile)))
            {
                Uri destinationUri = new Uri(Path.Combine(destinationPath, OfflineMediumFolderName, MicrosoftDotNetSetupFileName));
                _downloadManager.StartDownload(new Uri(meInstallerDotNetSetupFile), destinationUri, null);
            }
            else
            {
                UpdateLog.Error("No Server response for file: " + meInstallerDotNetSetupFile);
            }
        }
    }
}
