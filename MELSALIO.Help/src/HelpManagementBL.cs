/*
 * Keeps a local copy of help content in step with a content delivery service, or with a source
 * folder that has the same layout. Install and delete operations take the shared lock flag and
 * reset progress. They then work through books while reporting percent and book status through
 * HelpStandardization. In their finally blocks they call UpdateLocalResources, which rewrites the
 * local database and index dumps and reloads the collection arrays before the flag is released.
 * DownloadZipFile handles each single transfer: it streams one archive into the base folder or its
 * books subfolder, records a hash line and raises two events that share reused args objects. A
 * stop flag, set by StopProgressAsap and cleared as each loop-based operation starts, ends loops
 * early and becomes a TaskCanceledException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELSALIO.Help
{
    /// <summary>
    /// Keeps no state of its own beyond the stop flag and two reused event-args objects. Product,
    /// version, language ids, paths, HTTP client, logger and collection data all come from the
    /// HelpStandardization given to the constructor.
    /// </summary>
    internal class HelpManagementBL
    {
        internal class DownloadProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Whole percent of the current file transferred; one instance is reused for every
            /// progress event, so a handler that keeps it sees later values.
            /// </summary>
            internal int DownloadedPercent;
        }

        internal class DownloadFinishedEventArgs : EventArgs
        {
            /// <summary>
            /// Set by DownloadZipFile's catch block just before it rethrows, so handlers see the
            /// failure before the caller does.
            /// </summary>
            internal Exception DownloadException;
            internal Exception ProcessException;
            internal bool DownloadFinished;
            internal bool ProcessFinished;
            /// <summary>
            /// Set by LocalResourcesUpdatedChanged after InstallHelpBook and raised through the
            /// same event as the download flags.
            /// </summary>
            internal bool LocalSourcesUpdated;
        }

        /// <summary>
        /// Single instances mutated and passed to every handler call instead of fresh args per
        /// event.
        /// </summary>
        private readonly DownloadProgressEventArgs _downloadProgressEventArgs = new DownloadProgressEventArgs();
        private readonly DownloadFinishedEventArgs _downloadFinishedEventArgs = new DownloadFinishedEventArgs();
        private readonly HelpStandardization _helpStandardization;

        /// <summary>
        /// Progress type strings given to ProgressTypeChanged: installing, deleting, and the
        /// stopped state reported by StopProgressAsap.
        /// </summary>
        private const string Install = "Installation";
        private const string Deletion = "Deletion";
        private const string Stopped = "Stopped";
        /// <summary>
        /// Plain field, not volatile. StopProgressAsap sets it. The loop-based installs and deletes
        /// clear it at start and check it between books. After such a loop, a set flag is turned
        /// into a TaskCanceledException.
        /// </summary>
        private bool _stopProgressAsap;
        private const int OneHundredPercent = 100;
        /// <summary>
        /// Decimal places for Math.Round on reported percentages, so 100/3 is reported as 33.33.
        /// </summary>
        private const int TwoDigits = 2;

        internal HelpManagementBL(HelpStandardization helpStandardization)
        {
            _helpStandardization = helpStandardization;
        }

        /// <summary>
        /// Only requests a stop: a running loop finishes its current book before it sees the flag.
        /// The progress handler reset and the Stopped report happen at once, before the work has
        /// actually ended.
        /// </summary>
        internal void StopProgressAsap()
        {
            _stopProgressAsap = true;
            _helpStandardization.ProgressEventHandlerReset();
            _helpStandardization.ProgressTypeChanged(Stopped);
        }

        /// <summary>
        /// Rebuilds the local database dump for the books present locally, then the per-language
        /// index dumps. With sourceDir null they come from the service, else from filtering the
        /// full dumps in sourceDir. Any exception is logged and swallowed, leaving whatever files
        /// were written so far.
        /// </summary>
        internal async Task downloadCustomDump(Uri baseUri, Uri sourceDir = null)
        {
            _helpStandardization.Logger.Info("Accessing method UpdateLocalDatabaseDump()");
            try
            {
                // Request body listing the locally present book IDs; it is reused for the index
                // requests below with only HelpLanguage changed per language.
                var localBookList = new AllCollectionsRequest
                {
                    Product = _helpStandardization.Product,
                    ProductVersion = _helpStandardization.ProductVersion,
                    HelpLanguage = _helpStandardization.HelpLanguage,
                    LocalBookIDs = CommonFunctions.GetLocalBookList(baseUri, _helpStandardization.Logger)
                };

                var isCoreDumpCreated = false;
                var databaseDumpFile = Path.Combine(baseUri.LocalPath, _helpStandardization.DatabaseDump);
                // Creates the dump's parent folder, since File.WriteAllText does not create
                // missing folders.
                Directory.CreateDirectory(Path.GetDirectoryName(databaseDumpFile));
                if (sourceDir == null)
                {
                    _helpStandardization.Logger.Info($"Connect to content delivery service");
                    _helpStandardization.Logger.Info(
                        $"Request is {_helpStandardization.ContentDeliveryServiceUrl}allCollections");

                    HttpContent contentPost =
                        new StringContent(JsonConvert.SerializeObject(localBookList), Encoding.UTF8, "application/json");

                    // Online path: the service gets the local book list and returns the collection
                    // data for it. A failed status leaves isCoreDumpCreated false, so no index
                    // file is touched.
                    HttpResponseMessage response = await _helpStandardization.Client.PostAsync(
                        new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}allCollections"),
                        contentPost).ConfigureAwait(false);

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        _helpStandardization.Logger.Info($"Received response: {response.StatusCode}");
                        _helpStandardization.Logger.Info("Starting receive data");

                        var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // Update DatabaseDump-File
                        _helpStandardization.Logger.Info($"Update collection {baseUri.LocalPath}");
                        // The raw response text is stored unchanged, so the local dump has exactly
                        // the service's format.
                        File.WriteAllText(databaseDumpFile, responseData);

                        //update collection book data
                        _helpStandardization.CollectionBookData = _helpStandardization.GetCollectionBookData() ??
                                                                  JsonConvert.DeserializeObject<AllCollectionsStructure>(responseData).BookData;

                        // Only now may the index step run. On both paths this point comes after
                        // the CollectionBookData assignment, and the index step resolves book
                        // languages through GetCollectionBookData.
                        isCoreDumpCreated = true;
                    }
                }
                else
                {
                    // Offline path: the full dump in sourceDir is cut down to what this product,
                    // version and set of local books need.
                    var fullDump =
                        JsonConvert.DeserializeObject<AllCollectionsStructure>(
                            File.ReadAllText(Path.Combine(sourceDir.LocalPath, _helpStandardization.DatabaseDump)));


                    // Product and version entries match on the display path name, case-sensitive.
                    // Books stay only if their node ID is in the local book list.
                    var filteredDump = new AllCollectionsStructure
                    {
                        ProductData = fullDump.ProductData.Where(product =>
                            product.Data.DisplayName.PathName == _helpStandardization.Product).ToArray(),
                        ProductVersionData = fullDump.ProductVersionData.Where(productVersion =>
                            productVersion.Data.DisplayName.PathName == _helpStandardization.ProductVersion).ToArray(),
                        BookData = fullDump.BookData.Where(book => localBookList.LocalBookIDs.Contains(book.NodeId)).ToArray()
                    };

                    // A virtual book stays when some kept book has an assignment of type
                    // virtualbook, in any case, that targets it.
                    filteredDump.VirtualBookData = fullDump.VirtualBookData.Where(virtualBook =>
                        filteredDump.BookData.Any(book => book.AssignedTo.Any(assignment =>
                            assignment.Type.ToLowerInvariant() == "virtualbook" &&
                            assignment.Target.NodeId == virtualBook.NodeId))).ToArray();

                    // Groups referenced directly by kept virtual books, looked up in the full
                    // dump. IDs with no group drop out as null, and duplicates collapse to the
                    // first one, keyed by node ID.
                    var referencedGroups = filteredDump.VirtualBookData.SelectMany(vbook =>
                            vbook.AssignedTo.Where(assignment => assignment.Type.ToLowerInvariant() == "group").Select(
                                assignment => fullDump.GroupData.FirstOrDefault(group => group.NodeId == assignment.Target.NodeId)))
                        .Where(group => group != null).GroupBy(group => group.NodeId).Select(group => group.First())
                        .ToDictionary(key => key.NodeId, value => value);

                    // Worklist walk over group-type assignments: each collected group pulls in the
                    // groups it points to that are not yet keys, until nothing new appears.
                    // Example: if virtual book V points to group A, A to B and B back to A, the
                    // walk collects A, then B, and stops because A is already present.
                    var workingSet = referencedGroups.Select(pair => pair.Value).ToList();
                    while (workingSet.Count > 0)
                    {
                        var work = workingSet.First();
                        workingSet.Remove(work);
                        // subGroups is a deferred query, so AddRange and the foreach below each
                        // run it again. In the foreach, the ContainsKey filter sees groups added
                        // in earlier iterations, so a group listed twice in one AssignedTo enters
                        // the dictionary once. The worklist may hold it twice, but its second
                        // visit finds its targets already collected.
                        var subGroups = work.AssignedTo.Where(assignment =>
                                assignment.Type.ToLowerInvariant() == "group").Select(assignment => assignment.Target.NodeId)
                            .Where(id => !referencedGroups.ContainsKey(id)).Select(id => fullDump.GroupData.FirstOrDefault(group => group.NodeId == id))
                            .Where(group => group != null);
                        workingSet.AddRange(subGroups);
                        foreach (var subGroup in subGroups)
                        {
                            referencedGroups.Add(subGroup.NodeId, subGroup);
                        }
                    }

                    filteredDump.GroupData = referencedGroups.Select(pair => pair.Value).ToArray();

                    // The filtered dump replaces the local dump as a whole.
                    File.WriteAllText(databaseDumpFile, JsonConvert.SerializeObject(filteredDump));

                    //update collection book data
                    _helpStandardization.CollectionBookData = _helpStandardization.GetCollectionBookData() ?? filteredDump.BookData;

                    isCoreDumpCreated = true;
                }

                if (isCoreDumpCreated)
                {
                    // Languages of the books actually on disk; only these get index dumps.
                    var updateIndices = getOfflineAvailableBookLanguages(baseUri);

                    foreach (var language in updateIndices)
                    {
                        localBookList.HelpLanguage = language;
                        // One index file per language, named after the language with a .json
                        // extension under IndicesDump.
                        var indicesDumpFile = Path.Combine(baseUri.LocalPath, _helpStandardization.IndicesDump, $"{language}.json");
                        Directory.CreateDirectory(Path.GetDirectoryName(indicesDumpFile));
                        if (sourceDir == null)
                        {
                            HttpContent contentPost =
                        new StringContent(JsonConvert.SerializeObject(localBookList), Encoding.UTF8, "application/json");

                            // Online: same body as the collection request but with HelpLanguage
                            // set to this language. On a failed status the earlier index file for
                            // the language stays.
                            HttpResponseMessage response = await _helpStandardization.Client.PostAsync(
                                new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}indices"),
                                contentPost).ConfigureAwait(false);

                            if (response != null && response.IsSuccessStatusCode)
                            {
                                _helpStandardization.Logger.Info($"Received response: {response.StatusCode}");
                                _helpStandardization.Logger.Info("Starting receive data");

                                var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                                _helpStandardization.Logger.Info($"Update indices {baseUri.LocalPath}");
                                File.WriteAllText(indicesDumpFile, responseData);
                            }
                        }
                        else
                        {
                            // Offline: keeps index entries assigned to at least one local book.
                            // Here the type test compares "book" case-sensitively, unlike the
                            // lower-cased virtualbook test above.
                            var filteredDump =
                                JsonConvert.DeserializeObject<IndexStructure[]>(
                                    File.ReadAllText(Path.Combine(sourceDir.LocalPath, _helpStandardization.IndicesDump,
                                        $"{language}.json"))).Where(index =>
                                    localBookList.LocalBookIDs.Any(bookId => index.AssignedTo.Any(assignment =>
                                        assignment.Type == "book" && assignment.Target.NodeId == bookId))).ToArray();

                            File.WriteAllText(indicesDumpFile, JsonConvert.SerializeObject(filteredDump));
                        }
                    }


                    // Languages offered by any virtual book in the collection data but with no
                    // local book lose their index files. Null virtual book data makes the whole
                    // chain null and gives an empty set.
                    var vBooks = _helpStandardization.GetCollectionVirtualBookData()?.SelectMany(vbook => vbook.Data.AvailableLanguages).Distinct()
                        .Except(updateIndices) ?? Enumerable.Empty<string>();
                    foreach (var removedLanguage in vBooks)
                    {
                        var indexFile = Path.Combine(baseUri.LocalPath, _helpStandardization.IndicesDump,
                            $"{removedLanguage}.json");
                        if (File.Exists(indexFile))
                        {
                            File.Delete(indexFile);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("UpdateLocalDatabaseDump: " + e.Message);
            }

            _helpStandardization.Logger.Info("Leaving method UpdateLocalDatabaseDump()");
        }

        /// <summary>
        /// Book IDs are the names, without extension, of the .zip and .pdf files (extension in any
        /// case) directly in the books folder. Each is resolved to its language through the
        /// collection book data. IDs with no catalogue entry or no language are skipped, and the
        /// set drops duplicates.
        /// </summary>
        private HashSet<string> getOfflineAvailableBookLanguages(Uri baseUri)
        {
            var result = new HashSet<string>();
            // CreateDirectory returns the folder, creating it first if missing, so a fresh base
            // folder gives an empty set rather than an exception.
            foreach (var bookId in Directory.CreateDirectory(Path.Combine(baseUri.LocalPath, "books")).GetFiles("*", SearchOption.TopDirectoryOnly).Where(book => book.Extension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase) || book.Extension.Equals(".pdf", StringComparison.InvariantCultureIgnoreCase)).Select(file => Path.GetFileNameWithoutExtension(file.Name)))
            {
                var language = _helpStandardization.GetCollectionBookData().FirstOrDefault(book => book.NodeId == bookId)?.Data?.Language;
                if (language != null)
                {
                    result.Add(language);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the local database dump while holding the shared lock flag. The finally releases
        /// the flag even when the file is missing or not valid JSON; in that case the exception
        /// goes to the caller.
        /// </summary>
        private AllCollectionsStructure readLocalDump()
        {
            AllCollectionsStructure result = null;
            try
            {
                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);
                result = JsonConvert.DeserializeObject<AllCollectionsStructure>(
                    File.ReadAllText(Path.Combine(_helpStandardization.BaseFileUri.LocalPath, _helpStandardization.DatabaseDump)));
            }
            finally
            {
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }

            return result;
        }

        /// <summary>
        /// Walks product, version, virtual books, books. It finds the product by display path name
        /// (case-insensitive, current culture), then the version of that name assigned to the
        /// product, then the virtual books assigned to that version. Last it takes the books of the
        /// given language assigned to one of them. Returns node IDs. An unknown product gives an
        /// empty list, and any exception is logged and also gives an empty list.
        /// </summary>
        private List<string> GetHelpBooksPerLanguage(string language, Uri sourceDir = null)
        {
            var books = new List<string>();
            try
            {
                var productId = _helpStandardization.GetCollectionProductData(sourceDir)
                    .FirstOrDefault(product => string.Equals(product.Data.DisplayName.PathName, _helpStandardization.Product,
                        StringComparison.CurrentCultureIgnoreCase))?.NodeId;
                if (string.IsNullOrEmpty(productId))
                {
                    return books;
                }

                var productVersionId = _helpStandardization.GetCollectionProductVersionData(sourceDir)
                    .Where(productVersion => string.Equals(productVersion.Data.DisplayName.PathName,
                        _helpStandardization.ProductVersion, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault(
                        productVersion => productVersion.AssignedTo.Any(assignment =>
                            string.Equals(assignment.Type, "Product", StringComparison.CurrentCultureIgnoreCase) &&
                            assignment.Target.NodeId == productId)).NodeId;


                if (string.IsNullOrEmpty(productVersionId))
                {
                    return books;
                }

                var virtualBooks = _helpStandardization.GetCollectionVirtualBookData(sourceDir)
                    .Where(vb => vb.AssignedTo.Any(vbAssignment =>
                        string.Equals(vbAssignment.Type, "productVersion", StringComparison.CurrentCultureIgnoreCase) &&
                        vbAssignment.Target.NodeId == productVersionId)).ToArray();

                // A book qualifies through any assignment whose target is a selected virtual book;
                // the assignment type is not checked here. The language is compared as passed: the
                // installers and DeleteLanguageSpecificLocalHelp convert it with
                // GetLanguageCountryId first, while GetInfoAboutInstalledHelp passes a language
                // taken from book data.
                books = _helpStandardization.GetCollectionBookData(sourceDir).Where(book =>
                        book.AssignedTo.Any(bookAssignment => virtualBooks.Any(vb =>
                            vb.NodeId == bookAssignment.Target.NodeId && string.Equals(book.Data.Language,
                                language, StringComparison.CurrentCultureIgnoreCase))))
                    .Select(book => book.NodeId).ToList();
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("HelpBooksPerLanguage: " + e.Message);
            }

            return books;
        }

        /// <summary>
        /// Distinct languages of the installed books, in order of first appearance.
        /// </summary>
        internal List<string> getInstalledHelpLanguages()
        {
            var listOfLanguages = new List<string>();

            foreach (var value in getInstalledHelpMetaData())
            {
                if (!listOfLanguages.Contains(value.Data.Language))
                {
                    listOfLanguages.Add(value.Data.Language);
                }
            }

            return listOfLanguages;
        }

        /// <summary>
        /// A catalogue book from the local dump counts as installed when any file in the books
        /// folder begins with its node ID, whatever the extension. Throws when the local dump
        /// cannot be read.
        /// </summary>
        internal List<BookStructure> getInstalledHelpMetaData()
        {
            var listOfInstalledHelp = new List<BookStructure>();

            var books = readLocalDump().BookData;
            foreach (var book in books)
            {
                if (Directory.CreateDirectory(Path.Combine(_helpStandardization.BaseFileUri.LocalPath, "books"))
                    .GetFiles(book.NodeId + "*").Count() > 0)
                    listOfInstalledHelp.Add(book);
            }

            return listOfInstalledHelp;
        }

        /// <summary>
        /// For each language of installed books, compares the installed node IDs with the catalogue
        /// list from GetHelpBooksPerLanguage. Example: the catalogue has 5 German books and 3 are
        /// on disk, so InstallationStatus is false with 3 of 5. A language whose catalogue lookup
        /// returns nothing reports 0 of 0, and equal counts make that true.
        /// </summary>
        internal List<HelpLanguageInstallState> GetInfoAboutInstalledHelp(Uri sourceDir = null)
        {
            var listOfInstalledHelp = new List<HelpLanguageInstallState>();

            var localBookList = getInstalledHelpMetaData().ToList();
            var listOfLanguages = localBookList.Select(book => book.Data.Language).Distinct().ToList();

            foreach (var lan in listOfLanguages)
            {
                var helpBooksInGivenLanguage = GetHelpBooksPerLanguage(lan, sourceDir);
                var installedHelpBooks = localBookList.Select(book => book.NodeId).ToList()
                    .Intersect(helpBooksInGivenLanguage).ToList();

                var helpState = new HelpLanguageInstallState
                {
                    Language = lan,
                    InstallationStatus = helpBooksInGivenLanguage.Count == installedHelpBooks.Count,
                    InstalledHelpBooks = installedHelpBooks,
                    TotalHelpBooks = helpBooksInGivenLanguage.Count,
                    InstalledHelpBooksCount = installedHelpBooks.Count
                };
                listOfInstalledHelp.Add(helpState);
            }

            return listOfInstalledHelp;
        }

        /// <summary>
        /// Posts product, version, language and book name to the indices endpoint and returns the
        /// data.indexKey of each returned object. The status code is not checked. A null response
        /// gives null, and any failure (a body that is not a JSON array, a missing key) is logged
        /// as fatal and also gives null.
        /// </summary>
        internal async Task<List<string>> GetIndexEntriesPerBook(string language, string bookName)
        {
            List<string> indexEntries = null;
            var bookInfo = new
            {
                Product = _helpStandardization.Product,
                Version = _helpStandardization.ProductVersion,
                Language = language,
                BookName = bookName
            };

            try
            {
                HttpContent content = new StringContent(JsonConvert.SerializeObject(bookInfo), Encoding.UTF8,
                    "application/json");

                HttpResponseMessage response = await _helpStandardization.Client.PostAsync(
                    new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}indices"),
                    content).ConfigureAwait(false);

                if (response != null)
                {
                    var indexObject = JsonConvert.DeserializeObject<List<JObject>>(
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    indexEntries = indexObject.Select(indexEntry => indexEntry["data"]["indexKey"].ToString())
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Fatal("Error in GetIndexEntriesPerBook: " + ex.Message);
            }

            return indexEntries;
        }

        /// <summary>
        /// Expected download size, chosen from four cases by whether language and helpBookList are
        /// given: neither (whole product version), only language, only books, or both. Online, each
        /// case is one service call parsed by ParseHelpSize. With sourceDir, the SizeCompressed
        /// values of matching books in the source dump are summed. Errors are logged and return
        /// what was summed so far, or 0.
        /// </summary>
        internal async Task<double> GetHelpSize(string language = null, List<string> helpBookList = null, Uri sourceDir = null)
        {
            double expectedHelpSize = 0;
            try
            {
                AllCollectionsStructure allCollectionsStructure = null;
                ProductVersionStructure productVersionStructure = null;
                VirtualBookStructure[] vBooks = null;
                BookStructure[] books = null;
                // Offline pre-selection: books assigned (type virtualbook) to any virtual book
                // assigned (type productversion) to the version of the configured name, matched by
                // name alone. Each case below narrows this set further.
                if (sourceDir != null)
                {
                    allCollectionsStructure =
                        JsonConvert.DeserializeObject<AllCollectionsStructure>(
                            File.ReadAllText(Path.Combine(sourceDir.LocalPath, _helpStandardization.DatabaseDump)));
                    var productStructure = allCollectionsStructure.ProductData.FirstOrDefault(product =>
                        product.Data.DisplayName.PathName == _helpStandardization.Product);
                    productVersionStructure = allCollectionsStructure.ProductVersionData.FirstOrDefault(productVersion =>
                        productVersion.Data.DisplayName.PathName == _helpStandardization.ProductVersion);
                    vBooks = allCollectionsStructure.VirtualBookData.Where(vBook => vBook.AssignedTo.Any(AssignedTo =>
                        AssignedTo.Type.ToLowerInvariant() == "productversion" &&
                        AssignedTo.Target.NodeId == productVersionStructure.NodeId)).ToArray();
                    books = allCollectionsStructure.BookData.Where(book => vBooks.Any(vBook =>
                        book.AssignedTo.Any(assignment =>
                            assignment.Type.ToLowerInvariant() == "virtualbook" &&
                            assignment.Target.NodeId == vBook.NodeId))).ToArray();
                }

                // Size of all helpbooks in given language
                if (string.IsNullOrEmpty(language) && (helpBookList == null || helpBookList.Count == 0))
                {
                    if (sourceDir == null)
                    {
                        var getHelpSizeAllHelpBooks = await _helpStandardization.Client.GetAsync(new Uri(
                                _helpStandardization.ContentDeliveryServiceUrl +
                                       "productSize?product=" + _helpStandardization.Product +
                                       "&version=" + _helpStandardization.ProductVersion)).ConfigureAwait(false);

                        if (getHelpSizeAllHelpBooks != null)
                        {
                            var responseData = await getHelpSizeAllHelpBooks.Content.ReadAsStringAsync().ConfigureAwait(false);
                            expectedHelpSize = ParseHelpSize(responseData);
                        }
                    }
                    else
                    {
                        foreach (var book in books)
                        {
                            // double.Parse follows the current culture; example: sizes "1200" and
                            // "800" sum to 2000.
                            expectedHelpSize += double.Parse(book.Data.SizeCompressed);
                        }
                    }
                }

                // Size selected helpbooks in given language
                else if (!string.IsNullOrEmpty(language) && (helpBookList == null || helpBookList.Count == 0))
                {
                    if (sourceDir == null)
                    {
                        var getHelpSizeAllHelpBooksLanguageSpecific = await _helpStandardization.Client.GetAsync(new Uri(
                                           $"{_helpStandardization.ContentDeliveryServiceUrl}" +
                                           "productSize?product=" + _helpStandardization.Product +
                                           "&version=" + _helpStandardization.ProductVersion +
                                           "&lang=" + CommonFunctions.GetLanguageCountryId(language))).ConfigureAwait(false);

                        if (getHelpSizeAllHelpBooksLanguageSpecific != null)
                        {
                            var responseData = await getHelpSizeAllHelpBooksLanguageSpecific.Content.ReadAsStringAsync().ConfigureAwait(false);
                            expectedHelpSize = ParseHelpSize(responseData);
                        }
                    }
                    else
                    {
                        // Book languages are compared with the language-country ID derived from
                        // the argument, as in the online lang query.
                        books = books
                            .Where(book => book.Data.Language == CommonFunctions.GetLanguageCountryId(language)).ToArray();
                        foreach (var book in books)
                        {
                            expectedHelpSize += double.Parse(book.Data.SizeCompressed);
                        }
                    }
                }

                else if (string.IsNullOrEmpty(language) && helpBookList?.Count > 0)
                {
                    if (sourceDir == null)
                    {
                        // Book names go as a JSON array in the body; offline, the same names are
                        // matched against the books' display path names.
                        HttpContent helpBookContent = new StringContent(JsonConvert.SerializeObject(helpBookList),
                            Encoding.UTF8, "application/json");

                        var getHelpSizeSelectHelpBooks =
                            await _helpStandardization.Client.PostAsync(new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}" +
                                "getBookSize?product=" + _helpStandardization.Product +
                                "&version=" + _helpStandardization.ProductVersion), helpBookContent).ConfigureAwait(false);

                        if (getHelpSizeSelectHelpBooks != null)
                        {
                            var responseData = await getHelpSizeSelectHelpBooks.Content.ReadAsStringAsync().ConfigureAwait(false);
                            expectedHelpSize = ParseHelpSize(responseData);
                        }
                    }
                    else
                    {
                        books = books
                            .Where(book => helpBookList.Contains(book.Data.DisplayName.PathName)).ToArray();
                        foreach (var book in books)
                        {
                            expectedHelpSize += double.Parse(book.Data.SizeCompressed);
                        }
                    }
                }

                else
                {
                    // The remaining case: a language and a non-empty book list are both given.
                    if (sourceDir == null)
                    {
                        HttpContent helpBookContent = new StringContent(JsonConvert.SerializeObject(helpBookList),
                            Encoding.UTF8, "application/json");
                        var getHelpSizeSelectHelpBooksInGivenLanguage = await _helpStandardization.Client.PostAsync(new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}" +
                                "getBookSize?product=" + _helpStandardization.Product +
                                "&version=" + _helpStandardization.ProductVersion + "&lang=" +
                                CommonFunctions.GetLanguageCountryId(language)), helpBookContent).ConfigureAwait(false);
                        if (getHelpSizeSelectHelpBooksInGivenLanguage != null)
                        {
                            var responseData = await getHelpSizeSelectHelpBooksInGivenLanguage.Content
                                .ReadAsStringAsync().ConfigureAwait(false);
                            expectedHelpSize = ParseHelpSize(responseData);
                        }
                    }
                    else
                    {
                        books = books
                            .Where(book => helpBookList.Contains(book.Data.DisplayName.PathName) && book.Data.Language == CommonFunctions.GetLanguageCountryId(language)).ToArray();
                        foreach (var book in books)
                        {
                            expectedHelpSize += double.Parse(book.Data.SizeCompressed);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Fatal("Error in GetHelpSize: " + ex.Message);
            }

            return expectedHelpSize;
        }

        /// <summary>
        /// Expects an object whose SizeCompressed is a numeric string. Null JSON, a missing value
        /// or a non-numeric one each log an error and give 0.
        /// </summary>
        private double ParseHelpSize(string responseDataJson)
        {
            double deserializeHelpSize = 0;

            try
            {
                var helpBookSizeRequest = JsonConvert.DeserializeObject<HelpBookSizeRequest>(responseDataJson);
                if (helpBookSizeRequest != null)
                {
                    deserializeHelpSize = double.Parse(helpBookSizeRequest?.SizeCompressed);
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Error("Error JsonConvert.DeserializeObject: " + ex.Message);
            }

            return deserializeHelpSize;
        }

        /// <summary>
        /// Online: the list the service returns. Offline: the union of AvailableLanguages over the
        /// virtual books assigned to the version, in first-seen order. A failed read is logged and
        /// returns what was collected.
        /// </summary>
        internal async Task<List<string>> GetListOfHelpLanguages(Uri sourceDir = null)
        {
            var availableHelpLanguages = new List<string>();

            try
            {
                if (sourceDir == null)
                {
                    // The HTTP status is not checked. An error body that fails to deserialize
                    // throws into the catch; one that deserializes without languages adds nothing.
                    var getAvailableHelpLanguagesRequest = await _helpStandardization.Client.GetAsync(new Uri(
                            _helpStandardization.ContentDeliveryServiceUrl +
                            "getAvailableHelpLanguages?product=" + _helpStandardization.Product +
                            "&version=" + _helpStandardization.ProductVersion)).ConfigureAwait(false);

                    var responseData = await getAvailableHelpLanguagesRequest.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var languages = JsonConvert.DeserializeObject<AvailableLanguages>(responseData)?.Languages;
                    if (languages != null)
                    {
                        availableHelpLanguages.AddRange(languages);
                    }
                }
                else
                {
                    var allCollectionsStructure =
                        JsonConvert.DeserializeObject<AllCollectionsStructure>(
                            File.ReadAllText(Path.Combine(sourceDir.LocalPath, _helpStandardization.DatabaseDump)));
                    var productStructure = allCollectionsStructure.ProductData.FirstOrDefault(product =>
                        product.Data.DisplayName.PathName == _helpStandardization.Product);
                    var productVersionStructure = allCollectionsStructure.ProductVersionData.FirstOrDefault(
                        productVersion =>
                            productVersion.Data.DisplayName.PathName == _helpStandardization.ProductVersion);

                    foreach (var vBook in allCollectionsStructure.VirtualBookData.Where(vBook =>
                                 vBook.AssignedTo.Any(AssignedTo =>
                                     AssignedTo.Type.ToLowerInvariant() == "productversion" &&
                                     AssignedTo.Target.NodeId == productVersionStructure.NodeId)).ToArray())
                    {
                        foreach (string language in vBook.Data.AvailableLanguages)
                        {
                            if (!availableHelpLanguages.Contains(language))
                            {
                                availableHelpLanguages.Add(language);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Fatal("Error in GetListOfHelpLanguages: " + ex.Message);
            }

            return availableHelpLanguages;
        }

        /// <summary>
        /// Fills the five collection arrays from the first source that applies. The service is used
        /// only when sourceDir is null and the backend answers; otherwise the sourceDir dump is
        /// used. If neither yields data, the local dump under baseUri is read. An exception in any
        /// step is logged and leaves the arrays as they were.
        /// </summary>
        internal async Task UpdateAllCollectionsData(Uri baseUri, Uri sourceDir = null)
        {
            _helpStandardization.Logger.Info("Accessing method UpdateAllCollectionsData()");
            try
            {
                AllCollectionsStructure allCollectionsJson = null;
                // A failed status from the service logs an error and falls through to the local
                // dump below.
                if (sourceDir == null && CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
                {
                    var getAllCollections = await _helpStandardization.Client
                        .GetAsync(new Uri(_helpStandardization.ContentDeliveryServiceUrl + "allCollections")).ConfigureAwait(false);
                    if (getAllCollections == null || !getAllCollections.IsSuccessStatusCode)
                    {
                        _helpStandardization.Logger.Error("UpdateAllCollectionsData: Failed to receive response from backend service!");
                    }
                    else
                    {
                        var responseData =
                            await getAllCollections.Content.ReadAsStringAsync().ConfigureAwait(false);

                        allCollectionsJson = JsonConvert.DeserializeObject<AllCollectionsStructure>(responseData);
                    }
                }
                else if (sourceDir != null)
                {
                    // With a source folder its dump is used without asking the backend.
                    var data = File.ReadAllText(Path.Combine(sourceDir.LocalPath, _helpStandardization.DatabaseDump));
                    allCollectionsJson = JsonConvert.DeserializeObject<AllCollectionsStructure>(data);
                }

                // Fallback read of the local dump under the shared lock flag. When reached from an
                // operation's finally block, the caller still holds that flag at this point.
                if (allCollectionsJson == null)
                {
                    try
                    {
                        CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);
                        allCollectionsJson = JsonConvert.DeserializeObject<AllCollectionsStructure>(
                            File.ReadAllText(Path.Combine(baseUri.LocalPath, _helpStandardization.DatabaseDump)));
                    }
                    finally
                    {
                        CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
                    }
                }

                // Null-conditional copies: a dump that deserializes to null sets all five arrays
                // to null together.
                _helpStandardization.CollectionProductData = allCollectionsJson?.ProductData;
                _helpStandardization.CollectionProductVersionData = allCollectionsJson?.ProductVersionData;
                _helpStandardization.CollectionGroupData = allCollectionsJson?.GroupData;
                _helpStandardization.CollectionVirtualBookData = allCollectionsJson?.VirtualBookData;
                _helpStandardization.CollectionBookData = allCollectionsJson?.BookData;
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("UpdateAllCollectionsData: " + e.Message);
            }

            _helpStandardization.Logger.Info("Leaving method UpdateAllCollectionsData()");
        }

        /// <summary>
        /// Refreshes the frontend archive in baseUri, preferring the service even when sourceDir is
        /// given. The local file's last write time goes out as If-Modified-Since, so a 304 skips
        /// the download. For a file source DownloadZipFile ignores the date and copies only when
        /// the local file is missing. Failures are logged, not thrown.
        /// </summary>
        internal async Task UpdateFrontend(Uri baseUri, Uri sourceDir = null)
        {
            try
            {
                DateTime? clientModifiedSince = null;

                if (File.Exists(Path.Combine(baseUri.LocalPath, _helpStandardization.Frontend)))
                {
                    clientModifiedSince = File.GetLastWriteTimeUtc(Path.Combine(baseUri.LocalPath, _helpStandardization.Frontend));
                }

                if (CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
                {
                    await DownloadZipFile(
                            new Uri(_helpStandardization.ContentDeliveryServiceUrl + "downloadFrontend"),
                            baseUri, CommonFunctions.SourceType.Frontend, _helpStandardization.Frontend, clientModifiedSince)
                        .ConfigureAwait(false);
                }
                else if (sourceDir != null)
                {
                    await DownloadZipFile(
                            new Uri(Path.Combine(sourceDir.LocalPath, _helpStandardization.Frontend)),
                            baseUri, CommonFunctions.SourceType.Frontend, _helpStandardization.Frontend, clientModifiedSince)
                        .ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("UpdateLocalResources (DownloadZipFile): " + e.Message);
            }
        }

        /// <summary>
        /// Both steps run only when sourceDir is set or the backend answers. The dump is written
        /// before UpdateAllCollectionsData, so its local-dump fallback reads the fresh file.
        /// </summary>
        internal async Task UpdateLocalResources(Uri baseUri, Uri sourceDir = null)
        {
            if (sourceDir != null || CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
            {
                await downloadCustomDump(baseUri, sourceDir).ConfigureAwait(false);
                await UpdateAllCollectionsData(baseUri, sourceDir).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes the whole base folder, with all books, dumps and the frontend, while holding the
        /// lock flag, and reports 0 then 100 percent. Errors are logged and rethrown, and the flag
        /// is released in finally.
        /// </summary>
        internal void DeleteLocalHelp()
        {
            try
            {
                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);

                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Deletion);
                _helpStandardization.ProgressInPercentChanged(0);

                // Checked first because Directory.Delete throws for a missing folder.
                if (Directory.Exists(_helpStandardization.BaseFileUri.LocalPath))
                {
                    Directory.Delete(_helpStandardization.BaseFileUri.LocalPath, true);
                }

                _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("Error in DeleteLocalHelp: " + e.Message);
                throw;
            }
            finally
            {
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        /// Deletes the named books of one language one at a time and needs the backend to answer.
        /// With an empty language nothing is deleted, though the total count has already been
        /// reported. DeleteHelpBook(language, name) passes multipleDeletion false, so each book
        /// triggers its own resource refresh, and the finally refreshes once more.
        /// </summary>
        internal void DeleteLocalHelp(string language, List<string> helpBookList)
        {
            try
            {
                if (!CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
                {
                    throw new Exception("Delete only allowed while online");
                }

                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);

                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Deletion);
                _helpStandardization.ProgressInPercentChanged(0);
                _helpStandardization.TotalBookCountChanged(helpBookList.Count);

                // Cleared after the lock and progress reset, so a stop requested before this point
                // has no effect on this run.
                _stopProgressAsap = false;

                // Delete selected helpbooks resources in given language from disk
                if (!string.IsNullOrEmpty(language))
                {
                    _helpStandardization.CurrentLanguageChanged(language);

                    var progressedBookCount = 0;
                    foreach (var helpbook in helpBookList)
                    {
                        if (_stopProgressAsap)
                        {
                            break;
                        }
                        progressedBookCount++;
                        _helpStandardization.ProgressedHelpBookStatusNameChanged(helpbook);
                        _helpStandardization.ProgressedHelpBookStatusSuccessfullyProgressedChanged(false);
                        _helpStandardization.CurrentBookNumberChanged(progressedBookCount);
                        DeleteHelpBook(language, helpbook);
                        // Percent after each book: with 4 books, 25, 50, 75, 100.
                        _helpStandardization.ProgressInPercentChanged(Math.Round((OneHundredPercent / (double)helpBookList.Count) * progressedBookCount, TwoDigits));
                        _helpStandardization.ProgressedHelpBookStatusSuccessfullyProgressedChanged(true);

                    }

                    if (!_stopProgressAsap)
                    {
                        _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
                    }
                    else
                    {
                        // A stop becomes a TaskCanceledException, which the catch logs and
                        // rethrows.
                        throw new TaskCanceledException();
                    }
                }
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("Error in DeleteLocalHelp: " + e.Message);
                throw;
            }
            finally
            {
                // Runs the async refresh on the thread pool and blocks until it ends, before the
                // lock flag is released. This also runs when the online check threw.
                Task.Run(async () => await UpdateLocalResources(_helpStandardization.BaseFileUri)
                    .ConfigureAwait(false)).Wait();
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        /// Deletes every catalogue book of each listed language. All book lists are gathered first
        /// so the total is known. Books are deleted with multipleDeletion true, which leaves a
        /// single refresh in finally.
        /// </summary>
        internal void DeleteLanguageSpecificLocalHelp(List<string> languageList)
        {
            try
            {
                if (!CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
                {
                    throw new Exception("Delete only allowed while online");
                }

                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);

                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Deletion);
                _helpStandardization.ProgressInPercentChanged(0);
                _stopProgressAsap = false;

                // Keyed by the language as given; the lookup converts it to the language-country
                // ID.
                var helpBooksInGivenLanguage = new Dictionary<string, List<string>>();
                foreach (var lang in languageList)
                {
                    helpBooksInGivenLanguage[lang] =
                        GetHelpBooksPerLanguage(CommonFunctions.GetLanguageCountryId(lang));
                }

                // Total over all languages, so one percent scale covers the whole run.
                var totalBooks = helpBooksInGivenLanguage.SelectMany(lang => lang.Value).Count();
                var deletedBooksCount = 0;
                foreach (var lang in languageList)
                {
                    if (_stopProgressAsap)
                    {
                        break;
                    }
                    _helpStandardization.CurrentLanguageChanged(lang);

                    foreach (var book in helpBooksInGivenLanguage[lang])
                    {
                        // Percent is reported before each deletion from the count already done: 4
                        // books give 0, 25, 50, 75, then 100 after the loop. The counter moves
                        // before the stop check, so a stopped book has its percent reported but is
                        // not deleted.
                        _helpStandardization.ProgressInPercentChanged(Math.Round((OneHundredPercent / (double)totalBooks) * deletedBooksCount, TwoDigits));
                        deletedBooksCount++;
                        if (_stopProgressAsap)
                        {
                            break;
                        }
                        DeleteHelpBook(book, true);
                    }
                }

                if (!_stopProgressAsap)
                {
                    _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
                }
                else
                {
                    throw new TaskCanceledException();
                }
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("Error in DeleteLanguageSpecificLocalHelp: " + e.Message);
                throw;
            }
            finally
            {
                Task.Run(async () => await UpdateLocalResources(_helpStandardization.BaseFileUri)
                    .ConfigureAwait(false)).Wait();
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        /// Resolves a display name in a language to a node ID. Empty inputs or an unknown name
        /// return without doing anything.
        /// </summary>
        internal void DeleteHelpBook(string language, string bookName)
        {
            if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(bookName))
            {
                return;
            }

            var bookId = _helpStandardization.BookNameToNodeId(language, bookName);
            if (string.IsNullOrEmpty(bookId))
            {
                return;
            }

            DeleteHelpBook(bookId, false);
        }

        /// <summary>
        /// Deletes the local files of one book according to its catalogue file type and needs the
        /// backend to answer. The book must be in the collection book data, else First throws.
        /// Every exception is logged and rethrown.
        /// </summary>
        internal void DeleteHelpBook(string bookId, bool multipleDeletion)
        {
            if (string.IsNullOrEmpty(bookId))
            {
                return;
            }

            try
            {
                if (!CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
                {
                    throw new Exception("Delete only allowed while online");
                }

                // The catalogue FileType decides how the book is laid out on disk.
                var bookType = _helpStandardization.GetCollectionBookData().First(book => book.NodeId == bookId).Data
                    .FileType;

                var booksDirectory = Path.Combine(_helpStandardization.BaseFileUri.LocalPath, "books");

                switch (bookType)
                {
                    case "pdf":
                        // Every file in books whose name starts with the ID is deleted. The hash
                        // line for the book's .pdf path is removed once per such file; later
                        // removals find nothing left.
                        var helpbookFiles = Directory.CreateDirectory(booksDirectory)
                            .GetFiles().Where(file => file.Name.StartsWith(bookId));
                        if (helpbookFiles.Any())
                        {
                            helpbookFiles.ToList().ForEach(file =>
                            {
                                DeleteHashLineIfExists(Path.Combine("books", $"{bookId}.pdf"));
                                file.Delete();
                            } // Delete pdf-book
                            );
                        }
                        else
                            _helpStandardization.Logger.Warn("DeleteHelpBook - Failed to delete local help! " + bookId + " does not exist!");

                        break;

                    case "fmHelp":
                        // Books of this type are stored as the single archive named after the node
                        // ID with a .zip extension in the books folder.
                        var helpBookFolderPath = Path.Combine(booksDirectory, $"{bookId}.zip");
                        if (File.Exists(helpBookFolderPath))
                        {
                            _helpStandardization.Logger.Info("DeleteHelpBook - Delete local help book folder " + helpBookFolderPath);

                            DeleteHashLineIfExists(Path.Combine("books", $"{bookId}.zip"));
                            File.Delete(helpBookFolderPath);
                        }
                        else
                            _helpStandardization.Logger.Warn("DeleteHelpBook - Failed to delete local help! " +
                                                             helpBookFolderPath + " does not exist!");
                        break;
                    // Other file types delete nothing; with multipleDeletion false the refresh
                    // below still runs.
                    default:
                        _helpStandardization.Logger.Error($"Unknown filetype {bookType} for bookid {bookId}. Do nothing.");
                        break;
                }

                // Batch callers pass true and refresh once themselves.
                if (multipleDeletion)
                {
                    return;
                }

                // Blocks on the refresh in the same way as DeleteLocalHelp.
                Task.Run(async () => await UpdateLocalResources(_helpStandardization.BaseFileUri)
                    .ConfigureAwait(false)).Wait();
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("Error in DeleteHelpBook. Failed to delete local help: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Deletes the local books that the update data marks as having no successor (empty
        /// NewBookNodeId), using their old node ID. With no update data it goes straight to 100
        /// percent.
        /// </summary>
        internal async Task DeleteObsoleteHelpBooks()
        {
            try
            {
                if (!CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl))
                {
                    throw new Exception("Delete only allowed while online");
                }

                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);

                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Deletion);
                _helpStandardization.ProgressInPercentChanged(0);

                _stopProgressAsap = false;

                // Update data for this product version, based on the local books and the service
                // URL.
                var bookUpdateDataCollection = await CommonFunctions.GetBookUpdateData(_helpStandardization.BaseFileUri,
                    _helpStandardization.ContentDeliveryServiceUrl, _helpStandardization.Product,
                    _helpStandardization.ProductVersion, _helpStandardization.Logger).ConfigureAwait(false);
                // Null or empty data skips the loop.
                if (bookUpdateDataCollection?.Count > 0)
                {
                    var obsoleteBookUpdateDataCollection = new List<BookUpdateData>();
                    foreach (var item in bookUpdateDataCollection)
                    {
                        if (string.IsNullOrEmpty(item.NewBookNodeId))
                        {
                            obsoleteBookUpdateDataCollection.Add(item);
                        }
                    }

                    // The total counts only the obsolete entries.
                    _helpStandardization.TotalBookCountChanged(obsoleteBookUpdateDataCollection.Count);

                    var progressedBookCount = 0;
                    foreach (var item in obsoleteBookUpdateDataCollection)
                    {
                        if (_stopProgressAsap)
                        {
                            break;
                        }
                        progressedBookCount++;
                        _helpStandardization.ProgressedHelpBookStatusSuccessfullyProgressedChanged(false);
                        _helpStandardization.ProgressedHelpBookStatusNameChanged(item.VirtualBookName);
                        _helpStandardization.CurrentBookNumberChanged(progressedBookCount);
                        DeleteHelpBook(item.OldBookNodeId, true);
                        // Percent after each book: 3 obsolete books give 33.33, 66.67, 100.
                        _helpStandardization.ProgressInPercentChanged(Math.Round((OneHundredPercent / (double)obsoleteBookUpdateDataCollection.Count) * progressedBookCount, TwoDigits));
                        _helpStandardization.ProgressedHelpBookStatusSuccessfullyProgressedChanged(true);
                    }
                }

                if (!_stopProgressAsap)
                {
                    _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
                }
                else
                {
                    throw new TaskCanceledException();
                }
            }
            catch (Exception e)
            {
                _helpStandardization.Logger.Error("Error in DeleteOutdatedHelpBooks: " + e.Message);
                throw;
            }
            finally
            {
                // Awaited refresh before the lock flag is released, also after a stop or failure.
                await UpdateLocalResources(_helpStandardization.BaseFileUri).ConfigureAwait(false);
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        /// Raised by the download and status helpers below, always with the shared args objects.
        /// </summary>
        internal event EventHandler<DownloadProgressEventArgs> DownloadProgressEventHandler;
        internal event EventHandler<DownloadFinishedEventArgs> DownloadFinishedEventHandler;

        /// <summary>
        /// Installs every catalogue book of every language the service offers. It first updates the
        /// frontend, then installs each book through InstallHelpBook with multipleInstallation
        /// true, and refreshes once in finally. No sourceDir is passed, so everything comes from
        /// the service.
        /// </summary>
        public async Task CreateFullOfflineHelp(Uri baseUri)
        {
            try
            {
                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);
                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Install);
                _helpStandardization.ProgressInPercentChanged(0);
                _stopProgressAsap = false;

                //First update frontend
                await UpdateFrontend(baseUri);

                // Languages from the service, regardless of what is installed.
                var languages = await GetListOfHelpLanguages().ConfigureAwait(false);

                var booksToDownload = new Dictionary<string, List<string>>();
                foreach (var lang in languages)
                {
                    booksToDownload[lang] =
                        GetHelpBooksPerLanguage(CommonFunctions.GetLanguageCountryId(lang));
                }

                // The frontend counts as one step: 4 books give totalbooks 5, with 20, 40, 60 and
                // 80 percent reported before each book, then 100.
                var totalbooks = booksToDownload.SelectMany(lang => lang.Value).Count() + 1;
                var booksdownloaded = 1;
                foreach (var lang in languages)
                {
                    if (_stopProgressAsap)
                    {
                        break;
                    }
                    _helpStandardization.CurrentLanguageChanged(lang);

                    foreach (var book in booksToDownload[lang])
                    {
                        _helpStandardization.ProgressInPercentChanged(Math.Round((OneHundredPercent / (double)totalbooks) * booksdownloaded, TwoDigits));
                        booksdownloaded++;
                        if (_stopProgressAsap)
                        {
                            break;
                        }

                        // InstallHelpBook logs and swallows download failures, so one failed book
                        // does not end the loop.
                        await InstallHelpBook(book, baseUri, true).ConfigureAwait(false);
                    }
                }

                if (!_stopProgressAsap)
                {
                    _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
                }
                else
                {
                    throw new TaskCanceledException();
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Error("(InstallLanguageSpecificHelp: " + ex.Message + ")");
                throw;
            }
            finally
            {
                await UpdateLocalResources(baseUri)
                    .ConfigureAwait(false);
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        /// Works like CreateFullOfflineHelp for the given languages, with an optional source
        /// folder. The book lists are gathered before the frontend update.
        /// </summary>
        public async Task InstallLanguageSpecificHelp(List<string> languageList, Uri baseUri, Uri sourceDir = null)
        {
            try
            {
                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);
                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Install);
                _helpStandardization.ProgressInPercentChanged(0);
                _stopProgressAsap = false;



                var booksToDownload = new Dictionary<string, List<string>>();
                foreach (var lang in languageList)
                {
                    booksToDownload[lang] = GetHelpBooksPerLanguage(CommonFunctions.GetLanguageCountryId(lang), sourceDir);
                }

                var totalbooks = booksToDownload.SelectMany(lang => lang.Value).Count() + 1;
                var booksdownloaded = 1;

                //First update frontend
                await UpdateFrontend(baseUri, sourceDir);

                foreach (var lang in languageList)
                {
                    if (_stopProgressAsap)
                    {
                        break;
                    }
                    _helpStandardization.CurrentLanguageChanged(lang);
                    foreach (var book in booksToDownload[lang])
                    {
                        _helpStandardization.ProgressInPercentChanged(Math.Round((OneHundredPercent / (double)totalbooks) * booksdownloaded, TwoDigits));
                        booksdownloaded++;
                        if (_stopProgressAsap)
                        {
                            break;
                        }
                        await InstallHelpBook(book, baseUri, true, sourceDir).ConfigureAwait(false);
                    }
                }

                if (!_stopProgressAsap)
                {
                    _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
                }
                else
                {
                    throw new TaskCanceledException();
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Error("(InstallLanguageSpecificHelp: " + ex.Message + ")");
                throw;
            }
            finally
            {
                await UpdateLocalResources(baseUri, sourceDir)
                    .ConfigureAwait(false);
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        /// Installs the named books of one language. Each book's failure is logged and collected,
        /// and the loop goes on. The collected failures leave the method, inside an
        /// AggregateException, only when an outer exception (a stop included) occurs. With no
        /// language, no books, or neither backend nor sourceDir, only the frontend is updated.
        /// </summary>
        internal async Task InstallHelpBooks(string language, List<string> helpBookList, Uri baseUri, Uri sourceDir = null)
        {
            List<Exception> exceptionRaised = new List<Exception>();

            try
            {
                CommonFunctions.LockHelpSources(ref HelpStandardization.IsLocked);
                _helpStandardization.ProgressEventHandlerReset();
                _helpStandardization.ProgressTypeChanged(Install);
                _helpStandardization.ProgressInPercentChanged(0);
                _helpStandardization.CurrentBookNumberChanged(0);
                _stopProgressAsap = false;

                //First update frontend
                await UpdateFrontend(baseUri, sourceDir);

                // The frontend is step one of helpBookList.Count + 1 steps: with 3 books, 25
                // percent here.
                _helpStandardization.ProgressInPercentChanged(Math.Round((OneHundredPercent / (double)(helpBookList.Count + 1)), TwoDigits));
                // Download selected helpbooks
                if (!string.IsNullOrEmpty(language) && helpBookList.Count > 0)
                {
                    // Books are tried only when the backend answers or a source folder is given.
                    if (CommonFunctions.CheckForBackendConnection(_helpStandardization.ContentDeliveryServiceUrl) ||
                        sourceDir != null)
                    {
                        _helpStandardization.CurrentLanguageChanged(language);

                        // Starts at 1 for the frontend step and rises before each book, so with 3
                        // books the percent reaches 50, 75 and 100 as they finish.
                        var progressedBookCount = 1;
                        foreach (var helpbook in helpBookList)
                        {
                            if (_stopProgressAsap)
                            {
                                break;
                            }

                            progressedBookCount++;
                            _helpStandardization.CurrentBookNumberChanged(progressedBookCount);

                            Uri downloadUri;
                            // Online, the service resolves the book by name, language ID, product
                            // and version. Offline, the name is resolved to a node ID in the
                            // source catalogue and the first file in sourceDir/books starting with
                            // it is used; First throws if there is none.
                            if (sourceDir == null)
                                downloadUri = new Uri(_helpStandardization.ContentDeliveryServiceUrl +
                                                      $"downloadBook?bookPackage={helpbook}" +
                                                      $"&lang={CommonFunctions.GetLanguageCountryId(language)}" +
                                                      $"&product={_helpStandardization.Product}" +
                                                      $"&version={_helpStandardization.ProductVersion}");
                            else
                            {
                                var bookId = _helpStandardization.BookNameToNodeId(language, helpbook, sourceDir);
                                downloadUri = new Uri(Directory.CreateDirectory(Path.Combine(sourceDir.LocalPath, "books"))
                                    .GetFiles(bookId + "*").First().FullName);
                            }

                            try
                            {
                                await DownloadZipFile(downloadUri, baseUri, CommonFunctions.SourceType.HelpBook, null, null,
                                    sourceDir).ConfigureAwait(false);
                            }
                            catch (Exception e)
                            {
                                exceptionRaised.Add(e);
                                _helpStandardization.Logger.Error("InstallHelpBooks (DownloadZipFile): " + e.Message);
                            }

                            _helpStandardization.ProgressInPercentChanged(
                                Math.Round((OneHundredPercent / (double)(helpBookList.Count + 1)) * progressedBookCount, TwoDigits));
                        }
                    }
                }

                if (!_stopProgressAsap)
                {
                    _helpStandardization.ProgressInPercentChanged(OneHundredPercent);
                }
                else
                {
                    throw new TaskCanceledException();
                }
            }
            catch (Exception ex)
            {
                _helpStandardization.Logger.Error("Error in InstallHelpBooks: " + ex.Message);
                exceptionRaised.Add(ex);
                // A stop's TaskCanceledException is wrapped here as well.
                throw new AggregateException(exceptionRaised);
            }
            finally
            {
                await UpdateLocalResources(baseUri, sourceDir)
                    .ConfigureAwait(false);
                CommonFunctions.UnlockHelpSources(ref HelpStandardization.IsLocked);
            }
        }

        /// <summary>
        ///     Install one helpbook on local pc.
        /// </summary>
        internal async Task InstallHelpBook(string bookPackageId, Uri baseUri, bool multipleInstallation = false, Uri sourceDir = null)
        {
            // An empty ID does nothing.
            if (!string.IsNullOrEmpty(bookPackageId))
            {
                Uri downloadUri;
                if (sourceDir == null)
                    downloadUri = new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}downloadBook?bookPackageID={bookPackageId}");
                else
                {
                    // First file in the source books folder whose name starts with the ID; with
                    // none, this throws outside the try below.
                    downloadUri = new Uri(Directory.GetFiles(Path.Combine(sourceDir.LocalPath, "books"), bookPackageId + "*").First());
                }

                // Download failures are logged only, so callers see no exception.
                try
                {
                    await DownloadZipFile(downloadUri, baseUri, CommonFunctions.SourceType.HelpBook, null, null, sourceDir).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _helpStandardization.Logger.Error("InstallHelpBook (DownloadZipFile): " + e.Message);
                }

                // Batch installs skip the refresh here; the flag is still reported through the
                // same finished event.
                if (multipleInstallation)
                {
                    LocalResourcesUpdatedChanged(true);
                }
                else
                {
                    await UpdateLocalResources(baseUri, sourceDir)
                        .ConfigureAwait(false);
                    LocalResourcesUpdatedChanged(true);
                }
            }
        }

        /// <summary>
        /// Downloads or copies one archive into baseUri (frontend) or baseUri/books (help books),
        /// writes its hash line, fetches the book's CSH data and reports through the events and the
        /// help book status setters. The early returns for an existing file-source target or an
        /// HTTP 304 report finished without touching the hash file. Any exception sets the
        /// exception flags and is rethrown.
        /// </summary>
        internal async Task DownloadZipFile(Uri requestUri, Uri baseUri,
            CommonFunctions.SourceType sourceType = CommonFunctions.SourceType.HelpBook, string extractionFolder = null,
            DateTime? ifNotModifiedSince = null,
            Uri sourceDir = null)
        {
            var bytesRead = 0;

            try
            {
                _helpStandardization.Logger.Info("Accessing method DownloadZipFile()");

                _helpStandardization.Logger.Info("Connect to content delivery service");
                _helpStandardization.Logger.Info(
                    $"Request is {requestUri}");

                // Help book status is reset for each book; frontend downloads leave it alone.
                if (sourceType == CommonFunctions.SourceType.HelpBook)
                {
                    ResetDownloadFinishedArgs(_downloadFinishedEventArgs);
                    _helpStandardization.ProgressedHelpBookStatusNameChanged(string.Empty);
                    _helpStandardization.ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(0);
                    _helpStandardization.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(false);
                    _helpStandardization.ProgressedHelpBookStatusSuccessfullyProgressedChanged(false);
                    _helpStandardization.ProgressedHelpBookStatusExceptionCaughtDuringDownloadChanged(null);
                }

                long contentLength = 0;
                var fileName = extractionFolder;
                var zipFileLongPath = "";
                var destinationPath = baseUri.LocalPath;

                if (sourceType == CommonFunctions.SourceType.HelpBook)
                {
                    // Help books go into a books subfolder; frontend archives land directly in
                    // baseUri.
                    destinationPath = Path.Combine(destinationPath, "books");
                }

                Directory.CreateDirectory(destinationPath);

                Stream dataStream;
                if (requestUri.IsFile)
                {
                    // File source: the target name is extractionFolder if given, else the source
                    // file name.
                    fileName = extractionFolder ?? Path.GetFileName(requestUri.AbsolutePath);
                    zipFileLongPath = Path.Combine(destinationPath, fileName);
                    // An existing target counts as current and nothing is copied; file sources get
                    // no date comparison.
                    if (File.Exists(zipFileLongPath))
                    {
                        DownloadFinishedChanged(true);
                        ProcessFinishedChanged(true);
                        return;
                    }

                    // Progress for a file source is measured against the source file's length.
                    contentLength = new FileInfo(requestUri.LocalPath).Length;
                    dataStream = File.OpenRead(requestUri.LocalPath);
                }
                else
                {
                    var request = new HttpRequestMessage
                    {
                        Method = HttpMethod.Get,
                        RequestUri = requestUri
                    };
                    if (ifNotModifiedSince != null)
                    {
                        // Sends the local file's date so the service can answer 304.
                        request.Headers.IfModifiedSince = ifNotModifiedSince;
                    }

                    var response =
                        await _helpStandardization.Client.SendAsync(request).ConfigureAwait(false);

                    // A 304 is treated as a completed download: both finished flags are raised and
                    // no file or hash line is written.
                    if (response?.StatusCode == HttpStatusCode.NotModified)
                    {
                        DownloadFinishedChanged(true);
                        ProcessFinishedChanged(true);
                        return;
                    }
                    else if (response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        // Any status other than 200, other 2xx codes included, fails the download.
                        throw new HttpRequestException(
                            $"Failed to receive response from backend service with status {response?.StatusCode}");
                    }

                    // Path.GetFileName keeps only the last segment of the Content-Disposition
                    // name, so the file lands directly in the destination folder. The check below
                    // rejects names that are empty, "." or "..".
                    fileName = extractionFolder ?? Path.GetFileName(response.Content.Headers.ContentDisposition?.FileName);

                    if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                    {
                        _helpStandardization.Logger.Error(
                            $"InstallOrUpdateHelpBook: Request was {requestUri}:");
                        throw new MessageHeaderException("FileName is not available in the response header!");
                    }

                    // Without a Content-Length header, contentLength stays 0.
                    if (response.Content.Headers.ContentLength.HasValue)
                    {
                        contentLength = response.Content.Headers.ContentLength.Value;
                    }

                    _helpStandardization.Logger.Info($"Received response: {response.StatusCode}");

                    zipFileLongPath = Path.Combine(destinationPath, fileName);
                    _helpStandardization.Logger.Info("Create local file: " + zipFileLongPath);

                    dataStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                }

                try
                {
                    if (sourceType == CommonFunctions.SourceType.HelpBook)
                    {
                        // Status name from the node ID in the file name; a failed lookup is
                        // ignored so it cannot stop the download.
                        _helpStandardization.ProgressedHelpBookStatusNameChanged(_helpStandardization.NodeIdToBookName(Path.GetFileNameWithoutExtension(fileName)));
                    }
                }
                catch
                {
                    // ignored
                }

                long bytesSum = 0;

                // FileMode.Create truncates any earlier file of the same name.
                using (var fileOutput = File.Open(zipFileLongPath, FileMode.Create))
                {
                    _helpStandardization.Logger.Info("Starting download");

                    // SHA-256 over 8192 bytes derived from the file name with Rfc2898DeriveBytes,
                    // followed by the file's bytes, so the digest depends on both name and
                    // content.
                    using (HashAlgorithm hashAlgorithm = SHA256.Create())
                    {
                        // the salt is the file name, filled up with zero bytes to the eight bytes that Rfc2898DeriveBytes needs
                        var salt = Encoding.UTF8.GetBytes(fileName);
                        Array.Resize(ref salt, Math.Max(salt.Length, 8));
                        using (var deriveBytes = new Rfc2898DeriveBytes(fileName, salt))
                        {
                            // The derived block goes into the hash before any file bytes.
                            hashAlgorithm.TransformBlock(deriveBytes.GetBytes(8192), 0, 8192, null, 0);
                        }

                        var readBuffer = new byte[8192];
                        var lastPercentValue = 0;
                        // Streams in 8192-byte blocks, writing, hashing and counting each one.
                        while (dataStream != null && (bytesRead = await dataStream.ReadAsync(readBuffer, 0, readBuffer.Length).ConfigureAwait(false)) > 0)
                        {
                            bytesSum += bytesRead;
                            await fileOutput.WriteAsync(readBuffer, 0, bytesRead).ConfigureAwait(false);
                            hashAlgorithm.TransformBlock(readBuffer, 0, bytesRead, null, 0);
                            // Rounded percent of contentLength; example: 8192 of 200000 bytes is
                            // 4.096, reported as 4. Events fire only when the whole percent
                            // changes.
                            var percentValue =
                                Convert.ToInt32(Math.Round(100d / contentLength * bytesSum, MidpointRounding.ToEven));
                            if (percentValue != lastPercentValue)
                            {
                                lastPercentValue = percentValue;
                                RaiseDownloadProgress(percentValue);
                                if (sourceType == CommonFunctions.SourceType.HelpBook)
                                {
                                    _helpStandardization.ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(
                                        percentValue);
                                }
                            }
                        }

                        // Finishes the hash; hashAlgorithm.Hash is valid only after this call.
                        hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

                        var hashFile = Path.Combine(baseUri.LocalPath, _helpStandardization.HashFile);
                        var relFileName = fileName;
                        if (sourceType == CommonFunctions.SourceType.HelpBook)
                        {
                            relFileName = Path.Combine("books", fileName);
                        }

                        // Line format: the path relative to baseUri, a space, then 64 upper-case
                        // hex digits (BitConverter's dashed form with the dashes removed).
                        var strHashData = relFileName + " " +
                                          BitConverter.ToString(hashAlgorithm.Hash).Replace("-", "");
                        var allLines = new List<string>();
                        if (File.Exists(hashFile))
                        {
                            // Earlier lines for this path are dropped by a case-sensitive prefix
                            // match before the new line is appended.
                            allLines = File.ReadAllLines(hashFile).Where(line => !line.StartsWith(relFileName)).ToList();
                        }

                        allLines.Add(strHashData);
                        File.WriteAllLines(hashFile, allLines);
                    }

                    fileOutput.Flush();
                }


                dataStream.Dispose();

                try
                {
                    if (sourceType == CommonFunctions.SourceType.HelpBook)
                    {
                        var bookId = Path.GetFileNameWithoutExtension(fileName);
                        // CSH data is fetched for the node ID in the file name; failures are
                        // ignored.
                        await downloadBookCsh(bookId, baseUri, sourceDir).ConfigureAwait(false);
                    }
                }
                catch
                {
                    //ignored
                }

                DownloadFinishedChanged(true);

                _helpStandardization.Logger.Info("Finished download with " + bytesSum.ToString() + " bytes");
                // A size mismatch is logged as an error and leaves the success and
                // process-finished flags unset, without throwing.
                if (bytesSum != contentLength)
                {
                    _helpStandardization.Logger.Error(
                        "Download size is different to requested size!");
                }
                else
                {
                    if (sourceType == CommonFunctions.SourceType.HelpBook)
                    {
                        _helpStandardization.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(true);
                    }

                    ProcessFinishedChanged(true);
                    if (sourceType == CommonFunctions.SourceType.HelpBook)
                    {
                        _helpStandardization.ProgressedHelpBookStatusSuccessfullyProgressedChanged(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exception, download-finished and process-finished are each raised as a separate
                // event before the exception is rethrown.
                DownloadExceptionChanged(ex);
                DownloadFinishedChanged(true);
                ProcessFinishedChanged(true);
                if (sourceType == CommonFunctions.SourceType.HelpBook)
                {
                    _helpStandardization.ProgressedHelpBookStatusExceptionCaughtDuringDownloadChanged(ex);
                }

                throw;
            }


            _helpStandardization.Logger.Info("Leaving method DownloadZipFile()");
        }

        /// <summary>
        /// Stores one book's CSH data as a file named after the node ID with a .json extension
        /// under CshDump. It comes from the service or is copied from sourceDir, overwriting any
        /// older copy.
        /// </summary>
        internal async Task downloadBookCsh(string bookPackageId, Uri baseUri, Uri sourceDir = null)
        {
            // GetDirectoryName of CshDump combined with the ID is the CshDump folder itself, which
            // is created here.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(baseUri.LocalPath,  _helpStandardization.CshDump, bookPackageId)));
            if (sourceDir == null)
            {
                // The body is {"localBookIds":[id]}; the response text is written whatever its
                // status.
                HttpContent contentPost = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, List<string>>{{"localBookIds", new List<string>{bookPackageId}}}),
                    Encoding.UTF8, "application/json");

                HttpResponseMessage brandedResponse = await _helpStandardization.Client.PostAsync(
                    new Uri($"{_helpStandardization.ContentDeliveryServiceUrl}csh"),
                    contentPost).ConfigureAwait(false);

                if (brandedResponse != null)
                {
                    _helpStandardization.Logger.Info($"Received response: {brandedResponse.StatusCode}");
                    _helpStandardization.Logger.Info("Starting receive data");

                    var brandedResponseData = await brandedResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                    _helpStandardization.Logger.Info($"Update csh {baseUri.LocalPath}");
                    File.WriteAllText(Path.Combine(baseUri.LocalPath,  _helpStandardization.CshDump, $"{bookPackageId}.json"), brandedResponseData);
                }
            }
            else
            {
                // A missing source file throws; DownloadZipFile ignores that.
                File.Copy(Path.Combine(sourceDir.LocalPath, _helpStandardization.CshDump, $"{bookPackageId}.json"), Path.Combine(baseUri.LocalPath,  _helpStandardization.CshDump, $"{bookPackageId}.json"), true);
            }



        }

        /// <summary>
        /// Clears all five fields of the shared args at the start of each help book download.
        /// </summary>
        private static void ResetDownloadFinishedArgs(DownloadFinishedEventArgs e)
        {
            e.DownloadFinished = false;
            e.ProcessFinished = false;
            e.LocalSourcesUpdated = false;
            e.DownloadException = null;
            e.ProcessException = null;
        }

        private void RaiseDownloadProgress(int downloadedPercent)
        {
            _downloadProgressEventArgs.DownloadedPercent = downloadedPercent;
            DownloadProgressEventHandler?.Invoke(this, _downloadProgressEventArgs);
        }

        private void RaiseDownloadFinished(DownloadFinishedEventArgs e)
        {
            DownloadFinishedEventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the same event as RaiseDownloadFinished; handlers tell the cases apart by the
        /// flags.
        /// </summary>
        private void RaiseLocalResourcesUpdated(DownloadFinishedEventArgs e)
        {
            DownloadFinishedEventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Each setter changes one field of the shared args and raises the finished event at once,
        /// so handlers see every intermediate state.
        /// </summary>
        private void DownloadFinishedChanged(bool value)
        {
            _downloadFinishedEventArgs.DownloadFinished = value;
            RaiseDownloadFinished(_downloadFinishedEventArgs);
        }

        private void DownloadExceptionChanged(Exception value)
        {
            _downloadFinishedEventArgs.DownloadException = value;
            RaiseDownloadFinished(_downloadFinishedEventArgs);
        }

        private void LocalResourcesUpdatedChanged(bool value)
        {
            _downloadFinishedEventArgs.LocalSourcesUpdated = value;
            RaiseLocalResourcesUpdated(_downloadFinishedEventArgs);
        }

        private void ProcessFinishedChanged(bool value)
        {
            _downloadFinishedEventArgs.ProcessFinished = value;
            RaiseDownloadFinished(_downloadFinishedEventArgs);
        }

        private void ProcessExceptionChanged(Exception value)
        {
            _downloadFinishedEventArgs.ProcessException = value;
            RaiseDownloadFinished(_downloadFinishedEventArgs);
        }

        /// <summary>
        /// Removes every hash file line that starts with the given relative path, ignoring case,
        /// and rewrites the file. A missing hash file makes File.ReadAllLines throw, and
        /// DeleteHelpBook logs and rethrows that exception.
        /// </summary>
        private void DeleteHashLineIfExists(string hashToDelete)
        {
            var hashFile = Path.Combine(_helpStandardization.BaseFileUri.LocalPath, _helpStandardization.HashFile);
            var fileLines = File.ReadAllLines(hashFile).ToList();
            fileLines.RemoveAll(line => line.ToLowerInvariant().StartsWith(hashToDelete.ToLowerInvariant()));
            File.WriteAllLines(hashFile, fileLines);
        }
    }
}
