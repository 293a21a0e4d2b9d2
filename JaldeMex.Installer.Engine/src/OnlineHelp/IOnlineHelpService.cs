using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Installer.Engine.OnlineHelp
{
    /// <summary>
    /// Help settings and paths are kept per product label. Sizes are reported in MB.
    /// HelpProgressEvent passes progress on to the facade's event handler.
    /// </summary>
    public interface IOnlineHelpService
    {
        /// <summary>
        /// Sets the path for one product label. GetHelpDownloadPath reads it back for the same
        /// label.
        /// </summary>
        void UpdateHelpDownloadPath(string newPath, string productLabel);

        /// <summary>
        /// If the online help management Dll is already in an activ help process, a reference to this object is passed.
        /// </summary>
        /// <returns>IHelpStandardization Instance or null</returns>
        IHelpStandardization GetHelpStandardizationInstance();

        /// <summary>
        /// Updates the implemented product labels as array in the specified registry-key
        /// </summary>
        /// <returns>true if successfull</returns>
        bool UpdateRegistryKey(string productLabel, bool delete = false);

        /// <summary>
        /// Returns the help download path for a product selected
        /// </summary>
        /// <param name="productLabel">Product label identifying the product</param>
        /// <returns>The help download path</returns>
        string GetHelpDownloadPath(string productLabel);

        #region Help installation

        /// <summary>
        /// Install language specific help
        /// </summary>
        /// <param name="languages">languages to be installed.</param>
        void InstallLanguageSpecificHelp(List<string> languages);

        /// <summary>
        /// Downloads complete help (without language selection) to offline medium
        /// </summary>
        /// <param name="pathOfflineMedium">path to copy on offline medium.</param>
        void DownloadCompleteHelpToOfflineMedium(string pathOfflineMedium);

        /// <summary>
        /// Gets the help size (without language selection) for offline medium
        /// </summary>
        /// <returns>help size in MB.</returns>
        double GetHelpSizeForOfflineMedium();

        /// <summary>
        /// Gets the help size (for the certain languages)
        /// </summary>
        /// <param name="languages">the languages for which the size should be retrieved.</param>
        /// <returns>help size in MB.</returns>
        double GetHelpSize(List<string> languages);

        /// <summary>
        /// Gets or sets the help files size in MB for download.
        /// </summary>
        double HelpFilesSizeForDownload { get; set; }

        /// <summary>
        /// Gets or sets whether the help files should be included for offline medium creation or not.
        /// </summary>
        bool IncludeHelpFilesOfflineMediumCreation { get; set; }

        /// <summary>
        /// Gets or sets whether there is currently a help installation/deletion process running.
        /// </summary>
        bool IsHelpInstallationRunning { get; set; }

        /// <summary>
        /// Occurs whenever there is a change to the downloaded or extracted file size.
        /// </summary>
        event EventHandler<HelpProgressEventArgs> HelpProgressEvent;

        /// <summary>
        /// Gets available help languages.
        /// </summary>
        /// <returns> List of the available help languages</returns>
        List<string> GetAvailableLanguages();

        /// <summary>
        /// Languages chosen for installation. The facade fills this through
        /// SetSelectedHelpLanguagesForInstallation.
        /// </summary>
        List<string> SelectedLanguagesForInstallation { get; set; }

        /// <summary>
        /// Languages chosen for removal. The facade fills this through
        /// SetSelectedHelpLanguagesForUninstallation.
        /// </summary>
        List<string> SelectedLanguagesForUninstallation { get; set; }

        /// <summary>
        /// get installed help languages
        /// </summary>
        List<string> GetInstalledHelpLanguages();

        /// <summary>
        /// delete specific help lagnguages
        /// </summary>
        void DeleteHelpFiles(List<string> languages);

        /// <summary>
        /// cancel a help installation process - whenever there is one running.
        /// </summary>
        void CancelHelpAction();

        /// <summary>
        /// passing the message from online help library to our Facade event handler.
        /// </summary>
        /// <param name="e">Event arguments invoked by the online help library event</param>
        void HManagementOnHelpProgressingEventHandler(object sender, HelpProgressEventArgs e);

        #endregion
    }
}
