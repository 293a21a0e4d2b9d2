using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using MELSALIO.Help;

namespace JaldeMex.Installer.Engine.OnlineHelp
{
    using Environment = System.Environment;

    /// <summary>
    /// Definition of the class HelpStandardizationV3
    /// </summary>
    internal class HelpStandardizationV3 : IHelpStandardization, IDisposable
    {
        /// <summary>
        /// Instance of the help standardization object that is the main for the entry to the help brick
        /// </summary>
        private HelpStandardization HsB;
        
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
        /// pointer to the onlinehelpservice to retrieve information for the configuring of the services
        /// </summary>
        private OnlineHelpService onlineHelpService;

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
        public HelpStandardizationV3(OnlineHelpService onlineHelpService, Uri baseFileUri, string product, string productVersion, bool enforceMetaDataUpdate = false, string lang = "en-US", string platform = "PROD")
        {
            // Built up the configuration of the instance
            if (onlineHelpService.GetSourceMode() == SourceMode.Online)
                HsB = new HelpStandardization(baseFileUri, product, productVersion, enforceMetaDataUpdate, lang,
                    FindFreePort(), platform);
            else
            {
                // Offline sources also pass the local documentation path. new Uri(string) accepts
                // only an absolute path and throws UriFormatException for a relative one.
                var helpLocationPath = new Uri(onlineHelpService.GetHelpSourcePath());
                HsB = new HelpStandardization(baseFileUri, product, productVersion, enforceMetaDataUpdate, lang,
                    FindFreePort(), platform, helpLocationPath);
            }
            // store the instnace of the help service that requested the help
            this.onlineHelpService = onlineHelpService;

            // initialize the public instances from the help brick
            HConfig = HsB;
            // All three properties refer to the same brick instance, so disposing HsB affects
            // every one of them.
            HConnect = HsB;
            HManagement = HsB;
        }

        /// <summary>
        /// This method implements the download of the language-specific specified language-specific help packages
        /// </summary>
        /// <param name="olhservice">Pointer to the Online Help Servcie requestion this method</param>
        /// <param name="languages">language that should be installed</param>
        public void InstallLanguageSpecificHelp(IOnlineHelpService olhservice, List<string> languages)
        {
            // Creation of the download of the help package if the language has no information about the help in the misf
            HsB.HelpProgressingEventHandler += HManagementOnHelpProgressingEventHandlerV3;
            // Progress travels in two hops. The brick's event reaches
            // HManagementOnHelpProgressingEventHandlerV3, which converts it and raises
            // HelpProgressEvent, and that event is forwarded to the requesting service.
            this.HelpProgressEvent += olhservice.HManagementOnHelpProgressingEventHandler;

            HsB.HelpProgressFinishedEventHandler += HManagementOnHelpProgressFinishedEventHandler;

            // Execution of the help in the online mode
            if (onlineHelpService.GetSourceMode() == SourceMode.Online)
                HsB.InstallLanguageSpecificHelp(languages);

            // Execution of the help in the offline mode
            else
            {
                var helpLocationPath = new Uri(onlineHelpService.GetHelpSourcePath());
                HsB.InstallLanguageSpecificHelp(languages, helpLocationPath);
            }
        }

        /// <summary>
        /// This method implements the download of the full online help to a specific path
        /// </summary>
        /// <param name="olhservice">Pointer to the Online Help Servcie requestion this method</param>
        /// <param name="pathOfflineMedium">path, where the full help medium should be created</param>
        public void DownloadCompleteHelpToOfflineMedium(IOnlineHelpService olhservice, string pathOfflineMedium)
        {
            // Creation of the download of the help package if the language has no information about the help in the misf
            HsB.HelpProgressingEventHandler += HManagementOnHelpProgressingEventHandlerV3;
            this.HelpProgressEvent += olhservice.HManagementOnHelpProgressingEventHandler;

            HsB.HelpProgressFinishedEventHandler += HManagementOnHelpProgressFinishedEventHandler;

            HsB.CreateFullOfflineHelp(new Uri(pathOfflineMedium)).Wait();  // the medium is complete when the creation returns
        }

        /// <summary>
        /// This method delete the help files from the specified locations
        /// it deletes the files online and offline
        /// </summary>
        /// <param name="languages">language for which the help should be deleted</param>
        public void DeleteHelpFiles(List<string> languages)
        {
            // Deletion subscribes only the finished handler, which clears the running flag that
            // the caller set.
            HsB.HelpProgressFinishedEventHandler += HManagementOnHelpProgressFinishedEventHandler;
            HsB.DeleteLanguageSpecificLocalHelp(languages);
        }

        /// <summary> 
        /// This method retrieves the complete help in Compressed size
        /// </summary>
        /// <returns>size of the help in MB</returns>
        public double GetCompressedHelpSize()
        {
            // The source mode is read again on every query, not taken from construction time. The
            // overload chosen here follows the currently selected source.
            if (onlineHelpService.GetSourceMode() == SourceMode.Online)
                return HsB.GetHelpSize();
            else
            {
                var helpLocationPath = new Uri(onlineHelpService.GetHelpSourcePath());
                return HsB.GetHelpSize(helpLocationPath);
            }
        }

        /// <summary> 
        /// This method retrieves the size of the (language-specific) packages that are shipped via online installation in MB
        /// </summary>
        /// <param name="languages">List of languages that should be installed</param>
        /// <returns>size of the particular online packages</returns>
        public double GetExpectedHelpSize(List<string> languages)
        {
            if (onlineHelpService.GetSourceMode() == SourceMode.Online)
                return HsB.GetHelpSize(languages);
            else
            {
                var helpLocationPath = new Uri(onlineHelpService.GetHelpSourcePath());
                return HsB.GetHelpSize(languages, helpLocationPath);
            }
        }

        /// <summary>
        /// This method retrieves the complete list of languages that are available
        /// </summary>
        /// <returns>list of the languages that are available</returns>
        public List<string> GetAvailableHelpLanguages()
        {
            if (onlineHelpService.GetSourceMode() == SourceMode.Online)
                return HsB.GetAvailableHelpLanguages();
            else
            {
                var helpLocationPath = new Uri(onlineHelpService.GetHelpSourcePath());
                return HsB.GetAvailableHelpLanguages(helpLocationPath);
            }
        }

        /// <summary>
        /// This method retrieves the help languages that are installed on the computer
        /// </summary>
        /// <returns>list of the languages that are installed</returns>
        public List<string> getInstalledHelpLanguages()
        {
            // output list
            var installedLanguages = new List<string>();

            // Selection of the installed languages
            var state = HsB.GetInfoAboutInstalledHelp();

            // Only entries with InstallationStatus true are counted. When none are installed, the
            // result is an empty list.
            var selectedLanguages = from stateRun in state
                                    where stateRun.InstallationStatus == true
                                    select stateRun.Language;

            foreach (var language in selectedLanguages)
                installedLanguages.Add(language);

            return installedLanguages;
        }

        /// <summary>
        /// This method stops the currently running help progress as soon as possible
        /// </summary>
        public void StopProgressAsap()
        {
            HsB.StopProgressAsap();
        }

        /// <summary>
        /// Helper method that searches for a free port in a given range
        /// </summary>
        /// <returns>port for which help backend could be used</returns>
        private static int FindFreePort()
        {
            // Candidates run from 8000 to 9000 inclusive, 1001 ports. The first port without an
            // active TCP listener at the time of the check is used.
            int maxPort = 9000;
            int minPort = 8000;
            var activeTcpListeners = System.Net.NetworkInformation.IPGlobalProperties
                                             .GetIPGlobalProperties().GetActiveTcpListeners();

            for (int port = minPort; port <= maxPort; port++)
            {
                if (!activeTcpListeners.Any(ipEndpoint => ipEndpoint.Port == port))
                {
                    return port;
                }
            }
            // This is reached only when every one of the 1001 ports in the range has a listener.
            throw new InvalidOperationException("Cannot find a free port for the help brick");
        }

        /// <summary>
        /// Event that contains progressinformation about the help installation
        /// </summary>
        public event EventHandler<MELSALIO.Help.HelpProgressEventArgs> HelpProgressEventV3;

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
        public void HManagementOnHelpProgressingEventHandlerV3(object sender, MELSALIO.Help.HelpProgressEventArgs e)
        {
            // Only the percentage is carried over into the common argument type. Example: the
            // brick reports 42, the log shows "42%", and subscribers receive new args holding 42.
            HelpProgressEventArgs helpevent = new HelpProgressEventArgs();
            helpevent.ProgressInPercent = e.ProgressInPercent;
            UpdateLog.Info($"Online Help installation progress: {e.ProgressInPercent}%");

            // With no subscribers, progress is only logged.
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
            HelpProgressEvent?.Invoke(this, e);

        }

        /// <summary>
        /// Event handler that contains the progress information that can be handled from the help client
        /// </summary>
        /// <param name="sender">caller of the event handler</param>
        /// <param name="e">event arguments</param>
        public void HManagementOnHelpProgressFinishedEventHandler(object sender, MELSALIO.Help.HelpProgressFinishedEventArgs e)
        {
            // The flag is cleared before the exception check, so it ends false whether the
            // operation failed or succeeded.
            onlineHelpService.IsHelpInstallationRunning = false;

            // The exception is logged, not rethrown, and the finished message is logged after it
            // in either case.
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
            HsB.ShowHelpManagementUi();
        }

        /// <summary>
        /// This method ends the user interface operation
        /// </summary>
        public void Dispose()
        {
            // This releases the brick instance behind HConfig, HConnect and HManagement.
            HsB.Dispose();
        }
    }
}
