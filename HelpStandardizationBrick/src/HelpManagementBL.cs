/*
 * Manages locally installed help content for a product version: it fetches a help sitemap through
 * a download channel, reports which languages and books are available, installed or updateable,
 * downloads book archives and unpacks them in background tasks, and deletes help by product,
 * language or book. Most public methods first call EnsurePrerequisitesFulfilled, which reloads
 * SmM, and then walk SmM.BookXElements or SmM.LanguageStructItems. Progress goes out through
 * setters on HelpStandardization.Instance, both from the channel's progress and finished events
 * and from UpdateHelpEvent. Long operations check the shared _stopProgressAsap flag between items.
 * Installation waits on a locked list of pending extractions before it merges the index and search
 * files and reports success.
 */
using HelpStandardizationBrick.BL;
using HelpStandardizationBrick.SiteMapHelpers;
using JaldeMex.DownloadBrick;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using System.IO.Compression;
using System.IO;


namespace HelpStandardizationBrick

{
    /// <summary>
    /// Each instance holds one download channel and reuses it for the sitemap and for every book,
    /// so downloads run one at a time and each caller blocks until the channel is idle.
    /// </summary>
    class HelpManagementBL
    {
        /// <summary>
        /// Static, so every instance shares the one window; OpenHelpManagement replaces it when it
        /// is hidden and reuses it when it is visible.
        /// </summary>
        internal static HelpManagementWindowView Hms { get; set; }

        /// <summary>
        /// Sitemap model that every EnsurePrerequisitesFulfilled call reassigns; it is null when
        /// both load attempts failed, and the list methods turn that into empty results.
        /// </summary>
        internal SiteMapManager SmM;
        private readonly DownloadChannel _dc;
        /// <summary>
        /// Names of books whose archives are still being extracted. It is read and written only
        /// under _extractingHelpLock, and it is replaced with an empty list when installation is
        /// stopped so that the wait loop can end.
        /// </summary>
        private List<string> _extractingHelpOngoing=new List<string>();
        private readonly object _extractingHelpLock = new object();
        private const string SiteMapManagement = "SiteMapManagement";
        private const string HelpBrickSiteMapFileName = "HelpBrick-sitemap.xml";
        /// <summary>
        /// Element name whose presence under a book marks it as updateable; books carrying it are
        /// downloaded again even when they are already present.
        /// </summary>
        private const string XEleHelpbookNewestVersion = "HelpBookNewestReferenceNumber";
        private const string Zip = ".zip";
        /// <summary>
        /// Progress type strings handed to HelpStandardization.Instance so listeners can tell
        /// installation, deletion and stop apart.
        /// </summary>
        private const string Install  = "Installation";        
        private const string Deletion = "Deletion";
        private const string Stopped = "Stopped";
        /// <summary>
        /// Set by StopProgressAsap and cleared at the start of installation and of the language and
        /// book deletions; loops check it between items, so the item in progress finishes first.
        /// </summary>
        private bool _stopProgressAsap;

        internal HelpManagementBL()
        {
            _dc = new DownloadChannel();
            // Both handlers forward channel state into HelpStandardization.Instance and stay
            // subscribed for the lifetime of this object.
            _dc.FinishedEvent += DcOnFinishedEvent;
            _dc.ProgressEvent += DcOnProgressEvent;
        }

        /// <summary>
        /// This method stops all actions perfomed in Help Management to stop in the future. It calls
        /// also the Merge Function to make the program stable for later start of other actions.
        /// </summary>
        internal void StopProgressAsap()
        {
            // Cancels the channel's current download first, then raises the flag that the install
            // and delete loops check between items.
            _dc.StopDownloadAsap();
            _stopProgressAsap = true;

            // Publishes a reset progress record tagged Stopped, then merges index and search files
            // for all available languages so they match the books left on disk.
            HelpProgressEventArgs helpProgressEventArgs = HelpStandardization.Instance.ProgressEventHandlerReset();
            helpProgressEventArgs.ProgressType = Stopped;
            UpdateHelpEvent(helpProgressEventArgs);
            MergeIndexAndSearchFiles();
        }

        internal void RefreshSettingsOfDownloadChannel()
        {
            // Called from EnsurePrerequisitesFulfilled before each operation, so changes to
            // signature checking or credentials take effect on the next download; by default
            // existing files are overwritten.
            _dc.MustCheckSignatureAfterDownload = HelpStandardization.Instance.CheckForSignatureFiles;
            _dc.NetworkCredentialToUse = HelpStandardization.Instance.NetworkCredentials;
            _dc.HowToReactOnExistingFile = ReactOnExistingFileMode.OverwriteExistingFile;
        }

        internal SiteMapManager GetHelpBrickSiteMap()
        {
            SiteMapManager siteMap = null;
            Uri helpSourcePathUri;

            // The source is Product/ProductVersion/ under either the offline source path or the
            // web base URI; for example, product P version 2.0 gives .../P/2.0/ and the sitemap
            // URI .../P/2.0/HelpBrick-sitemap.xml.
            if(HelpStandardization.Instance.OfflineHelpManagement)
                helpSourcePathUri = new Uri(HelpStandardization.Instance.OfflineHelpSourcePath, "./" + HelpStandardization.Instance.Product + "/" + HelpStandardization.Instance.ProductVersion + "/");
            else
                helpSourcePathUri = new Uri(HelpStandardization.Instance.BaseWebUri, "./"+ HelpStandardization.Instance.Product
                                                                      +"/"+HelpStandardization.Instance.ProductVersion + "/");

            // The target is the temp directory's Product/ProductVersion/SiteMapManagement folder,
            // the same path that CreateAndVerifyTempoaryHelpBrickSiteMapPath creates and
            // ModifyAndCopySiteMap reads from.
            Uri siteMapManagement = new Uri(Path.GetTempPath() + HelpStandardization.Instance.Product 
                                                                + "/" + HelpStandardization.Instance.ProductVersion + "/"+ SiteMapManagement);

            //Cache safed properties before changes for later restore
            bool safeVerificationState = _dc.MustCheckSignatureAfterDownload;
            ReactOnExistingFileMode safeReactOnExistingFileMode = _dc.HowToReactOnExistingFile;

            try
            {
                //Set properties temporary for correct func on newest file
                _dc.MustCheckSignatureAfterDownload = false;
                // DoNotStartNewDownload and the disabled signature check apply only to the
                // sitemap. The saved values are restored on both the success path and the
                // exception path, so later book downloads use the configured behaviour.
                _dc.HowToReactOnExistingFile = ReactOnExistingFileMode.DoNotStartNewDownload;

                // Adds TLS 1.2 to the process-wide enabled protocols with a bitwise OR and keeps
                // any protocols already enabled.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                _dc.StartDownload(new Uri(helpSourcePathUri + HelpBrickSiteMapFileName), siteMapManagement.LocalPath);


                // Blocks the caller, polling every 10 ms until the channel is idle or reports the
                // local file ready, which makes this method synchronous.
                while (_dc.IsBusy && !_dc.IsLocalFileReadyToUse)
                    System.Threading.Thread.Sleep(10);

                //Reset Original values
                _dc.MustCheckSignatureAfterDownload = safeVerificationState;
                _dc.HowToReactOnExistingFile = safeReactOnExistingFileMode;

                // Built only after the wait returns; any exception leaves siteMap null, and
                // EnsurePrerequisitesFulfilled answers that with one retry.
                siteMap = new SiteMapManager();
            }
            catch (Exception e)
            {
                HelpBrickLogger.Error("Failed to copy/download HelpBrick SiteMap. Exception: " + e);
                //Reset Original values
                _dc.MustCheckSignatureAfterDownload = safeVerificationState;
                _dc.HowToReactOnExistingFile = safeReactOnExistingFileMode;
            }
            
            return siteMap;
        }

        /// <summary>
        /// Creates BaseFileUri/Product/ and then BaseFileUri/Product/ProductVersion/, logging each
        /// folder it creates. A failure is logged and not rethrown, so the caller carries on.
        /// </summary>
        internal void CreateAndVerifyInstallationPath()
        {
            try
            {
                //Creating the Product Folder
                Uri installationPath = new Uri($"{HelpStandardization.Instance.BaseFileUri}/{HelpStandardization.Instance.Product}/");
                if (!Directory.Exists(installationPath.LocalPath))
                {
                    Directory.CreateDirectory(installationPath.LocalPath);
                    Logger.Info("Directory " + installationPath.LocalPath + " was created.");
                }

                //Creating the Version Folder
                Uri installationPathVersion = new Uri($"{HelpStandardization.Instance.BaseFileUri}/{HelpStandardization.Instance.Product}/{HelpStandardization.Instance.ProductVersion}/");
                if (!Directory.Exists(installationPathVersion.LocalPath))
                {
                    Directory.CreateDirectory(installationPathVersion.LocalPath);
                    Logger.Info("Directory " + installationPathVersion.LocalPath + " was created.");
                }

                // Clear Folders and Files that are not needed.
                try
                {
                    // Deletes every .zip and .zip.partial file under the version folder,
                    // recursively. Book archives are downloaded into this tree and removed after
                    // extraction, so this clears archives left from earlier runs. A failure here
                    // is only logged at Info level, and the folders created above remain.
                    string[] files = Directory.GetFiles(installationPathVersion.LocalPath, "*.zip",
                     SearchOption.AllDirectories);
                    string[] partialDonwloadFiles = Directory.GetFiles(installationPathVersion.LocalPath, "*.zip.partial",
                    SearchOption.AllDirectories);

                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    foreach (string partialDonwloadFile in partialDonwloadFiles)
                    {
                        File.Delete(partialDonwloadFile);
                    }
                }
                catch (Exception e)
                {
                    HelpBrickLogger.Info("Failed to delete not needed files: " + e);
                }

            }
            catch (Exception e)
            {
                HelpBrickLogger.Error("Failed to create folder structure for Help. Exception: " + e);
            }
        }

        /// <summary>
        /// Creates the temp folder that GetHelpBrickSiteMap downloads into; errors are logged and
        /// swallowed.
        /// </summary>
        internal void CreateAndVerifyTempoaryHelpBrickSiteMapPath()
        {
            try
            {
                string tempDir = Path.GetTempPath();
                Uri siteMapManagement = new Uri(tempDir + HelpStandardization.Instance.Product
                                                                + "/" + HelpStandardization.Instance.ProductVersion + "/" + SiteMapManagement);
                if (!Directory.Exists(siteMapManagement.LocalPath))
                {
                    Directory.CreateDirectory(siteMapManagement.LocalPath);
                    Logger.Info("Directory " + siteMapManagement.LocalPath + " was created.");
                }
            }
            catch (Exception e)
            {
                HelpBrickLogger.Error("Failed to creat tempoary HelpBrickSiteMap Folder. Exception: " + e);
            }
        }

        /// <summary>
        /// Order matters: the channel settings are refreshed before any download, the folders exist
        /// before the sitemap download, and SmM is loaded last. Query methods pass false, so they
        /// never create install folders.
        /// </summary>
        internal void EnsurePrerequisitesFulfilled(bool installation)
        {
            RefreshSettingsOfDownloadChannel();

            if (installation)
                CreateAndVerifyInstallationPath();
            CreateAndVerifyTempoaryHelpBrickSiteMapPath();

            // The null-coalescing call retries the download once when the first attempt returns
            // null; SmM stays null when both attempts fail.
            SmM = GetHelpBrickSiteMap() ?? GetHelpBrickSiteMap();
        }


        //setup new file structure
        private void ModifyAndCopySiteMap(List<string> languageList)
        {
            // Writes the temp sitemap into OfflineHelpDestinationPath/Product/ProductVersion/ for
            // an offline help package; a null languageList keeps every language.
            Uri uriHelpTargetFilePath = new Uri(HelpStandardization.Instance.Product + "/" + HelpStandardization.Instance.ProductVersion + "/",
                                                                                                    UriKind.Relative);
            Uri helpTargetFilePath = new Uri(HelpStandardization.Instance.OfflineHelpDestinationPath, uriHelpTargetFilePath);

            Uri siteMapFileUri = new Uri(Path.GetTempPath() + HelpStandardization.Instance.Product + "/"
                                + HelpStandardization.Instance.ProductVersion + "/"
                                + SiteMapManagement + "/HelpBrick-sitemap.xml");

            try
            {
                XDocument siteMapTree = XDocument.Load(siteMapFileUri.LocalPath);

                // Removal keys on the first attribute of each Language element. With languageList
                // [en], a Language element whose first attribute is de is dropped together with
                // all the books under it.
                if (languageList != null)
                {
                    //Remove not needed Language from Offline Site Map.
                    siteMapTree.Descendants().Where(e => e.Name == "Language").Where(v => !languageList.Contains(v.FirstAttribute.Value)).Remove();
                }

                // CreateDirectory does nothing when the folder already exists, and Save replaces
                // an existing sitemap file.
                Directory.CreateDirectory(helpTargetFilePath.LocalPath);
                siteMapTree.Save(Path.Combine(helpTargetFilePath.LocalPath, "HelpBrick-sitemap.xml"));
            }
            catch (Exception e)
            {
                HelpBrickLogger.Error("Error during ModifyAndCopySiteMap(). Following Exception caught:  " + e);
            }

        }

        /// <summary>
        /// Returns the name attribute of each book in SmM, optionally filtered by language, or an
        /// empty list when the sitemap could not be loaded. A book without a name attribute adds a
        /// null entry.
        /// </summary>
        internal List<string> GetListOfHelpBooks(string language = null)
        {
             EnsurePrerequisitesFulfilled(false);

            List<string> listOfHelpBooks = new List<string>();
            if (SmM == null)
                return listOfHelpBooks;
            foreach (KeyValuePair<string, XElement> item in SmM.BookXElements)
            {
                // First throws when a book has no RelativePath, and this method does not catch
                // that exception.
                string relativePath = item.Value.Descendants("RelativePath").First().Value;

                // Language matching is a substring test on backslash-delimited segments: with
                // language en, a RelativePath of 2.0\en\Guide\Manual matches, while
                // 2.0\eng\Guide\Manual does not.
                if (string.IsNullOrEmpty(language))
                {
                    listOfHelpBooks.Add(item.Value.Attribute("name")?.Value);
                }
                else if (relativePath.Contains("\\" + language + "\\"))
                {
                    listOfHelpBooks.Add(item.Value.Attribute("name")?.Value);
                }
            }
            return listOfHelpBooks;
        }

        /// <summary>
        /// Collects the books marked with HelpBookNewestReferenceNumber as HelpBook objects that
        /// carry their display title, language and ancestor title path, keeping one entry per
        /// display name.
        /// </summary>
        internal List<HelpBook> GetListOfUpdateableHelpBooks()
        {
            EnsurePrerequisitesFulfilled(false);
            List<HelpBook> updateableHelpBooks = new List<HelpBook>();
            if (SmM == null)
                return updateableHelpBooks;

            foreach (KeyValuePair<string, XElement> item in SmM.BookXElements)
            {
                if (item.Value.Descendants(XEleHelpbookNewestVersion).Any())
                {
                    string languge = string.Empty;
                    string hierachy = string.Empty;
                    // Walks from the book's parent up to the root. At each level the first Title
                    // descendant is prepended with // unless that text already occurs in hierachy
                    // (a substring test). The first Language element met sets languge from its
                    // first attribute. If a Language element's first Title text is X and a
                    // category below it is titled Basics, hierachy ends as X//Basics//.
                    void GetLanguage(XElement helpItem)
                    {
                        if (helpItem != null)
                        {
                            if (!hierachy.Contains(helpItem.Descendants("Title").First().Value))
                                hierachy = helpItem.Descendants("Title").First().Value + "//" + hierachy;

                            if (string.IsNullOrEmpty(languge))
                                if (helpItem.Name == "Language")
                                    languge = helpItem.FirstAttribute.Value;
                        }
                        if (helpItem.Parent != null)
                            GetLanguage(helpItem.Parent);
                    }
                    // Failures in the walk are logged, and the book is still added with whatever
                    // hierarchy and language were collected.
                    try
                    {
                        GetLanguage(item.Value.Parent);
                    }
                    catch (Exception e)
                    {
                        HelpBrickLogger.Error("Failed get help book path or langugae: " + e);
                    }
                    try
                    {
                        HelpBook helpBook = new HelpBook
                        {
                            HelpBookInternalName = item.Value.Attribute("name").Value,
                            HelpBookDisplayName = item.Value.Descendants("Title").First().Value,
                            HelpBookHierarchyPath = hierachy,
                            Language = languge
                        };

                        // When two books share a display title, only the first one met is kept,
                        // even if they differ in language or hierarchy.
                        if (!updateableHelpBooks.Any(x => x.HelpBookDisplayName == helpBook.HelpBookDisplayName))
                            updateableHelpBooks.Add(helpBook);
                    }
                    catch (Exception e)
                    {
                        HelpBrickLogger.Error("Failed to add HelpBook to Update List: " + e);
                    }

                }
            }

            return updateableHelpBooks;
        }


        /// <summary>
        /// Builds one entry per language in SmM with a tri-state install status and the names of
        /// the downloaded books, both computed from that language's HelpStruct tree.
        /// </summary>
        internal List<HelpLanguageInstallState> GetInfoAboutInstalledHelp()
        {
            EnsurePrerequisitesFulfilled(false);

            List<HelpLanguageInstallState> installationStatesOfLanguages = new List<HelpLanguageInstallState>();
            if (SmM == null)
                return installationStatesOfLanguages;

            //Iterate Over all HelpStructs to determine if the help has been downloaded.
            foreach (LanguageCollectionOfHelpStructs helpStructForLanguageCollection in SmM.LanguageStructItems)
            {
                HelpLanguageInstallState helpLanguageInstallState = new HelpLanguageInstallState
                {
                    Language = helpStructForLanguageCollection.Language,
                    InstallationStatus = GetHelpLanguageInstallationStatus(helpStructForLanguageCollection.HelpStruct),
                    InstalledHelpBooks = GetListOfInstalledHelpBooks(helpStructForLanguageCollection.HelpStruct)
                };

                installationStatesOfLanguages.Add(helpLanguageInstallState);
            }

            return installationStatesOfLanguages;
        }

        /// <summary>
        /// Depth-first pass over the HelpStruct tree that collects the last backslash segment of
        /// RelativePath for each downloaded HelpBook item; for example, 2.0\en\Guide\Manual gives
        /// Manual. Items that are not books are not added, but their children are still visited.
        /// </summary>
        private List<string> GetListOfInstalledHelpBooks(ObservableCollection<HelpStructItem> helpStruct)
        {
            List<string> listOfHelpBooks = new List<string>();

            void AddHelpBooksToList(HelpStructItem childHelpStructItem)
            {
                if ((childHelpStructItem.HelpItemType == HelpStructItem.ItemType.HelpBook) && childHelpStructItem.IsDownloaded)
                {
                    string[] splittedRelativePath = childHelpStructItem.RelativePath.Split('\\');
                    string lastFoundElement = splittedRelativePath.Last();

                    listOfHelpBooks.Add(lastFoundElement);
                }

                foreach (HelpStructItem helpStructItem in childHelpStructItem.HelpStructItemChilds)
                {
                    AddHelpBooksToList(helpStructItem);
                }
            }

            foreach (HelpStructItem helpStructItem in helpStruct)
            {
                AddHelpBooksToList(helpStructItem);
            }

            return listOfHelpBooks;
        }

        /// <summary>
        /// Counts downloaded and missing HelpBook items over the whole tree. The result is true
        /// when all are downloaded, null when they are mixed (for example 3 downloaded and 1
        /// missing) and false when none are downloaded. A tree without any books keeps the initial
        /// false.
        /// </summary>
        private bool? GetHelpLanguageInstallationStatus(ObservableCollection<HelpStructItem> helpStruct)
        {
            bool? installationState = false;
            int falseCount = 0;
            int trueCount = 0;

            void CheckInstallStatus(HelpStructItem childHelpStructItem)
            {
                if ((childHelpStructItem.HelpItemType == HelpStructItem.ItemType.HelpBook) && childHelpStructItem.IsDownloaded)
                    trueCount++;

                if ((childHelpStructItem.HelpItemType == HelpStructItem.ItemType.HelpBook) && !childHelpStructItem.IsDownloaded)
                    falseCount++;


                foreach (HelpStructItem helpStructItem in childHelpStructItem.HelpStructItemChilds)
                {
                    CheckInstallStatus(helpStructItem);
                }
            }

            foreach (HelpStructItem helpStructItem in helpStruct)
            {
                CheckInstallStatus(helpStructItem);
            }

            if (falseCount > 0 && trueCount > 0) installationState = null;
            if (falseCount == 0 && trueCount > 0) installationState = true;
            if (falseCount > 0 && trueCount == 0) installationState = false;

            return installationState;
        }

        /// <summary>
        /// When SmM is null, the NullReferenceException is caught and logged, so callers get an
        /// empty list instead of an exception.
        /// </summary>
        internal List<string> GetListOfHelpLanguages()
        {
             EnsurePrerequisitesFulfilled(false);

            List<string> listOfHelpLanguages = new List<string>();
            try
            {
                foreach (LanguageCollectionOfHelpStructs helpStructForLanguageCollection in SmM.LanguageStructItems)
                {
                    listOfHelpLanguages.Add(helpStructForLanguageCollection.Language);
                }
            }
            catch (Exception e)
            {
                HelpBrickLogger.Error("Error while trying to get languages from help brick-sitemap.xml. Exception: " + e);
            }

            return listOfHelpLanguages;
        }

        /// <summary>
        /// Sums FolderSize over non-PDF books for all books, for one language, or for one language
        /// limited to the named books. A helpBookList given without a language matches no branch
        /// and adds nothing.
        /// </summary>
        internal double GetExpectedHelpSize(string language = null, List<string> helpBookList = null, bool zipped = false)
        {
            EnsurePrerequisitesFulfilled(false);

            double expectedHelpSize = 0;

            foreach (KeyValuePair<string, XElement> item in SmM.BookXElements)
            {               
                string name = item.Value.Attribute("name")?.Value;
                string relativePath = item.Value.Descendants("RelativePath").First().Value;
                double currentHelpBookSize = Convert.ToDouble(item.Value.Descendants("FolderSize").First().Value);
                // The zipped estimate simplifies to 0.8 × size + 6,500,000: a book of 10,000,000
                // counts as 14,500,000, and a book of 0 counts as 6,500,000.
                double zippedHelpBookSize = ((-0.2 * currentHelpBookSize) + 6500000) + currentHelpBookSize;

                void AddSize()
                {
                    if (zipped)
                    {
                        expectedHelpSize += zippedHelpBookSize;
                        return;
                    }
                    expectedHelpSize += currentHelpBookSize;
                }

                // Books whose type attribute is PdfHelpFile are left out of every total; a book
                // without a type attribute counts as a regular book.
                if (item.Value.Attribute("type")?.Value == null || item.Value.Attribute("type")?.Value.Equals("PdfHelpFile") == false)
                {
                    if (string.IsNullOrEmpty(language) && helpBookList == null)
                    {                       
                        AddSize();
                    }

                    else if (!string.IsNullOrEmpty(language) && helpBookList == null)
                    {
                        if (relativePath.Contains("\\" + language + "\\"))
                        {                            
                            AddSize();
                        }
                    }

                    else if (!string.IsNullOrEmpty(language) && helpBookList != null)
                    {
                        if (relativePath.Contains("\\" + language + "\\") && helpBookList.Contains(name))
                        {                           
                            AddSize();
                        }
                    }
                }
            }
            return expectedHelpSize;
        }

        internal void OpenHelpManagement()
        {
            try
            {
                if (Hms != null)
                {
                    // A hidden window is replaced instead of shown again. The new window copies
                    // the old position, is bound to this instance, and is shown before the old one
                    // is closed.
                    if (!Hms.IsVisible)
                    {
                        double top = Hms.Top;
                        double left = Hms.Left;
                        HelpManagementWindowView lastInstanceOfWindow = Hms;
                        Hms = new HelpManagementWindowView
                        {
                            DataContext = this,
                            Top = top,
                            Left = left
                        };
                        Hms.Show();
                        lastInstanceOfWindow.Close();
                    }

                    else Hms.Activate();
                }
                else
                {
                    // On the first call the window is created without this method assigning a
                    // DataContext.
                    Hms = new HelpManagementWindowView();                    
                    Hms.Show();
                }
            }
            catch (Exception e)
            {
                HelpBrickLogger.Fatal("Failed to open the HelpManagementWindow: Following Exception was raised : " + e);
            }
        }

        /// <summary>
        /// Removes the whole BaseFileUri/Product folder, covering all versions and languages, and
        /// publishes 0 before and 100 after. Unlike the other overloads, it neither clears nor
        /// checks _stopProgressAsap.
        /// </summary>
        internal void DeleteLocalHelp() //all
        {
            try
            {
                HelpProgressEventArgs helpProgressEventArgs = HelpStandardization.Instance.ProgressEventHandlerReset();
                helpProgressEventArgs.ProgressType = Deletion;
                helpProgressEventArgs.ProgressInPercent = 0;
                UpdateHelpEvent(helpProgressEventArgs);

                Uri helpDestinationPath = new Uri($"{HelpStandardization.Instance.BaseFileUri}/{HelpStandardization.Instance.Product}/");

                if (Directory.Exists(helpDestinationPath.LocalPath))
                    Directory.Delete(helpDestinationPath.LocalPath, true);
                                
                helpProgressEventArgs.ProgressInPercent = 100;
                UpdateHelpEvent(helpProgressEventArgs);

                // Rebuilds index and search files for the languages still reported as available.
                // Any exception skips the success report and hands the exception to
                // HelpStandardization instead.
                MergeIndexAndSearchFiles();
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(true);
            }
            catch (Exception e)
            {
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(false);
                HelpStandardization.Instance.ExceptionCaughtDuringHelpProgressingChanged(e);
            }
        }

        /// <summary>
        /// Deletes each listed language's content folder and landing page folder under the current
        /// version. A stop request skips the remaining languages, but the merge still runs, and
        /// success is reported as the negation of the stop flag.
        /// </summary>
        internal void DeleteLocalHelp(List<string> languageList) // all + slected
        {
            try
            {
                _stopProgressAsap = false;
                HelpProgressEventArgs helpProgressEventArgs = HelpStandardization.Instance.ProgressEventHandlerReset();
                helpProgressEventArgs.ProgressType = Deletion;
                helpProgressEventArgs.ProgressInPercent = 0;
                UpdateHelpEvent(helpProgressEventArgs);

                Uri helpDestinationPath = new Uri($"{HelpStandardization.Instance.BaseFileUri}/{HelpStandardization.Instance.Product}/{HelpStandardization.Instance.ProductVersion}");
                for (int i = 0; i < languageList.Count; i++)
                {
                    if (!_stopProgressAsap)
                    {
                        string language = languageList[i];
                        // Per-language percentage; 3 languages give 33.33, 66.67 and 100.
                        // UpdateHelpEvent publishes its own figure from the book counters, not
                        // this value.
                        helpProgressEventArgs.ProgressInPercent = Math.Round((100d / languageList.Count) * (i + 1), 2);
                        helpProgressEventArgs.CurrentHelpLanguage = language;
                        UpdateHelpEvent(helpProgressEventArgs);

                        Uri helpPath = new Uri($"{helpDestinationPath}/{language}/");
                        Uri landingPagePath = new Uri($"{helpDestinationPath}/LandingPages/{language}");

                        if (Directory.Exists(helpPath.LocalPath))
                            Directory.Delete(helpPath.LocalPath, true);

                        if (Directory.Exists(landingPagePath.LocalPath))
                            Directory.Delete(landingPagePath.LocalPath, true);

                    }
                }
                MergeIndexAndSearchFiles(languageList);
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(!_stopProgressAsap);
            }
            catch (Exception e)
            {
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(false);
                HelpStandardization.Instance.ExceptionCaughtDuringHelpProgressingChanged(e);
            }
        }

        /// <summary>
        /// Deletes the named books of one language: each book's folder, or if there is none a
        /// book.pdf file beside it, and then its landing page folder. An error on one book is
        /// stored in the published status, and the loop moves on to the next book.
        /// </summary>
        internal void DeleteLocalHelp(string language, List<string> helpBookList) //language + helpbooks
        {
            try
            {
                _stopProgressAsap = false;
                HelpProgressEventArgs helpProgressEventArgs = HelpStandardization.Instance.ProgressEventHandlerReset();
                helpProgressEventArgs.ProgressType = Deletion;
                helpProgressEventArgs.ProgressInPercent = 0;
                helpProgressEventArgs.TotalHelpBookCount = helpBookList.Count;
                UpdateHelpEvent(helpProgressEventArgs);

                Uri helpDestPath = new Uri($"{HelpStandardization.Instance.BaseFileUri}/{HelpStandardization.Instance.Product}/{HelpStandardization.Instance.ProductVersion}/{language}");
                Uri landingPageDestPath = new Uri($"{HelpStandardization.Instance.BaseFileUri}/{HelpStandardization.Instance.Product}/{HelpStandardization.Instance.ProductVersion}/LandingPages/{language}");

                for (int i = 0; i < helpBookList.Count; i++)
                {
                    if (!_stopProgressAsap)
                    {
                        string helpBookName = helpBookList[i];

                        helpProgressEventArgs.CurrentHelpLanguage = language;
                        helpProgressEventArgs.ProgressedHelpBookStatus.NameOfHelpBook = helpBookName;
                        helpProgressEventArgs.ProgressedHelpBookStatus.SuccessfullyProgressed = false;
                        // CurrentHelpBookNumber over TotalHelpBookCount drives the published
                        // percentage; with 4 books, the second book reports 50.
                        helpProgressEventArgs.CurrentHelpBookNumber = i+1;
                        helpProgressEventArgs.ProgressedHelpBookStatus.NameOfHelpBook = helpBookName;
                        UpdateHelpEvent(helpProgressEventArgs);

                        Uri helpPath = new Uri($"{helpDestPath}/{helpBookName}/");
                        Uri landingPagePath = new Uri($"{landingPageDestPath}/{helpBookName}/");

                        try
                        {
                            if (Directory.Exists(helpPath.LocalPath))
                                Directory.Delete(helpPath.LocalPath, true);
                            else
                            if (System.IO.File.Exists(Path.Combine(helpDestPath.LocalPath, helpBookName + ".pdf")))
                            {
                                File.Delete(Path.Combine(helpDestPath.LocalPath, helpBookName + ".pdf"));
                            }

                                

                            if (Directory.Exists(landingPagePath.LocalPath))
                                Directory.Delete(landingPagePath.LocalPath, true);

                            // Published a second time per book so that listeners see the success
                            // flag change from false to true.
                            helpProgressEventArgs.ProgressedHelpBookStatus.SuccessfullyProgressed = true;
                            UpdateHelpEvent(helpProgressEventArgs);
                        }
                        catch (Exception e)
                        {
                            helpProgressEventArgs.ProgressedHelpBookStatus.ExceptionCaughtDuringProgressing = e;
                            UpdateHelpEvent(helpProgressEventArgs);
                        }
                    }
                }

                // Only the affected language is merged again.
                MergeIndexAndSearchFiles(new List<string>{language});
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(!_stopProgressAsap);
            }
            catch (Exception e)
            {
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(false);
                HelpStandardization.Instance.ExceptionCaughtDuringHelpProgressingChanged(e);
            }
        }

        /// <summary>
        /// Converts the channel's byte counters into a whole percentage and publishes it with the
        /// current destination and source URI; 2,500,000 of 10,000,000 bytes gives 25.
        /// SuccessfullyDownloaded is held false while bytes are still arriving.
        /// </summary>
        private void DcOnProgressEvent(object sender, EventArgs e)
        {
            DownloadChannel dc = sender as DownloadChannel;

            if (dc != null)
            {
                double progress = Math.Round((Convert.ToDouble(dc.DownloadedFileSizeInBytes) / Convert.ToDouble(dc.TotalFileSizeInBytes)) * 100);
                HelpStandardization.Instance.ProgressedHelpBookStatusDestinationPathChanged(dc.DestinationFilePath);
                HelpStandardization.Instance.ProgressedHelpBookStatusDownloadUriChanged(dc.DownloadUri);
                HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(false);
                HelpStandardization.Instance.ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(Convert.ToInt32(progress));
            }
        }

        
        /// <summary>
        /// Publishes whether the channel left a usable local file and any exception from the last
        /// download.
        /// </summary>
        private void DcOnFinishedEvent(object sender, EventArgs e)
        {
            DownloadChannel dc = sender as DownloadChannel;

            if (dc != null)
            {
                HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(dc.IsLocalFileReadyToUse);
                HelpStandardization.Instance.ProgressedHelpBookStatusExceptionCaughtDuringDownloadChanged(dc.ExceptionCaughtDuringLastDownload);
            }
        }

        

        /// <summary>
        /// Callback for a finished extraction or, for offline help, a finished download, and it
        /// does nothing after a stop. Extraction runs in the background while the next book
        /// downloads, so the finished book may no longer be the one currently published.
        /// </summary>
        private void ExtractOfHelpBookFinished(HelpBookStatus helpBookStatus)
        {
            if (!_stopProgressAsap)
            {
                // Snapshot of the status currently published, taken before the
                // HelpBookStatusChanged calls so that it can be passed on unchanged.
                HelpBookStatus curStatus = new HelpBookStatus
                {
                    NameOfHelpBook = HelpStandardization.Instance.ProgressEventArgs.ProgressedHelpBookStatus.NameOfHelpBook,
                    DownloadProgressOfHelpBook = HelpStandardization.Instance.ProgressEventArgs.ProgressedHelpBookStatus.DownloadProgressOfHelpBook,
                    SuccessfullyDownloaded = HelpStandardization.Instance.ProgressEventArgs.ProgressedHelpBookStatus.SuccessfullyDownloaded,
                    SuccessfullyProgressed = HelpStandardization.Instance.ProgressEventArgs.ProgressedHelpBookStatus.SuccessfullyProgressed,
                    ExceptionCaughtDuringProgressing = HelpStandardization.Instance.ProgressEventArgs.ProgressedHelpBookStatus.ExceptionCaughtDuringProgressing
                };

                // When the names differ, the finished book's status and then the snapshot are both
                // passed to HelpBookStatusChanged, with the snapshot last. When they match, only
                // the success flag is set, true exactly when no exception was recorded.
                if (helpBookStatus.NameOfHelpBook != curStatus.NameOfHelpBook)
                {
                    //Backup current HelpBook Status
                    HelpStandardization.Instance.HelpBookStatusChanged(helpBookStatus);
                    HelpStandardization.Instance.HelpBookStatusChanged(curStatus);
                }
                else
                {                    
                    HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyProgressedChanged(helpBookStatus.ExceptionCaughtDuringProgressing == null);
                }
            }
        }

        /// <summary>
        /// Pushes every field of args into HelpStandardization.Instance. The percentage is
        /// recomputed from CurrentHelpBookNumber and TotalHelpBookCount and rounded to two places
        /// (2 of 3 gives 66.67). It is 0 when the total is 0, and args.ProgressInPercent is not
        /// read.
        /// </summary>
        private void UpdateHelpEvent(HelpProgressEventArgs args)
        {
            double progressInPercent = 0;

            if (args.TotalHelpBookCount != 0)
            {
                progressInPercent = Math.Round((100d / args.TotalHelpBookCount) * args.CurrentHelpBookNumber, 2);
            }
            HelpStandardization.Instance.ProgressedHelpBookStatusDestinationPathChanged(args.ProgressedHelpBookStatus.DestinationPath);
            HelpStandardization.Instance.ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(args.ProgressedHelpBookStatus.DownloadProgressOfHelpBook);
            HelpStandardization.Instance.ProgressedHelpBookStatusDownloadUriChanged(args.ProgressedHelpBookStatus.DownloadUri);
            HelpStandardization.Instance.ProgressedHelpBookStatusExceptionCaughtDuringDownloadChanged(args.ProgressedHelpBookStatus.ExceptionCaughtDuringProgressing);
            HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyProgressedChanged(args.ProgressedHelpBookStatus.SuccessfullyProgressed);
            HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(args.ProgressedHelpBookStatus.SuccessfullyDownloaded);
            HelpStandardization.Instance.ProgressedHelpBookStatusNameChanged(args.ProgressedHelpBookStatus.NameOfHelpBook);
            HelpStandardization.Instance.ProgressType(args.ProgressType);
            HelpStandardization.Instance.ProgressInPercentChanged(progressInPercent);
            HelpStandardization.Instance.TotalHelpBookCountChanged(args.TotalHelpBookCount);
            HelpStandardization.Instance.CurrentHelpLanguageChanged(args.CurrentHelpLanguage);
            HelpStandardization.Instance.CurrentHelpBookNumberChanged(args.CurrentHelpBookNumber);
        }

        /// <summary>
        /// Installs whole languages; exceptions that escape InstallHelpBooks are reported as a
        /// failed run instead of propagating.
        /// </summary>
        internal void InstallLanguageHelp(List<string> languageList, bool createOfflineHelp = false)
        {
            try
            {
                 InstallHelpBooks(languageList, null, createOfflineHelp);
            }
            catch (Exception e)
            {
                HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(false);
                HelpStandardization.Instance.ExceptionCaughtDuringHelpProgressingChanged(e);
            }

        }

        /// <summary>
        /// Refreshes the sitemap and folders and optionally writes the offline sitemap. For each
        /// book element it then decides whether the book is needed, downloads it synchronously and
        /// starts its extraction without awaiting it. After the loop it waits for all extractions,
        /// merges index and search files unless it is building offline help, and reports success
        /// unless stopped. helpBookList is consulted only when languageList is set.
        /// </summary>
        internal void InstallHelpBooks(List<string> languageList = null, List<string> helpBookList = null, bool createOfflineHelp = false)
        {
            _stopProgressAsap = false;
            EnsurePrerequisitesFulfilled(true);

            if (createOfflineHelp)
            {
                ModifyAndCopySiteMap(languageList);
            }

            // The progress record is reset after ModifyAndCopySiteMap and before any book is
            // counted.
            HelpStandardization.Instance.ProgressEventHandlerReset();
            HelpStandardization.Instance.ProgressType(Install);

            int numberOfProcessedHelpBookItem = 0; //needed for progress %
            int totalBookCount = 0;

            // Each GetListOfHelpBooks call runs EnsurePrerequisitesFulfilled again, so SmM is
            // reloaded once per language before the loop below reads it.
            if (languageList != null)
            {
                foreach (string language in languageList)
                {
                    totalBookCount += GetListOfHelpBooks(language).Count;
                }
            }

            // Keys have the form name_language, so a book that appears twice for the same language
            // is downloaded once.
            ObservableCollection<string> alreadyAppearedHelpBooks = new ObservableCollection<string>();

            foreach (KeyValuePair<string,XElement> item in SmM.BookXElements)
            {
                if (_stopProgressAsap)
                    break;

                try
                {
                    string name = item.Value.Attribute("name")?.Value;
                    // With Product P and RelativePath 2.0\en\Guide\Manual this gives
                    // P\2.0\en\Guide\Manual.zip. Segment 2 is the language en, and the folder part
                    // P\2.0\en\Guide, resolved against BaseFileUri, is where the archive is
                    // downloaded.
                    string relativeHelpBookPath = HelpStandardization.Instance.Product + "\\" + item.Value.Descendants("RelativePath").First().Value + Zip;
                    // Tests the element's serialized XML text, so the marker counts wherever it
                    // appears inside the book element.
                    bool isNewestVersion = item.Value.ToString().Contains(XEleHelpbookNewestVersion);

                    string currentLanguage = relativeHelpBookPath.Split('\\')[2];

                    Uri uriHelpTargetFilePath = new Uri(relativeHelpBookPath.Substring(0, relativeHelpBookPath.LastIndexOf('\\')), UriKind.Relative);
                    Uri destinationPath = new Uri(HelpStandardization.Instance.BaseFileUri, uriHelpTargetFilePath);

                    // Offline builds download into OfflineHelpDestinationPath when it is set and
                    // otherwise fall back to the install location.
                    if (createOfflineHelp)
                    {
                        if (HelpStandardization.Instance.OfflineHelpDestinationPath != null)
                            destinationPath = new Uri(HelpStandardization.Instance.OfflineHelpDestinationPath, uriHelpTargetFilePath);
                    }

                    string destination = Path.Combine(destinationPath.LocalPath, name);
                    string destinationWithZip = destination + Zip;

                    //Check if the Book is already installed or a new build needs to be installed
                        bool helpAlreadyAvailable = false;

                        // A book that is not marked newest counts as present when its zip already
                        // exists (offline) or its extracted folder is non-empty (install); books
                        // marked newest are always fetched again.
                        if (createOfflineHelp)
                        {
                            if (!isNewestVersion && System.IO.File.Exists(destinationWithZip))
                            {
                                helpAlreadyAvailable = true;
                            }
                        }
                        else if (!isNewestVersion && Directory.Exists(destination) && Directory.EnumerateFileSystemEntries(destination).Any())
                        {
                            helpAlreadyAvailable = true;
                        }

                    // Shared by the three selection branches below. It counts and publishes the
                    // book before downloading, so CurrentHelpBookNumber advances only for books
                    // actually fetched.
                    void DownloadHelpBook()
                    {
                        if (!helpAlreadyAvailable && !alreadyAppearedHelpBooks.Contains(name + "_" + currentLanguage))
                        {
                            alreadyAppearedHelpBooks.Add(name + "_" + currentLanguage);

                            HelpStandardization.Instance.CurrentHelpLanguageChanged(currentLanguage);
                            HelpStandardization.Instance.CurrentHelpBookNumberChanged(++numberOfProcessedHelpBookItem);
                            HelpStandardization.Instance.ProgressedHelpBookStatusNameChanged(name);

                            // These values are provisional; DownloadHelp's result overwrites
                            // SuccessfullyDownloaded on the next line.
                            HelpBookStatus currentHelpBookStatus = new HelpBookStatus
                            {
                                NameOfHelpBook = name,
                                DownloadProgressOfHelpBook =100,
                                SuccessfullyDownloaded = true,
                                SuccessfullyProgressed = false,
                                ExceptionCaughtDuringProgressing = null
                            };

                            currentHelpBookStatus.SuccessfullyDownloaded = DownloadHelp(relativeHelpBookPath, destinationPath);
                            if (currentHelpBookStatus.SuccessfullyDownloaded && !createOfflineHelp)
                            {
                                HelpStandardization.Instance.ProgressedHelpBookStatusDownloadProgressOfHelpBookChanged(100);
                                UpdateHelpEvent(HelpStandardization.Instance.ProgressEventArgs); 
                                // Extraction is started and not awaited, and the task registers
                                // the book as pending before its first await, which lets the wait
                                // loop after the book loop see it. The next book can download
                                // while this one unpacks.
                                _ = ExtractHelp($"{destination}{Zip}", currentHelpBookStatus, ExtractOfHelpBookFinished);
                            }
                            else if (currentHelpBookStatus.SuccessfullyDownloaded)
                            {
                                // Offline builds keep the zip as the deliverable, so the finished
                                // callback runs at once.
                                ExtractOfHelpBookFinished(currentHelpBookStatus);
                            }
                            UpdateHelpEvent(HelpStandardization.Instance.ProgressEventArgs);

                        }
                    }

                    // No languages: every book in the sitemap qualifies, the total is the number
                    // of book elements, and helpBookList is ignored.
                    if(languageList == null && !_stopProgressAsap)
                    {
                        HelpStandardization.Instance.TotalHelpBookCountChanged(SmM.BookXElements.Count);
                        DownloadHelpBook();
                    }
                    
                    // Languages only: books whose path contains any listed language qualify,
                    // counted against the total computed before the loop.
                    if (languageList != null && helpBookList == null && !_stopProgressAsap)
                    {
                        HelpStandardization.Instance.TotalHelpBookCountChanged(totalBookCount);

                        foreach (string language in languageList)
                        {
                            if (relativeHelpBookPath.Contains("\\" + language + "\\"))
                            {
                                DownloadHelpBook();
                            }
                        }
                    }

                    // Languages and books: a book must match a listed language and be named in
                    // helpBookList, and the total is the length of helpBookList.
                    if (languageList != null && helpBookList != null && !_stopProgressAsap)
                    {                               
                        HelpStandardization.Instance.TotalHelpBookCountChanged(helpBookList.Count);                                

                        foreach (string language in languageList)
                        {
                            if (relativeHelpBookPath.Contains("\\" + language + "\\") && helpBookList.Contains(name))
                            {
                                DownloadHelpBook();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error on one book is logged at Info level, and the loop moves on to the
                    // next book.
                    HelpBrickLogger.Info("Go trough the list of all HelpBook Elements. Exception: " + e);
                }
            }

            // Polls once a second until no extraction is pending. On a stop the pending list is
            // replaced by an empty one, which ends the wait without cancelling extraction tasks
            // that are still running.
            while (IsExtractingHelpOngoing())
            {
                if(_stopProgressAsap)
                {
                    lock (_extractingHelpLock)
                        _extractingHelpOngoing = new List<string>();
                }
                Thread.Sleep(1000); HelpBrickLogger.Info("Wait for extraction to finish");
            }

            // Offline builds skip merging; their output is the zips plus the copied sitemap.
            if (!createOfflineHelp)
            {
                MergeIndexAndSearchFiles(languageList);
            }

            HelpStandardization.Instance.HelpProgressingFinishedSuccessfullyChanged(!_stopProgressAsap);
        }

        /// <summary>
        /// Merges for every language that HelpStandardization reports as available; used after a
        /// stop and after deleting all help.
        /// </summary>
        private void MergeIndexAndSearchFiles()
        {
            MergeIndexAndSearchFiles(HelpStandardization.Instance.GetAvailableHelpLanguages());
        }

        private void MergeIndexAndSearchFiles(List<string> languageList)
        {
            // Null means the current HelpLanguage only; an empty list gets HelpLanguage added to
            // the caller's own list object.
            if (languageList == null)
            {
                languageList = new List<string>
                {
                    HelpStandardization.Instance.HelpLanguage
                };
            }
            else if (languageList.Count == 0)
            {
                languageList.Add(HelpStandardization.Instance.HelpLanguage);
            }

            foreach (string language in languageList)
            {
                ObservableCollection<HelpStructItem> helpStructItems = new ObservableCollection<HelpStructItem>();


                if (SmM != null)
                {
                    // Picks the HelpStruct of the matching language by exact string equality; when
                    // nothing matches, the empty collection created above is merged.
                    foreach (LanguageCollectionOfHelpStructs languageCollectionOfHelpStructs in SmM.LanguageStructItems)
                    {
                        if (languageCollectionOfHelpStructs.Language.Equals(language))
                        {
                            helpStructItems = languageCollectionOfHelpStructs.HelpStruct;
                            break;
                        }
                    }
                    if (helpStructItems != null)
                    {
                        // Merges and then saves the local sitemap once per language; nothing
                        // happens when SmM is null.
                        MergeLocalSearch searchJsonCreator = new MergeLocalSearch();
                        searchJsonCreator.MergeHelpForHelpStruct(helpStructItems);
                        SmM.SaveLocalSiteMap();
                    }
                }
            }

        }

        /// <summary>
        /// Downloads one archive synchronously through the shared channel, using the offline source
        /// path or the web base URI with the relative path appended. It returns true only when the
        /// channel reports a ready file and no exception.
        /// </summary>
        private bool DownloadHelp(string relativeHelpBookPath, Uri destinationPath)
        {
            bool helpDownloadFinished = false;

            HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(false);

            Uri helpTargetFile;
            if (HelpStandardization.Instance.OfflineHelpManagement)
                helpTargetFile = new Uri(HelpStandardization.Instance.OfflineHelpSourcePath, new Uri($"{relativeHelpBookPath}", UriKind.Relative));
            else
                helpTargetFile = new Uri(HelpStandardization.Instance.BaseWebUri, new Uri($"{relativeHelpBookPath}", UriKind.Relative));

            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            _dc.StartDownload(helpTargetFile, destinationPath.LocalPath);

            // Polls in 10 ms steps, blocking the calling thread until the channel is no longer
            // busy.
            while (_dc.IsBusy)
                System.Threading.Thread.Sleep(10);

            if (_dc.IsLocalFileReadyToUse && _dc.ExceptionCaughtDuringLastDownload == null)
            {
                helpDownloadFinished = true;
                HelpStandardization.Instance.ProgressedHelpBookStatusSuccessfullyDownloadedChanged(true);
            }

            return helpDownloadFinished;
        }

        /// <summary>
        /// Unpacks one archive into BaseFileUri/Product on a thread-pool task and deletes the zip
        /// when extraction works. It always ends by removing the book from the pending list and
        /// invoking callback with the updated status.
        /// </summary>
        internal async Task ExtractHelp(string zipPath, HelpBookStatus helpBookStatus, Action<HelpBookStatus> callback)
        {
            try
            {            
                    // Runs before the first await, so the book is already pending when
                    // InstallHelpBooks regains control.
                    AddExtractingHelp(helpBookStatus.NameOfHelpBook);
                    Uri uriHelpSourceFilePath = new Uri(HelpStandardization.Instance.Product, UriKind.Relative);
                    Uri destinationPath = new Uri(HelpStandardization.Instance.BaseFileUri, uriHelpSourceFilePath);
                    string zipRoot = string.Empty;

                    // ConfigureAwait(false) lets the rest of the method, including callback,
                    // continue on a pool thread instead of the caller's context.
                    await Task.Run(() =>
                    {
                        ExtractZip(zipPath, helpBookStatus, zipRoot, destinationPath);
                    }).ConfigureAwait(false);
                    try
                    {
                        File.Delete(zipPath);
                        // SuccessfullyProgressed is set only when both extraction and zip deletion
                        // succeed.
                        helpBookStatus.SuccessfullyProgressed = true;
                    }
                    catch (Exception e)
                    {
                        HelpBrickLogger.Error("Deletion of zip failed after extraction. Exception: " + e);
                        helpBookStatus.ExceptionCaughtDuringProgressing = e;
                        RemoveExtractingHelp(helpBookStatus.NameOfHelpBook);
                    }

                }
                catch (Exception e)
                {
                    helpBookStatus.ExceptionCaughtDuringProgressing = e;
                    RemoveExtractingHelp(helpBookStatus.NameOfHelpBook);
                }

                // Reached on success and on failure alike, so the pending entry is cleared and
                // callback gets the status even when extraction threw.
                RemoveExtractingHelp(helpBookStatus.NameOfHelpBook);
                callback(helpBookStatus);
            }

        /// <summary>
        /// Each entry is written to a path checked by GetEntryTargetPath against destinationPath.
        /// Before each write, the entry's directory is created under zipRoot, the folder three
        /// levels above the zip path; for Base\P\2.0\en\Guide\Manual.zip that is Base\P\2.0.
        /// </summary>
        private void ExtractZip(string zipPath, HelpBookStatus helpBookStatus, string zipRoot, Uri destinationPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    try
                    {
                        DirectoryInfo currentZipStructure = new DirectoryInfo(zipPath);

                        if (currentZipStructure.Parent?.Parent?.Parent != null) zipRoot = currentZipStructure.Parent.Parent.Parent.FullName;

                        string targetFilePath = GetEntryTargetPath(destinationPath.LocalPath, entry.FullName);

                        string entryPath = Path.GetDirectoryName(entry.FullName);
                        string combinedPath = Path.Combine(zipRoot, entryPath);

                        if (!Directory.Exists(combinedPath))
                            Directory.CreateDirectory(combinedPath);

                        // Entries with a compressed length of zero, such as directory entries, are
                        // skipped; existing files are overwritten.
                        if (entry.CompressedLength > 0)
                            entry.ExtractToFile(targetFilePath, true);
                    }
                    catch (Exception e)
                    {
                        // The first failing entry aborts the whole archive. The error is recorded,
                        // the book is removed from the pending list, and the rethrow travels
                        // through Task.Run into ExtractHelp's outer catch.
                        HelpBrickLogger.Error("Exception occurred while trying to extract zip. Exception: " + e);
                        helpBookStatus.ExceptionCaughtDuringProgressing = e;
                        RemoveExtractingHelp(helpBookStatus.NameOfHelpBook);
                        throw;
                    }

                }
            }
        }

        /// <summary>
        /// The three helpers below guard _extractingHelpOngoing with the same lock, because
        /// extraction tasks finish on pool threads while InstallHelpBooks polls.
        /// </summary>
        private void AddExtractingHelp(string name)
        {
            lock (_extractingHelpLock)
                _extractingHelpOngoing.Add(name);
        }

        private void RemoveExtractingHelp(string name)
        {
            lock (_extractingHelpLock)
                _extractingHelpOngoing.Remove(name);
        }

        private bool IsExtractingHelpOngoing()
        {
            lock (_extractingHelpLock)
                return _extractingHelpOngoing.Any();
        }

        /// <summary>
        /// Resolves an entry name against destinationRoot and throws IOException when the full path
        /// falls outside it. The root gets a trailing separator so that C:\Help cannot prefix-match
        /// C:\HelpOld. GetFullPath collapses .. segments, so with root C:\Base\P\ the entry
        /// ..\x.txt resolves to C:\Base\x.txt and is rejected. The prefix test ignores case.
        /// </summary>
        private static string GetEntryTargetPath(string destinationRoot, string entryName)
        {
            string root = Path.GetFullPath(destinationRoot);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            string targetPath = Path.GetFullPath(Path.Combine(root, entryName));
            if (!targetPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry '" + entryName + "' lies outside of the destination folder.");

            return targetPath;
        }
    }
}
