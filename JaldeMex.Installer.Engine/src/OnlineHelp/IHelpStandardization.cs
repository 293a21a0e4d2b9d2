using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.OnlineHelp
{
    /// <summary>
    /// The facade obtains an instance of this through GetHelpStandardizationInstance, which may be
    /// null. Several methods receive the IOnlineHelpService that supplies the general settings.
    /// Sizes are reported in MB.
    /// </summary>
    public interface IHelpStandardization
    {
        /// <summary>
        /// Installs the specific help for the languages given by it's parameters
        /// </summary>
        /// <param name="olhservice">the online Help service handing over all needed general information</param>
        /// <param name="languages">selected languages to install.</param>
        void InstallLanguageSpecificHelp(IOnlineHelpService olhservice, List<string> languages);

        /// <summary>
        /// Downloads the whole help without language selection
        /// </summary>
        /// <param name="olhservice">the online help service handing over all needed general information</param>
        /// <param name="pathOfflineMedium">the path where the offline medium will be put</param>
        void DownloadCompleteHelpToOfflineMedium(IOnlineHelpService olhservice, string pathOfflineMedium);

        /// <summary>
        /// Deletes the specified help lagguages
        /// </summary>
        /// <param name="languages">The languages to delete.</param>
        void DeleteHelpFiles(List<string> languages);

        /// <summary>
        /// Get the size of the complete help in mb
        /// </summary>
        /// <returns>The size of the installed help in mb</returns>
        double GetCompressedHelpSize();

        /// <summary>
        /// Gets the expected size for the specified languages
        /// </summary>
        /// <param name="languages">List of Languages to get the expected size for</param>
        /// <returns>An aproximation of the size of the help for the (selected or installed) languages in mb</returns>
        double GetExpectedHelpSize(List<string> languages);

        /// <summary>
        /// Gets a list of all available help languages
        /// </summary>
        /// <returns>List of the available help languages</returns>
        List<string> GetAvailableHelpLanguages();

        /// <summary>
        /// Gets a list of all installed help languages
        /// </summary>
        /// <returns>List of the installed help languages</returns>
        List<string> getInstalledHelpLanguages();

        /// <summary>
        /// Finish the current progress asap.
        /// </summary>
        public void StopProgressAsap();

        /// <summary>
        /// Opens the help management window. It takes no arguments, so it works on whatever state
        /// the instance already holds.
        /// </summary>
        public void ShowHelpManagementUi();
    }
}
