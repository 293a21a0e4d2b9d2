using System;
using System.Collections.Generic;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Interface for managing offline help files.
    /// </summary>
    public interface IHelpManagement
    {
        #region Properties

        /// <summary>
        /// When In Offline Help  Management Mode
        /// </summary>
        bool OfflineHelpManagement { get; set; }

        /// <summary>
        /// URI of the directory that the zip-File of the help is stored in (Host the help at this point to make the Administration as user friendly as possible)
        /// </summary>
        Uri OfflineHelpSourcePath { get; set; }

        /// <summary>
        /// set download path for offline help files. 
        /// </summary>
        Uri OfflineHelpDestinationPath { get; set; }

        /// <summary>
        /// Checks the existence of a hash signature containing to the help file
        /// If no hash signature is present the help book cannot be updated.
        /// </summary>
        bool CheckForSignatureFiles { get; set; }

        #endregion Properties

        /// <summary>
        /// Show the window for help content management.
        /// </summary>
        void ShowHelpStandardizationManagementWindow();

        // part1, REST

        #region Installation methods

        /// <summary>
        /// Download and extract all available help to local help folder.
        /// Warning: Might take a lot of storage space!
        /// </summary>
        void InstallAllAvailableHelp();

        /// <summary>
        /// Download and extract all available help of the defined languages to local help folder.
        /// </summary>
        /// <param name="languageList">A List of languages.</param>
        void InstallLanguageSpecificHelp(List<string> languageList);


        /// <summary>
        /// Download and extract certain helpbooks to local help folder. Only these help books are interesting.
        /// </summary>
        /// <param name="language">The language the help series is in.</param>
        /// <param name="helpBookList">The list of help books wanted.</param>
        void InstallHelpBooks(string language, List<string> helpBookList);

        /// <summary>
        /// Same as install all. To make API more consistent.
        /// Download and extract all available help to a local path. Used to pack help in the factory.
        /// </summary>
        void CreateFullOfflineHelp();

        /// <summary>
        /// Same as install all. To make API more consistent.
        /// Download and extract defined helps to local help folder. Used to pack help in the factory.
        /// </summary>
        /// <param name="languageList">The list of languages to download.</param>
        void CreateLanguageSpecificOfflineHelp(List<string> languageList);

        #endregion

        #region Deletion methods

        /// <summary>
        /// Deletes locally downloaded offline helpfiles. ( completly deletes Version folder under LocalHelp)
        /// </summary>
        void DeleteLocalHelp();

        /// <summary>
        /// Delete all helps of given language
        /// </summary>
        /// <param name="languageList">The list of all languages that needs to be deleted</param>
        void DeleteLanguageSpecificLocalHelp(List<string> languageList);

        /// <summary>
        /// Deletes certain helpbooks from a language-series.
        /// </summary>
        /// <param name="language">The language the helpbooks are from.</param>
        /// <param name="helpBookList">The list of helpbooks that needs to be deleted.</param>
        void DeleteLocalHelpBooks(string language, List<string> helpBookList);

        #endregion

        // part 2 State management and monitoring

        /// <summary>
        /// Get a list of available help languages either local or online.
        /// </summary>
        List<string> GetAvailableHelpLanguages();

        /// <summary>
        /// Get a list of available help Books within a certain language. Can depend on (online or offline) and the user authorization.
        /// </summary>
        /// <param name="language">The languge you want to know the available help books of.</param>
        /// <returns>A list of the available help books.</returns>
        List<string> GetAvailableHelpBooks(string language);

        /// <summary>
        /// Get full information of what help is installed.
        /// </summary>
        /// <returns>Returns a list containing information about installed help in specified language as a HelpLanguageInstallState object</returns>
        List<HelpLanguageInstallState> GetInfoAboutInstalledHelp();

        /// <summary>
        /// Check for updates of installed help books.
        /// </summary>
        /// <returns>Returns a list containing information about installed help in specified language as a HelpLanguageInstallState object.</returns>
        List<HelpBook> CheckforHelpBookUpdates();

        #region size estimation

        /// <summary>
        /// Gets the expected HelpSize without compression.
        /// </summary>
        /// <returns>Size in Bytes ( type double)</returns>
        double GetExpectedHelpSize();

        /// <summary>
        /// Gets the expected HelpSize of list of languages without compression.
        /// </summary>
        /// <param name="languageList">The list of Languages, for which the size has to calculated</param>
        /// <returns>Size in Bytes ( type double)</returns>
        double GetExpectedHelpSize(List<string> languageList);

        /// <summary>
        /// Gets the expected Size of help book for a specified Language
        /// </summary>
        /// <param name="language">The Language the size is to be estimated for</param>
        /// <param name="helpBookList">A list of installed HelpBooks.</param>
        /// <returns>Size in Bytes ( type double)</returns>
        double GetExpectedHelpSize(string language, List<string> helpBookList);

        /// <summary>
        /// Gets size of help if the help is exported and compressed.
        /// </summary>
        /// <returns>Size in Bytes ( type double)</returns>
        double GetCompressedHelpSize();

        /// <summary>
        /// Gets size of help books of a specified list of languages if the help is exported and compressed.
        /// </summary>
        /// <param name="languageList">The list of Languages</param>
        /// <returns>Size in Bytes ( type double)</returns>
        double GetCompressedHelpSize(List<string> languageList);

        /// <summary>
        /// Gets size of help books if the help is exported and compressed.
        /// </summary>
        /// <param name="language">The Language of the Help</param>        
        /// <param name="helpBookList">The list of HelpBooks.</param>
        /// <returns>Size in Bytes ( type double)</returns>
        double GetCompressedHelpSize(string language, List<string> helpBookList);

        #endregion

        /// <summary>
        /// If set to true, help updater will finish the current files progress and then stop helping (e.g. downloading, zipping, etc.).
        /// To be more direct we now have APi functions that stop the process. So this is not state of the projekt anymore. It does not do anything anymore but may be used later.
        /// </summary>
        void StopProgressAsap();

        /// <summary>
        /// Event handler, which is fired when measurement data of the actual process is available. It acts as a progress bar for the help update process.
        /// You can hook into this event as follows:
        /// HelpStandardization.Instance.HelpProgressingEventHandler += new EventHandler(HelpProgressingSender);
        /// </summary>
        event EventHandler<HelpProgressEventArgs> HelpProgressingEventHandler;

        /// <summary>
        /// Event handler, which is fired when all threads are finished. 
        /// You can hook into this event as follows:
        /// HelpStandardization.Instance.HelpProgressFinishedEventHandler += new EventHandler(HelpProgressingSender);
        /// </summary>
        event EventHandler<HelpProgressFinishedEventArgs> HelpProgressFinishedEventHandler;
    }

    /// <summary>
    /// Default EventargClass for the progress bar, witch fires as a proceeding information.
    /// </summary>
    public class HelpProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the current progress.
        /// </summary>
        public double CurrentProgress;

        /// <summary>
        /// Gets the current progress asynchronous.
        /// </summary>
        public double CurrentProgressAsync;

        /// <summary>
        /// Gets the estimated time.
        /// </summary>
        public string EstimatedTime;

        /// <summary>
        /// Gets the actual process.
        /// </summary>
        public string ActualProcess;

        /// <summary>
        /// Every field is public and mutable, and one instance is handed to every progress event
        /// until the next reset. A handler reading a field later may see a newer value.
        /// </summary>
        public string ProgressType;

        /// <summary>
        /// Nothing here bounds the value to 0–100; it is stored as given and an event is raised
        /// right away.
        /// </summary>
        public double ProgressInPercent;

        /// <summary>
        /// Each assignment raises its own event, so a handler can see the new language before the
        /// count and number fields are updated for it.
        /// </summary>
        public string CurrentHelpLanguage;

        /// <summary>
        /// Set separately from CurrentHelpBookNumber, with an event after each. Nothing keeps
        /// CurrentHelpBookNumber at or below this total, so handlers computing a ratio should guard
        /// against a zero total.
        /// </summary>
        public int TotalHelpBookCount;

        /// <summary>
        /// Between its own update and the total's update, a handler sees one changed value and one
        /// stale value.
        /// </summary>
        public int CurrentHelpBookNumber;

        /// <summary>
        /// Non-null after a reset. It becomes null only if a null status is passed in, after which
        /// the per-book setters throw. Those setters write into whichever object is current, so a
        /// replaced status object stops receiving updates.
        /// </summary>
        public HelpBookStatus ProgressedHelpBookStatus;
    }

    /// <summary>
    /// Event argument class, which is fired, when help process is successful or fails
    /// </summary>
    public class HelpProgressFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets if help file update successful. 
        /// TRUE: successful, 
        /// FALSE: failed due to an unknown apparent reason. 
        /// </summary>
        public bool isSuccessful;

        /// <summary>
        /// Shares one object with isSuccessful, and both values persist until the next reset. A
        /// finished event raised for an exception can therefore carry an older isSuccessful, and a
        /// later success can still carry an older exception.
        /// </summary>
        public Exception ExceptionCaughtDuringHelpProgressing;
    }
}
