/*
 * Holds the help brick's configuration, which ResolveHelpUri reads through the static Instance
 * each time it builds a Uri. Display and Get methods assemble a book, topic, index or landing-page
 * Uri, check it with CheckIfHelpExist, and hand a missing one to Fallback. Display methods then
 * open the result in the default browser. The management members only forward to HelpManagementBL.
 * The progress methods update one shared HelpProgressEventArgs and raise an event after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Entry point of the help brick: configuration, display of help (with fallback) and management of the offline help.
    /// The last created instance is the one the brick works with (Instance).
    /// </summary>
    public class HelpStandardization : IHelpConfiguration, IHelpConnect, IHelpManagement
    {
        private readonly HelpManagementBL _helpManagementBL;
        private readonly ResolveHelpUri _resolveHelpUri = new ResolveHelpUri();
        private readonly CheckIfHelpExist _checkIfHelpExist = new CheckIfHelpExist();
        private readonly Fallback _fallback;
        /// <summary>
        /// Collects the outcome of a help run. It is replaced by ProgressEventHandlerReset, so each
        /// run starts without the previous success flag or exception.
        /// </summary>
        private HelpProgressFinishedEventArgs _finishedEventArgs = new HelpProgressFinishedEventArgs();

        /// <summary>
        /// Initializes the help brick for a product version whose offline help lies under baseFileUri.
        /// </summary>
        public HelpStandardization(Uri baseFileUri, string product, string productVersion)
        {
            // Set before anything else so that every later Uri built through Instance reads this
            // object's settings. Constructing a second instance switches all of them to the new
            // one.
            Instance = this;
            BaseFileUri = baseFileUri;
            Product = product;
            ProductVersion = productVersion;
            _fallback = new Fallback(this);
            _helpManagementBL = new HelpManagementBL();
            // Gives ProgressEventArgs a HelpBookStatus at once, so the ProgressedHelpBookStatus
            // setters below never dereference null before the first explicit reset.
            ProgressEventHandlerReset();
        }

        public static HelpStandardization Instance { get; private set; }

        /// <summary>
        /// Chooses the base in ResolveHelpUri: BaseWebUri when true, else BaseFileUri. The chosen
        /// one must be set before any Uri is built, since its AbsoluteUri is read.
        /// </summary>
        public bool OnlineMode { get; set; }
        public bool Fallback2Local { get; set; }
        public bool Fallback2Online { get; set; }
        /// <summary>
        /// Used as the language folder of every book and landing-page Uri, for example
        /// {base}/{product}/{version}/en/{book}/index.htm.
        /// </summary>
        public string HelpLanguage { get; set; } = "en";
        public string Product { get; set; }
        public string ProductVersion { get; set; }
        public Uri BaseWebUri { get; set; }
        public Uri BaseFileUri { get; set; }
        public NetworkCredential NetworkCredentials { get; set; }

        public bool OfflineHelpManagement { get; set; }
        public Uri OfflineHelpSourcePath { get; set; }
        public Uri OfflineHelpDestinationPath { get; set; }
        public bool CheckForSignatureFiles { get; set; }

        /// <summary>
        /// The state of the running help progress, handed with each progress event.
        /// </summary>
        public HelpProgressEventArgs ProgressEventArgs { get; private set; }

        public event EventHandler<HelpProgressEventArgs> HelpProgressingEventHandler;
        public event EventHandler<HelpProgressFinishedEventArgs> HelpProgressFinishedEventHandler;

        public void ConfigDialogShow() => _helpManagementBL.OpenHelpManagement();

        #region IHelpManagement

        public void ShowHelpStandardizationManagementWindow() => _helpManagementBL.OpenHelpManagement();

        public void InstallAllAvailableHelp() => _helpManagementBL.InstallHelpBooks();
        public void InstallLanguageSpecificHelp(List<string> languageList) => _helpManagementBL.InstallLanguageHelp(languageList);
        /// <summary>
        /// Wraps the single language in a one-element list so the multi-language overload of
        /// InstallHelpBooks can be reused.
        /// </summary>
        public void InstallHelpBooks(string language, List<string> helpBookList) => _helpManagementBL.InstallHelpBooks(new List<string> { language }, helpBookList);
        /// <summary>
        /// Differs from InstallAllAvailableHelp only by passing null lists and true as the third
        /// argument. CreateLanguageSpecificOfflineHelp does the same through InstallLanguageHelp.
        /// </summary>
        public void CreateFullOfflineHelp() => _helpManagementBL.InstallHelpBooks(null, null, true);
        public void CreateLanguageSpecificOfflineHelp(List<string> languageList) => _helpManagementBL.InstallLanguageHelp(languageList, true);

        public void DeleteLocalHelp() => _helpManagementBL.DeleteLocalHelp();
        public void DeleteLanguageSpecificLocalHelp(List<string> languageList) => _helpManagementBL.DeleteLocalHelp(languageList);
        public void DeleteLocalHelpBooks(string language, List<string> helpBookList) => _helpManagementBL.DeleteLocalHelp(language, helpBookList);

        public List<string> GetAvailableHelpLanguages() => _helpManagementBL.GetListOfHelpLanguages();
        public List<string> GetAvailableHelpBooks(string language) => _helpManagementBL.GetListOfHelpBooks(language);
        public List<HelpLanguageInstallState> GetInfoAboutInstalledHelp() => _helpManagementBL.GetInfoAboutInstalledHelp();
        public List<HelpBook> CheckforHelpBookUpdates() => _helpManagementBL.GetListOfUpdateableHelpBooks();

        public double GetExpectedHelpSize() => _helpManagementBL.GetExpectedHelpSize();
        /// <summary>
        /// Adds up the per-language sizes, for example 120 for en plus 80 for de gives 200. An
        /// empty list gives 0, and a null list makes Sum throw ArgumentNullException.
        /// </summary>
        public double GetExpectedHelpSize(List<string> languageList) => languageList.Sum(language => _helpManagementBL.GetExpectedHelpSize(language));
        public double GetExpectedHelpSize(string language, List<string> helpBookList) => _helpManagementBL.GetExpectedHelpSize(language, helpBookList);
        /// <summary>
        /// Same as GetExpectedHelpSize but with zipped set to true; the two overloads below follow
        /// the same pattern.
        /// </summary>
        public double GetCompressedHelpSize() => _helpManagementBL.GetExpectedHelpSize(zipped: true);
        public double GetCompressedHelpSize(List<string> languageList) => languageList.Sum(language => _helpManagementBL.GetExpectedHelpSize(language, zipped: true));
        public double GetCompressedHelpSize(string language, List<string> helpBookList) => _helpManagementBL.GetExpectedHelpSize(language, helpBookList, true);

        public void StopProgressAsap() => _helpManagementBL.StopProgressAsap();

        #endregion

        #region IHelpConnect

        /// <summary>
        /// Passes the fully escaped absolute form to the browser starter; a null url throws before
        /// any browser is started.
        /// </summary>
        public void DisplayUrl(Uri url) => new DefaultBrowser().StartBrowser(url.AbsoluteUri);
        public void DisplayHelpBook(string helpBook) => DisplayUrl(GetHelpBookUrl(helpBook));
        public void DisplayLandingPage() => DisplayUrl(GetLandingPageUrl());
        public void DisplayHelpBookTopic(string helpBook, string helpTopicId) => DisplayUrl(GetHelpBookTopicUrl(helpBook, helpTopicId));
        public void DisplayHelpBookIndex(string helpBook, string helpIndex) => DisplayUrl(GetHelpBookIndexUrl(helpBook, helpIndex));
        public void DisplayHelpBookIndex(string helpIndex) => DisplayUrl(GetHelpBookIndexUrl(helpIndex));
        public void DisplayVirtualLandingPage(string vLpPath) => DisplayUrl(GetVirtualLandingPageUrl(vLpPath));

        /// <summary>
        /// A null virtual path leaves out the extra folder, giving
        /// LandingPages/{language}/index.htm.
        /// </summary>
        public Uri GetLandingPageUrl() => ExistingOrFallback(_resolveHelpUri.AssembleLandingPageUri(null));
        public Uri GetVirtualLandingPageUrl(string vLpPath) => ExistingOrFallback(_resolveHelpUri.AssembleLandingPageUri(vLpPath));
        public Uri GetHelpBookUrl(string helpBook) => ExistingOrFallback(_resolveHelpUri.AssembleHelpBookUri(helpBook));

        /// <summary>
        /// The landing page filtered by the index.
        /// </summary>
        public Uri GetHelpBookIndexUrl(string helpIndex) => new Uri(GetLandingPageUrl().AbsoluteUri + "?index=" + Uri.EscapeDataString(helpIndex));

        public Uri GetHelpBookTopicUrl(string helpBook, string helpTopicId)
        {
            // The book Uri is needed twice: as the base for the topic lookup, and for the fallback
            // if the topic is missing.
            var helpBookUri = _resolveHelpUri.AssembleHelpBookUri(helpBook);
            // Looks the id up in HelpBrick-sitemap.xml beside the book's index.htm. An id that no
            // item has is used as the relative path itself.
            var topicUri = _resolveHelpUri.AssembleAbsoluteHelpTopicUri(helpBookUri, helpTopicId);
            // Only a missing topic goes to HelpIdFallback, which gets the topic Uri, the book Uri
            // and the id.
            return _checkIfHelpExist.DoesHelpExist(topicUri) ? topicUri : _fallback.HelpIdFallback(topicUri, helpBookUri, helpTopicId);
        }

        public Uri GetHelpBookIndexUrl(string helpBook, string helpIndex)
        {
            var helpBookUri = _resolveHelpUri.AssembleHelpBookUri(helpBook);
            // Resolves the index entry through the same sitemap file as topics, but from its index
            // list.
            var indexUri = _resolveHelpUri.AssembleAbsoluteHelpIndexUri(helpBookUri, helpIndex);
            return _checkIfHelpExist.DoesHelpExist(indexUri) ? indexUri : _fallback.HelpIndexFallback(indexUri, helpBookUri, helpIndex);
        }

        /// <summary>
        /// Books and landing pages have no separate parent Uri, so the same Uri is passed as both
        /// fallback arguments.
        /// </summary>
        private Uri ExistingOrFallback(Uri uri) => _checkIfHelpExist.DoesHelpExist(uri) ? uri : _fallback.HelpBookFallback(uri, uri);

        #endregion

        #region Progress

        /// <summary>
        /// Replaces both argument objects rather than clearing them. A handler that kept the old
        /// ProgressEventArgs no longer sees later changes.
        /// </summary>
        internal HelpProgressEventArgs ProgressEventHandlerReset()
        {
            ProgressEventArgs = new HelpProgressEventArgs { ProgressedHelpBookStatus = new HelpBookStatus() };
            _finishedEventArgs = new HelpProgressFinishedEventArgs();
            return ProgressEventArgs;
        }

        /// <summary>
        /// Each setter changes one field and raises one progressing event with the shared object,
        /// so handlers always see every field as last set.
        /// </summary>
        internal void ProgressType(string value) { ProgressEventArgs.ProgressType = value; RaiseProgress(); }
        internal void ProgressInPercentChanged(double value) { ProgressEventArgs.ProgressInPercent = value; RaiseProgress(); }
        internal void TotalHelpBookCountChanged(int value) { ProgressEventArgs.TotalHelpBookCount = value; RaiseProgress(); }
        internal void CurrentHelpLanguageChanged(string value) { ProgressEventArgs.CurrentHelpLanguage = value; RaiseProgress(); }
        internal void CurrentHelpBookNumberChanged(int value) { ProgressEventArgs.CurrentHelpBookNumber = value; RaiseProgress(); }
        /// <summary>
        /// Replaces the whole book status; the Progressed... setters below then write into this new
        /// object.
        /// </summary>
        internal void HelpBookStatusChanged(HelpBookStatus value) { ProgressEventArgs.ProgressedHelpBookStatus = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusNameChanged(string value) { ProgressEventArgs.ProgressedHelpBookStatus.NameOfHelpBook = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusDestinationPathChanged(string value) { ProgressEventArgs.ProgressedHelpBookStatus.DestinationPath = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusDownloadUriChanged(Uri value) { ProgressEventArgs.ProgressedHelpBookStatus.DownloadUri = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(int value) { ProgressEventArgs.ProgressedHelpBookStatus.DownloadProgressOfHelpBook = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusSuccessfullyDownloadedChanged(bool value) { ProgressEventArgs.ProgressedHelpBookStatus.SuccessfullyDownloaded = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusSuccessfullyProgressedChanged(bool value) { ProgressEventArgs.ProgressedHelpBookStatus.SuccessfullyProgressed = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusExceptionCaughtDuringDownloadChanged(Exception value) { ProgressEventArgs.ProgressedHelpBookStatus.ExceptionCaughtDuringProgressing = value; RaiseProgress(); }

        /// <summary>
        /// Both finished setters raise the event with the same accumulated object. Setting an
        /// exception and then the success flag raises twice, and the second event carries both.
        /// </summary>
        internal void HelpProgressingFinishedSuccessfullyChanged(bool value)
        {
            _finishedEventArgs.isSuccessful = value;
            HelpProgressFinishedEventHandler?.Invoke(this, _finishedEventArgs);
        }

        internal void ExceptionCaughtDuringHelpProgressingChanged(Exception value)
        {
            _finishedEventArgs.ExceptionCaughtDuringHelpProgressing = value;
            HelpProgressFinishedEventHandler?.Invoke(this, _finishedEventArgs);
        }

        /// <summary>
        /// Does nothing without subscribers. Handlers run synchronously on the calling thread
        /// before the setter returns.
        /// </summary>
        private void RaiseProgress() => HelpProgressingEventHandler?.Invoke(this, ProgressEventArgs);

        #endregion
    }
}
