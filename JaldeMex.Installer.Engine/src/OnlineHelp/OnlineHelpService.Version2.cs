using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HelpStandardizationBrick;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.OnlineHelp
{
    using Environment = System.Environment;

    /// <summary>
    /// Definition of the class HelpStandardizationV2
    /// </summary>
    internal class HelpStandardizationV2 : IHelpStandardization
    {

        /// <summary>
        /// Instance of the help standardization object that is the main for the entry to the help brick
        /// </summary>
        public HelpStandardization HsB;

        /// <summary>
        /// pointer to the onlinehelpservice to retrieve information for the configuring of the services
        /// </summary>
        private OnlineHelpService onlineHelpService;

        /// <summary>
        /// retrieve the help configuration of the standardized help
        /// </summary>
        public IHelpConfiguration HConfig { get; set; }

        /// <summary>
        /// retrieve the help connection of the standardized help
        /// </summary>
        public IHelpConnect HConnect { get; set; }

        /// <summary>
        /// retrieve the help management of the standardized help
        /// </summary>
        public IHelpManagement HManagement { get; set; }

        /// <summary>
        /// Constructor of the class ready for the use of the loosely coupled brick
        /// </summary>
        /// <param name="onlineHelpService">Service that uses the component</param>
        /// <param name="baseFileUri">base uri of the product</param>
        /// <param name="product">product for which help should be initialized</param>
        /// <param name="productVersion">productversion for which help should be initialized</param>
        /// <param name="enforceMetaDataUpdate">enforce metadata reset (ignored in this case)</param>
        /// <param name="lang">language for the help</param>
        /// <param name="platform">platform for the help</param>
        public HelpStandardizationV2(OnlineHelpService onlineHelpService, Uri baseFileUri, string product, string productVersion, bool enforceMetaDataUpdate = false, string lang = "en-US", string platform = "PROD")
        {

            // One brick object serves as configuration, connection and management; HConfig,
            // HConnect and HManagement below all refer to it.
            HsB = new HelpStandardization(baseFileUri, product, productVersion);

            this.onlineHelpService = onlineHelpService;

            HConfig = HsB;
            HConnect = HsB;
            HManagement = HsB;
        }

        /// <summary>
        /// Method to configure an existing help instance
        /// </summary>
        public void configureInstance()
        {
            // Configure the architecture
            if (HelpStandardization.Instance != HsB)
            {
                // the brick works on its last created instance (another product's): create this one's again
                HsB = new HelpStandardization(HsB.BaseFileUri, HsB.Product, HsB.ProductVersion);
                // When HsB is replaced, all three interfaces must be reset with it, or they would
                // keep configuring the old instance.
                HConfig = HsB;
                HConnect = HsB;
                HManagement = HsB;
            }

            // The selected version is read on every call, so the configuration follows a change of
            // version.
            InstallerProductConfiguration selectedVersion = this.onlineHelpService._versionHandler.SelectedVersion;
            SourceMode sourceMode = this.onlineHelpService.GetSourceMode();
            string helpSourcePath = this.onlineHelpService.GetHelpSourcePath();

            // Without help product and version, every operation that configures the instance fails
            // with this exception.
            if (string.IsNullOrEmpty(selectedVersion.OnlineHelpProduct) ||
                string.IsNullOrEmpty(selectedVersion.OnlineHelpVersion))
                throw new ArgumentException("wrong help configuration");

            string baseUri = selectedVersion.OnlineHelpDownloadPath;

            // Initialization of the Help Brick configuration
            HConfig.Product = selectedVersion.OnlineHelpProduct;
            HConfig.ProductVersion = selectedVersion.OnlineHelpVersion;

            // "C:\Help" and "C:\Help//" both become "C:\Help\".
            HConfig.BaseFileUri = new Uri(baseUri.TrimEnd('\\', '/') + Path.DirectorySeparatorChar);  // a folder: the brick resolves its paths relative to it

            // Switch between the OnlineMode and the offline mode
            HManagement.OfflineHelpManagement = false;

            // Offline management was reset above, so an earlier offline configuration of the same
            // brick does not remain in online mode.
            if (sourceMode == SourceMode.Online)
            {
                HConfig.OnlineMode = true;
                // new Uri throws UriFormatException when the help source path is not an absolute
                // path or address.
                HConfig.BaseWebUri = new Uri(helpSourcePath);
            }

            else
            {
                HManagement.OfflineHelpManagement = true;
                HManagement.OfflineHelpSourcePath = new Uri(helpSourcePath);
            }
        }

        /// <summary>
        /// This method implements the download of the language-specific specified language-specific help packages
        /// </summary>
        /// <param name="olhservice">Pointer to the Online Help Servcie requestion this method</param>
        /// <param name="languages">language that should be installed</param>
        public void InstallLanguageSpecificHelp(IOnlineHelpService olhservice, List<string> languages)
        {
            // Configured before subscribing, since configuring can replace HsB and the handlers
            // must go to the instance that runs.
            configureInstance();

            // Creation of the download of the help package if the language has no information about the help in the misf
            HsB.HelpProgressingEventHandler += HManagementOnHelpProgressingEventHandlerV2;
            // Brick progress reaches the service this way: the brick event is converted by the V2
            // handler, then raised again as HelpProgressEvent.
            this.HelpProgressEvent += olhservice.HManagementOnHelpProgressingEventHandler;

            HsB.HelpProgressFinishedEventHandler += HManagementOnHelpProgressFinishedEventHandler;

            HsB.InstallLanguageSpecificHelp(languages);
        }

        /// <summary>
        /// This method implements the download of the full online help to a specific path
        /// </summary>
        /// <param name="olhservice">Pointer to the Online Help Servcie requestion this method</param>
        /// <param name="pathOfflineMedium">path, where the full help medium should be created</param>
        public void DownloadCompleteHelpToOfflineMedium(IOnlineHelpService olhservice, string pathOfflineMedium)
        {
            configureInstance();

            // Creation of the download of the help package if the language has no information about the help in the misf
            HsB.HelpProgressingEventHandler += HManagementOnHelpProgressingEventHandlerV2;
            this.HelpProgressEvent += olhservice.HManagementOnHelpProgressingEventHandler;

            HsB.HelpProgressFinishedEventHandler += HManagementOnHelpProgressFinishedEventHandler;

            // The trailing separator makes the destination a folder for the brick, as for the base
            // file URI.
            HsB.OfflineHelpDestinationPath = new Uri(pathOfflineMedium.TrimEnd('\\', '/') + Path.DirectorySeparatorChar);
            // The handlers are subscribed before the creation starts, so no progress or finish
            // event is missed.
            HsB.CreateFullOfflineHelp();
        }

        /// <summary>
        /// This method delete the help files from the specified locations
        /// it deletes the files online and offline
        /// </summary>
        /// <param name="languages">language for which the help should be deleted</param>
        public void DeleteHelpFiles(List<string> languages)
        {
            configureInstance();

            // Only the finish handler is subscribed, so deleting reports no progress.
            HsB.HelpProgressFinishedEventHandler += HManagementOnHelpProgressFinishedEventHandler;

            HsB.DeleteLanguageSpecificLocalHelp(languages);
        }

        /// <summary> 
        /// This method retrieves the complete help in Compressed size
        /// </summary>
        /// <returns>size of the help in MB</returns>
        public double GetCompressedHelpSize()
        {
            configureInstance();
            // Bytes are converted to MB by dividing twice by 1024: 3,145,728 bytes give 3.
            return HsB.GetCompressedHelpSize() / 1024 / 1024;  
        }

        /// <summary> 
        /// This method retrieves the size of the (language-specific) packages that are shipped via online installation in MB
        /// </summary>
        /// <param name="languages">List of languages that should be installed</param>
        /// <returns>size of the particular online packages</returns>
        public double GetExpectedHelpSize(List<string> languages)
        {
            configureInstance();
            // Converted to MB like the compressed size.
            return HsB.GetExpectedHelpSize(languages) / 1024 / 1024;
        }

        /// <summary>
        /// This method retrieves the complete list of languages that are available
        /// </summary>
        /// <returns>list of the languages that are available</returns>
        public List<string> GetAvailableHelpLanguages()
        {
            configureInstance();
            return HsB.GetAvailableHelpLanguages();
        }

        /// <summary>
        /// This method retrieves the help languages that are installed on the computer
        /// </summary>
        /// <returns>list of the languages that are installed</returns>
        public List<string> getInstalledHelpLanguages()
        {
            configureInstance();

            // output list
            var installedLanguages = new List<string>();

            // Selection of the installed languages
            var state = HsB.GetInfoAboutInstalledHelp();

            // Only languages whose installation status is true count as installed.
            var installedLanguagesBrick = from stateRun in state
                where stateRun.InstallationStatus == true
                    select stateRun.Language;
            foreach (var language in installedLanguagesBrick)
                installedLanguages.Add(language);

            return installedLanguages;
        }

        /// <summary>
        /// This method manages the full online installation of help packages that are specified
        /// </summary>
        /// <param name="languages">List of languages that should be installed</param>
        public void InstallLanguageSpecificHelp(List<string> languages)
        {
            configureInstance();
            HsB.InstallLanguageSpecificHelp(languages);
        }

        /// <summary>
        /// This method stops the currently running help progress as soon as possible
        /// </summary>
        public void StopProgressAsap()
        {
            // No configureInstance here: it could replace HsB with a new instance and so miss the
            // one that is running.
            HsB.StopProgressAsap();
        }

        /// <summary>
        /// Event that contains progressinformation about the help installation
        /// </summary>
        public event EventHandler<HelpStandardizationBrick.HelpProgressEventArgs> HelpProgressEventV2;

        /// <summary>
        /// Event that contains progressinformation about the help installation
        /// </summary>
        public event EventHandler<HelpProgressEventArgs> HelpProgressEvent;

        /// <summary>
        /// Event handler that contains the progress information that are sensitive for the metadata brick
        /// These information must be converted in a common format that the help client can show
        /// </summary>
        /// <param name="sender">caller of the event handler</param>
        /// <param name="e">event arguments</param>
        public void HManagementOnHelpProgressingEventHandlerV2(object sender, HelpStandardizationBrick.HelpProgressEventArgs e)
        {
            // Only the percentage is carried over; the other fields of the brick's arguments are
            // dropped.
            HelpProgressEventArgs helpevent = new HelpProgressEventArgs();
            helpevent.ProgressInPercent = e.ProgressInPercent;

            HelpProgressEvent?.Invoke(this, helpevent);
        }

        /// <summary>
        /// Event handler that contains the progress information that are sensitive for the metadata brick
        /// These information must be converted in a common format that the help client can show
        /// </summary>
        /// <param name="sender">caller of the event handler</param>
        /// <param name="e">event arguments</param>
        public void HManagementOnHelpProgressingEventHandler(object sender, HelpProgressEventArgs e)
        {
            // Passes the event on unchanged under this object as sender.
            HelpProgressEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Event handler that is called when the help installation is finished
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">args of the event</param>
        public void HManagementOnHelpProgressFinishedEventHandler(object sender, HelpProgressFinishedEventArgs e)
        {
            // The running flag is cleared whether the help operation succeeded or failed.
            onlineHelpService.IsHelpInstallationRunning = false;
            if (e.ExceptionCaughtDuringHelpProgressing != null)
            {
                UpdateLog.Error("Exception while Online Help installation");
                UpdateLog.Error(e.ExceptionCaughtDuringHelpProgressing.Message + Environment.NewLine + e.ExceptionCaughtDuringHelpProgressing.StackTrace);
                onlineHelpService.IsHelpInstallationRunning = false;
            }

            UpdateLog.Info("Online Help installation finished");

        }

        /// <summary>
        /// This method shows the help management window
        /// </summary>
        public void ShowHelpManagementUi()
        {
            // Uses HsB as the last operation configured it, without configureInstance.
            HsB.ShowHelpStandardizationManagementWindow();

        }
    }
}
