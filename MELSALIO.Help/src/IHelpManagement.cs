using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace MELSALIO.Help
{
    /// <summary>
    /// Contains methods and events to manage local help providing all features to maintain, create and update offline content.
    /// </summary>
    public interface IHelpManagement
    {
        /// <summary>
        /// Displays the graphical user interface for HELP of g1_online.
        /// For all target products, productVersions and help collections.
        /// </summary>
        void ShowHelpManagementUi();

        /// <summary>
        /// Downloads and creates content for all records available in SAP Help Portal's online content.
        /// </summary>
        Task CreateFullOfflineHelp(Uri baseUri);

        /// <summary>
        /// Contacts SAP Help Portal, fetches help book revisions and compares backend information with locally available collections.
        /// Not working in Ariba custom app or WhereUsed custom app.
        /// </summary>
        List<HelpBook> CheckForHelpBookUpdates();

        /// <summary>
        /// Offline help will be deleted without any errors or exceptions.
        /// This respects updated bundle availability or empty bundles.
        /// This way, updates can be tested, or product code can be cleaned up to treat target systems with no available help properly.
        /// </summary>
        void DeleteLocalHelp();

        /// <summary>
        /// Offline help will be deleted without any errors or exceptions.
        /// This respects updated bundle availability or empty bundles.
        /// This way, updates can be tested, or product code can be cleaned up to treat target systems with no available help properly.
        /// </summary>
        /// <param name="language">
        /// Language filter to limit metadata deletion on help books and content. If a metadata file or a help content was not deleted because of incompatibility of given filter(s) and files, delete target record manually. 
        /// In case of filter language, please use <c>"<i>langcode</i>_<i>LANGCODE</i>"</c>
        /// </param>
        /// <param name="helpBookList">
        /// Help book filter to limit metadata and content deletion on help books and content. If a metadata file or a help content was not deleted because of incompatibility of given filter(s) and files, delete target record manually. 
        /// In case of helpBookFilter, please use <c>"<i>{Name of the product}</i>\<i>{Release (replace dots by underscore)}</i>\<i>{LANGCOD in caps}</i>\<i>{Name of the book (Not name of the zip)}</i>\..."</c>
        /// </param>
        void DeleteLocalHelp(string language, List<string> helpBookList);

        /// <summary>
        /// Offline help will be deleted without any errors or exceptions.
        /// This respects updated bundle availability or empty bundles.
        /// This way, updates can be tested, or product code can be cleaned up to treat target systems with no available help properly.
        ///
        /// This function is respecting language provided a list of languages.
        /// </summary>
        /// <param name="languageList">
        /// Language specific filter. Contains all languages that should be deleted by the uninstallation process.
        /// </param>
        void DeleteLanguageSpecificLocalHelp(List<string> languageList);

        /// <summary>
        /// Gets available languages from local help and optionally from online help if baseUri has been given.
        /// </summary>
        /// <returns>List of language codes.</returns>
        [Obsolete("getInstalledHelpLanguages is deprecated, please use GetInfoAboutInstalledHelp instead. This function will be removed in the next major update")]
        List<string> getInstalledHelpLanguages();

        /// <summary>
        /// Returns all metadata that is installed locally.
        /// </summary>
        /// <returns>
        /// List of structured metadata.
        /// </returns>
        List<BookStructure> getInstalledHelpMetaData();

        /// <summary>
        /// Gets detailed state of installed language(s).
        /// </summary>
        List<HelpLanguageInstallState> GetInfoAboutInstalledHelp();

        /// <summary>
        /// Gets available language of the in the configuration interface specified online metadata if sourceDir is given, otherwise the source directory given in IHelpConfiguration.SourceDir is used.
        /// </summary>
        /// <param name="sourceDir">The maven-compliant online metadata source including HELP files.</param>
        /// <returns>The available languages in a list.</returns>
        List<string> GetAvailableHelpLanguages(Uri sourceDir = null);

        /// <summary>
        /// Gets all index entries of a book
        /// </summary>
        /// <returns>All index entries of a book</returns>
        List<string> GetIndexEntriesPerBook(string language, string bookName);

        /// <summary>
        /// Gets total size in MBs for whole help online content. If sourceDir is given online content is used, otherwise the source directory given in IHelpConfiguration.SourceDir is used.
        /// </summary>
        /// <param name="sourceDir">The maven-compliant online metadata source including HELP files.</param>
        /// <returns>Total size in MB</returns>
        double GetHelpSize(Uri sourceDir = null);

        /// <summary>
        /// Gets total size in MBs for help books online online content in given language list. If sourceDir is given online content is used, otherwise the source directory given in IHelpConfiguration.SourceDir is used.
        /// </summary>
        /// <param name="languageList">The language or language list from which help books should be included.</param>
        /// <param name="sourceDir">The maven-compliant online metadata source including HELP files.</param>
        /// <returns>Total size in MBs of all help books in online content matching filter.</returns>
        double GetHelpSize(List<string> languageList, Uri sourceDir = null);

        /// <summary>
        /// Gets total size in MBs of all help books in online content matching given language and SAP collections (books) list.
        /// </summary>
        /// <param name="sourceDir">The maven-compliant online metadata source including HELP files.</param>
        /// <param name="language">The help library langauge.</param>
        /// <param name="helpBookList">The help books for installation.</param>
        /// <returns>Total size in MBs of all help books in online content matching filter.</returns>
        double GetHelpSize(string language, List<string> helpBookList, Uri sourceDir = null);

        /// <summary>
        /// Downloads and integrates online help content filtered by language and names of help books into local file system using content installation mechanism (format is SAP proprietary).
        /// </summary>
        /// <param name="sourceDir">The maven-compliant online metadata source including HELP files.</param>
        /// <param name="language">HELP library language.</param>
        /// <param name="helpBookList">Help books of the given language to be installed.</param>
        /// <returns>The awaited result of the installation that is usually performed in async fashion.</returns>
        Task InstallHelpBooks(string language, List<string> helpBookList, Uri sourceDir = null);

        /// <summary>
        /// Downloads and integrates online help content and contains all help books of the languages that should be installed into the local file system using content installation mechanism (format is SAP proprietary).
        /// </summary>
        /// <param name="sourceDir">The maven-compliant online metadata source including HELP files.</param>
        /// <param name="languageList">Languages for the installation.</param>
        Task InstallLanguageSpecificHelp(List<string> languageList, Uri sourceDir = null);

        /// <summary>
        /// Stops any progressing function in this context.
        /// </summary>
        void StopProgressAsap();

        /// <summary>
        /// Event Handler for state changes inside a progressing function.
        /// </summary>
        event EventHandler<HelpProgressEventArgs> HelpProgressingEventHandler;
        /// <summary>
        /// Event Handler for the end of any progressing function.
        /// </summary>
        event EventHandler<HelpProgressFinishedEventArgs> HelpProgressFinishedEventHandler;
    }
}
