/*
 * Gives a host one object for configuring, managing and displaying help. The constructor stores
 * the product, language and folders, then passes management calls on to HelpManagementBL, which is
 * built with this instance. Long operations run through RunProgress or RunProgressAsync; these
 * raise the finished event once with the outcome and rethrow any failure, while the Progress
 * setters raise an event for every single change. Book metadata is loaded lazily into the
 * Collection arrays, or, when a source folder is given, read from that folder's dump on each call.
 * The display methods turn a book path into a node id and a page address, start an HttpListener on
 * localhost the first time, and open that address in the default browser. The listener then serves
 * pages from book zips, the help folder or the frontend zip until Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace MELSALIO.Help
{
    /// <summary>
    /// Entry point of HELP: holds the configuration, manages the offline content delivered by the content delivery service
    /// and displays the local help through a local help backend on the given port.
    /// </summary>
    public class HelpStandardization : IHelpConfiguration, IHelpConnect, IHelpManagement, IDisposable
    {
        /// <summary>
        /// Set while a progressing function works on the local help sources.
        /// </summary>
        public static bool IsLocked;

        /// <summary>
        /// Created with this instance after the configuration properties are set, so it sees their
        /// values.
        /// </summary>
        private readonly HelpManagementBL _helpManagementBL;
        private readonly int _port;
        /// <summary>
        /// A single args object that every Progress setter changes in place and passes to each
        /// event. A handler that keeps it will see later changes, until ProgressEventHandlerReset
        /// replaces it.
        /// </summary>
        private HelpProgressEventArgs _progressEventArgs;
        /// <summary>
        /// Stays null until the first display call creates and starts it.
        /// </summary>
        private HttpListener _localHelpBackend;

        /// <summary>
        /// Initializes a new instance of HelpStandardization.
        /// </summary>
        /// <param name="baseFileUri">Local folder of the offline help.</param>
        /// <param name="product">Product being help consumer.</param>
        /// <param name="productVersion">Product version that is used by help consumer.</param>
        /// <param name="enforceMetaDataUpdate"><b>true</b> to update the local metadata at once.</param>
        /// <param name="lang">Help language.</param>
        /// <param name="port">Port of the local help backend.</param>
        /// <param name="platform">Url of the content delivery service.</param>
        /// <param name="sourceDir">Offline source of the help, <b>null</b> for the content delivery service.</param>
        public HelpStandardization(Uri baseFileUri, string product, string productVersion, bool enforceMetaDataUpdate, string lang, int port, string platform, Uri sourceDir = null)
        {
            BaseFileUri = baseFileUri;
            Product = product;
            ProductVersion = productVersion;
            HelpLanguage = lang;
            SourceDir = sourceDir;
            ContentDeliveryServiceUrl = new Uri(platform.EndsWith("/") ? platform : platform + "/");
            _port = port;
            _helpManagementBL = new HelpManagementBL(this);
            // Must run before any Progress setter; otherwise _progressEventArgs would still be
            // null when they are called.
            ProgressEventHandlerReset();
            if (enforceMetaDataUpdate)
            {
                // Blocks the constructor until the update ends, running it on a pool thread. A
                // failure surfaces here as an AggregateException.
                Task.Run(() => _helpManagementBL.UpdateLocalResources(BaseFileUri, SourceDir)).Wait();
            }
        }

        public bool UsingHttps => ContentDeliveryServiceUrl.Scheme == Uri.UriSchemeHttps;
        public string Product { get; set; }
        public string ProductVersion { get; set; }
        public string HelpLanguage { get; set; }
        public Uri BaseFileUri { get; }
        public Uri SourceDir { get; }

        /// <summary>
        /// Gets the logger that log methods of the host can be plugged into.
        /// </summary>
        public HelpBrickLogger Logger { get; } = new HelpBrickLogger();

        internal HttpClient Client { get; } = new HttpClient();
        internal Uri ContentDeliveryServiceUrl { get; }

        /// <summary>
        /// These paths are relative and are combined with BaseFileUri or a source folder. On
        /// Windows, for example, the first becomes metadata\allCollections.json.
        /// </summary>
        internal string DatabaseDump { get; } = Path.Combine("metadata", "allCollections.json");
        internal string IndicesDump { get; } = Path.Combine("metadata", "indices");
        internal string CshDump { get; } = Path.Combine("metadata", "csh");
        internal string Frontend { get; } = "frontend.zip";
        internal string HashFile { get; } = "hashes.txt";

        /// <summary>
        /// LoadCollections treats a null CollectionBookData as "not loaded yet". The other arrays
        /// are read after that check and are not checked themselves.
        /// </summary>
        internal ProductStructure[] CollectionProductData { get; set; }
        internal ProductVersionStructure[] CollectionProductVersionData { get; set; }
        internal GroupStructure[] CollectionGroupData { get; set; }
        internal VirtualBookStructure[] CollectionVirtualBookData { get; set; }
        internal BookStructure[] CollectionBookData { get; set; }

        public event EventHandler<HelpProgressEventArgs> HelpProgressingEventHandler;
        public event EventHandler<HelpProgressFinishedEventArgs> HelpProgressFinishedEventHandler;

        #region Collections

        /// <summary>
        /// With a source folder, each call reads and deserializes that folder's dump again and
        /// caches nothing. Without one, the loaded collections are used.
        /// </summary>
        internal ProductStructure[] GetCollectionProductData(Uri sourceDir = null) => sourceDir != null ? ReadDump(sourceDir).ProductData : LoadCollections().CollectionProductData;
        internal ProductVersionStructure[] GetCollectionProductVersionData(Uri sourceDir = null) => sourceDir != null ? ReadDump(sourceDir).ProductVersionData : LoadCollections().CollectionProductVersionData;
        internal VirtualBookStructure[] GetCollectionVirtualBookData(Uri sourceDir = null) => sourceDir != null ? ReadDump(sourceDir).VirtualBookData : LoadCollections().CollectionVirtualBookData;
        internal BookStructure[] GetCollectionBookData(Uri sourceDir = null) => sourceDir != null ? ReadDump(sourceDir).BookData : LoadCollections().CollectionBookData;

        internal string BookNameToNodeId(string lang, string bookName, Uri sourceDir = null)
        {
            // The book name must match PathName exactly, including case, while the language is
            // compared case-insensitively after conversion by GetLanguageCountryId. The result is
            // null when there is no book data or no match.
            return GetCollectionBookData(sourceDir)?.FirstOrDefault(book => book.Data.DisplayName.PathName == bookName &&
                string.Equals(book.Data.Language, CommonFunctions.GetLanguageCountryId(lang), StringComparison.OrdinalIgnoreCase))?.NodeId;
        }

        internal string NodeIdToBookName(string nodeId)
        {
            // Always looks in the loaded collections, never in a source folder. An unknown node id
            // gives null.
            return GetCollectionBookData()?.FirstOrDefault(book => book.NodeId == nodeId)?.Data.DisplayName.PathName;
        }

        private AllCollectionsStructure ReadDump(Uri sourceDir)
        {
            // A missing dump file makes File.ReadAllText throw FileNotFoundException, which
            // reaches the caller.
            return JsonConvert.DeserializeObject<AllCollectionsStructure>(File.ReadAllText(Path.Combine(sourceDir.LocalPath, DatabaseDump)));
        }

        private HelpStandardization LoadCollections()
        {
            // If the update leaves CollectionBookData null, every later call runs the update
            // again.
            if (CollectionBookData == null)
            {
                Task.Run(() => _helpManagementBL.UpdateAllCollectionsData(BaseFileUri, SourceDir)).Wait();
            }

            return this;
        }

        #endregion

        #region Progress

        /// <summary>
        /// Starts a fresh args object with an empty book status. Handlers that kept the old object
        /// do not see later changes.
        /// </summary>
        internal void ProgressEventHandlerReset() => _progressEventArgs = new HelpProgressEventArgs { ProgressedHelpBookStatus = new HelpBookStatus() };
        /// <summary>
        /// Each setter raises the progress event at once, so changing three fields raises three
        /// events.
        /// </summary>
        internal void ProgressTypeChanged(string value) { _progressEventArgs.ProgressType = value; RaiseProgress(); }
        internal void ProgressInPercentChanged(double value) { _progressEventArgs.ProgressInPercent = value; RaiseProgress(); }
        internal void TotalBookCountChanged(int value) { _progressEventArgs.TotalBookCount = value; RaiseProgress(); }
        internal void CurrentLanguageChanged(string value) { _progressEventArgs.CurrentLanguage = value; RaiseProgress(); }
        internal void CurrentBookNumberChanged(int value) { _progressEventArgs.CurrentBookNumber = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusNameChanged(string value) { _progressEventArgs.ProgressedHelpBookStatus.NameOfHelpBook = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(int value) { _progressEventArgs.ProgressedHelpBookStatus.DownloadProgressOfHelpBook = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusSuccessfullyDownloadedChanged(bool value) { _progressEventArgs.ProgressedHelpBookStatus.SuccessfullyDownloaded = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusSuccessfullyProgressedChanged(bool value) { _progressEventArgs.ProgressedHelpBookStatus.SuccessfullyProgressed = value; RaiseProgress(); }
        internal void ProgressedHelpBookStatusExceptionCaughtDuringDownloadChanged(Exception value) { _progressEventArgs.ProgressedHelpBookStatus.ExceptionCaughtDuringProgressing = value; RaiseProgress(); }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void RaiseProgress() => HelpProgressingEventHandler?.Invoke(this, _progressEventArgs);

        private void RaiseFinished(Exception exception)
        {
            HelpProgressFinishedEventHandler?.Invoke(this, new HelpProgressFinishedEventArgs
            {
                HelpProgressingFinishedSuccessfully = exception == null,
                ExceptionCaughtDuringHelpProgressing = exception
            });
        }

        private async Task RunProgressAsync(Func<Task> progressing)
        {
            try
            {
                // Task.Run awaits the task returned by the delegate as well. ConfigureAwait(false)
                // lets the finished event below run on a pool thread instead of the caller's
                // context.
                await Task.Run(progressing).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The finished event fires before the rethrow; "throw;" keeps the original stack
                // trace for the awaiting caller.
                RaiseFinished(e);
                throw;
            }
            RaiseFinished(null);
        }

        private void RunProgress(Action progressing)
        {
            try
            {
                // Runs synchronously on the caller's thread, unlike RunProgressAsync.
                progressing();
            }
            catch (Exception e)
            {
                RaiseFinished(e);
                throw;
            }
            RaiseFinished(null);
        }

        #endregion

        #region IHelpManagement

        public void ShowHelpManagementUi() => DisplayLandingPage();

        /// <summary>
        /// The finished event is raised before the returned task completes.
        /// </summary>
        public Task CreateFullOfflineHelp(Uri baseUri) => RunProgressAsync(() => _helpManagementBL.CreateFullOfflineHelp(baseUri));

        public List<HelpBook> CheckForHelpBookUpdates()
        {
            // Blocks on .Result, so a failure arrives as an AggregateException.
            // HelpBookInternalName is null for an old node id that the loaded collections do not
            // contain.
            return Task.Run(() => CommonFunctions.GetBookUpdateData(BaseFileUri, ContentDeliveryServiceUrl, Product, ProductVersion, Logger)).Result
                .Select(update => new HelpBook
                {
                    Language = update.Language,
                    HelpBookHierarchyPath = update.BookHierarchy,
                    HelpBookInternalName = NodeIdToBookName(update.OldBookNodeId),
                    HelpBookDisplayName = update.VirtualBookName
                }).ToList();
        }

        /// <summary>
        /// Deletions run synchronously, and each raises the finished event.
        /// </summary>
        public void DeleteLocalHelp() => RunProgress(() => _helpManagementBL.DeleteLocalHelp());
        public void DeleteLocalHelp(string language, List<string> helpBookList) => RunProgress(() => _helpManagementBL.DeleteLocalHelp(language, helpBookList));
        public void DeleteLanguageSpecificLocalHelp(List<string> languageList) => RunProgress(() => _helpManagementBL.DeleteLanguageSpecificLocalHelp(languageList));

        public List<string> getInstalledHelpLanguages() => _helpManagementBL.getInstalledHelpLanguages();
        public List<BookStructure> getInstalledHelpMetaData() => _helpManagementBL.getInstalledHelpMetaData();
        public List<HelpLanguageInstallState> GetInfoAboutInstalledHelp() => _helpManagementBL.GetInfoAboutInstalledHelp(SourceDir);
        /// <summary>
        /// A null sourceDir falls back to the folder given to the constructor.
        /// </summary>
        public List<string> GetAvailableHelpLanguages(Uri sourceDir = null) => Task.Run(() => _helpManagementBL.GetListOfHelpLanguages(sourceDir ?? SourceDir)).Result;
        public List<string> GetIndexEntriesPerBook(string language, string bookName) => Task.Run(() => _helpManagementBL.GetIndexEntriesPerBook(language, bookName)).Result;

        public double GetHelpSize(Uri sourceDir = null) => GetHelpSize(null, null, sourceDir);
        /// <summary>
        /// Sums the size per language, so an empty list gives 0 and a null list makes Sum throw
        /// ArgumentNullException.
        /// </summary>
        public double GetHelpSize(List<string> languageList, Uri sourceDir = null) => languageList.Sum(language => GetHelpSize(language, null, sourceDir));
        public double GetHelpSize(string language, List<string> helpBookList, Uri sourceDir = null) => Task.Run(() => _helpManagementBL.GetHelpSize(language, helpBookList, sourceDir ?? SourceDir)).Result;

        /// <summary>
        /// Books are always installed into BaseFileUri; only the source can be chosen per call.
        /// </summary>
        public Task InstallHelpBooks(string language, List<string> helpBookList, Uri sourceDir = null) => RunProgressAsync(() => _helpManagementBL.InstallHelpBooks(language, helpBookList, BaseFileUri, sourceDir ?? SourceDir));
        public Task InstallLanguageSpecificHelp(List<string> languageList, Uri sourceDir = null) => RunProgressAsync(() => _helpManagementBL.InstallLanguageSpecificHelp(languageList, BaseFileUri, sourceDir ?? SourceDir));

        public void StopProgressAsap() => _helpManagementBL.StopProgressAsap();

        #endregion

        #region IHelpConnect

        public void DisplayLandingPage() => DisplayLocalHelp(string.Empty);
        /// <summary>
        /// A browser does not send the "#/" fragment, so the backend serves the index page and the
        /// fragment stays with the frontend.
        /// </summary>
        public void DisplayVirtualLandingPage(string vLpPath) => DisplayLocalHelp("#/" + vLpPath);
        public void DisplayHelpBook(string helpBook) => DisplayHelpBookPage(helpBook, null, null);
        public void DisplayHelpBookTopic(string helpBook, string helpTopicId) => DisplayHelpBookPage(helpBook, helpTopicId, null);
        public void DisplayHelpBookIndex(string helpBook, string helpIndex) => DisplayHelpBookPage(helpBook, null, helpIndex);
        /// <summary>
        /// Splits at the last '/'. For example, "a/b/de/Manual/Motor" gives the book
        /// "a/b/de/Manual" and the index "Motor". A string without '/' makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void DisplayHelpBookIndex(string helpIndex) => DisplayHelpBookIndex(helpIndex.Substring(0, helpIndex.LastIndexOf('/')), helpIndex.Substring(helpIndex.LastIndexOf('/') + 1));

        /// <summary>
        /// Opens a page of an installed book: the topic (csh dump) or index entry (indices dump) if found, else the book,
        /// and the landing page if the book is not installed.
        /// </summary>
        private void DisplayHelpBookPage(string helpBook, string helpTopicId, string helpIndex)
        {
            // The path needs at least four segments: "x/y/en/Manual" gives the language "en" and
            // the book name "Manual". A shorter path throws IndexOutOfRangeException.
            var bookPath = helpBook.Split('/');
            var language = bookPath[2];
            var bookId = BookNameToNodeId(language, bookPath[3]);
            // CreateDirectory makes sure the books folder exists so GetFiles cannot fail on it.
            // The first file named after the node id with any extension is taken, such as its .zip
            // or .pdf.
            var bookFile = bookId == null ? null : Directory.CreateDirectory(Path.Combine(BaseFileUri.LocalPath, "books")).GetFiles(bookId + ".*").FirstOrDefault();
            if (bookFile == null)
            {
                Logger.Warn($"Help book {helpBook} is not installed, showing the landing page");
                DisplayLandingPage();
                return;
            }

            // The extension comparison is case-sensitive. A PDF is served as a plain file, because
            // "books/name.pdf" has only two segments and skips the book-zip branch of the backend.
            if (bookFile.Extension == ".pdf")
            {
                DisplayLocalHelp("books/" + bookFile.Name);
                return;
            }

            string url = null;
            var cshFile = Path.Combine(BaseFileUri.LocalPath, CshDump, bookId + ".json");
            // The topic is looked up only when the book's csh dump exists. Without a match, url
            // stays null.
            if (helpTopicId != null && File.Exists(cshFile))
            {
                url = JsonConvert.DeserializeObject<CshStructure[]>(File.ReadAllText(cshFile)).FirstOrDefault(csh => csh.Data.CshKey == helpTopicId)?.Data.Url;
            }

            var indicesFile = Path.Combine(BaseFileUri.LocalPath, IndicesDump, CommonFunctions.GetLanguageCountryId(language) + ".json");
            // An index entry must also be assigned to this book. If both a topic and an index were
            // given, this lookup would overwrite the topic's url.
            if (helpIndex != null && File.Exists(indicesFile))
            {
                url = JsonConvert.DeserializeObject<IndexStructure[]>(File.ReadAllText(indicesFile)).FirstOrDefault(index => index.Data.IndexKey == helpIndex &&
                    index.AssignedTo.Any(assignment => assignment.Target.NodeId == bookId))?.Data.Url;
            }

            // A null url gives "books/{id}/", which the backend resolves to index.htm inside that
            // book's zip.
            DisplayLocalHelp($"books/{bookId}/{url}");
        }

        private void DisplayLocalHelp(string relativeUrl)
        {
            // The listener is created once and stays up until Dispose. Later calls only open the
            // browser.
            if (_localHelpBackend == null)
            {
                _localHelpBackend = new HttpListener();
                _localHelpBackend.Prefixes.Add($"http://localhost:{_port}/");
                _localHelpBackend.Start();
                // The serving loop runs on the thread pool, and its task is not awaited.
                Task.Run(ServeLocalHelp);
            }

            // Starts the browser again on every display call.
            new DefaultBrowser(Logger).StartBrowser(new Uri($"http://localhost:{_port}/{relativeUrl}"));
        }

        /// <summary>
        /// Serves the local help: books/{nodeId}/{page} from the book zip, other files from the help folder, else from the frontend zip.
        /// </summary>
        private async Task ServeLocalHelp()
        {
            // The loop ends once the listener stops listening.
            while (_localHelpBackend.IsListening)
            {
                var context = await _localHelpBackend.GetContextAsync().ConfigureAwait(false);
                // Unescapes the path and drops the leading slash. For example,
                // "/books/abc/page%20one.htm" becomes "books/abc/page one.htm".
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                try
                {
                    // At most three parts are made, so a page keeps its own slashes:
                    // "books/abc/sub/p.htm" gives "books", "abc" and "sub/p.htm".
                    var parts = path.Split(new[] { '/' }, 3);
                    var file = Path.Combine(BaseFileUri.LocalPath, path);
                    // Rejects any path that resolves outside the help folder, such as "../x", and
                    // any book id whose zip would lie outside it. The exception is answered with
                    // 404 in the catch below.
                    if (!IsInsideHelpFolder(file) || (parts.Length == 3 && !IsInsideHelpFolder(Path.Combine(BaseFileUri.LocalPath, "books", parts[1] + ".zip"))))
                    {
                        throw new UnauthorizedAccessException(path);
                    }
                    // Sources are tried in this order: the book zip for three-part paths under
                    // "books", then a file in the help folder, then the frontend zip. A three-part
                    // path under any other first segment goes to the last two.
                    var content = parts.Length == 3 && parts[0] == "books" ? ReadZipEntry(Path.Combine(BaseFileUri.LocalPath, "books", parts[1] + ".zip"), parts[2])
                        : File.Exists(file) ? File.ReadAllBytes(file) : ReadZipEntry(Path.Combine(BaseFileUri.LocalPath, Frontend), path);
                    // An empty path or one ending in '/' is typed as index.htm, to match what
                    // ReadZipEntry serves for it.
                    context.Response.ContentType = MimeMapping.GetMimeMapping(path.Length == 0 || path.EndsWith("/") ? "index.htm" : path);
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                catch (Exception e)
                {
                    // Every failure is answered as not found, including a missing zip entry.
                    Logger.Warn($"Local help backend: {path} not found ({e.Message})");
                    try
                    {
                        // Setting the status can throw InvalidOperationException once the headers
                        // have been sent; the response is then aborted instead.
                        context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    }
                    catch (InvalidOperationException)
                    {
                        context.Response.Abort();
                    }
                }
                // Each request's response is closed, whether it succeeded or failed.
                context.Response.Close();
            }
        }

        private bool IsInsideHelpFolder(string file)
        {
            // A separator is appended to both paths so that "C:\help" does not accept
            // "C:\helpx\a.htm", while the root itself still matches.
            var root = Path.GetFullPath(BaseFileUri.LocalPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(file).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static byte[] ReadZipEntry(string zipFile, string entryName)
        {
            // An empty entry name or one ending in '/' gets "index.htm" appended. A missing entry
            // makes GetEntry return null, and the Open call then throws, which the server loop
            // answers with 404.
            using (var zip = ZipFile.OpenRead(zipFile))
            using (var entry = zip.GetEntry(entryName.Length == 0 || entryName.EndsWith("/") ? entryName + "index.htm" : entryName).Open())
            using (var memory = new MemoryStream())
            {
                entry.CopyTo(memory);
                return memory.ToArray();
            }
        }

        #endregion

        public void Dispose()
        {
            // Closing the listener ends the serving loop. The HttpClient is disposed with it.
            _localHelpBackend?.Close();
            Client.Dispose();
        }
    }
}
