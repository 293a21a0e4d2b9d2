using HelpStandardizationBrick.SiteMapHelpers;
using JaldeMex.DownloadBrick;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace HelpStandardizationBrick.BL
{
    /// <summary>
    /// This merges the server sitemap into the local one, builds the HelpStructItem trees and
    /// writes the XML and JS maps.
    /// </summary>
    internal class SiteMapManager
    {
        /// <summary>
        /// This always ends with a slash, because file names are appended to it by string
        /// concatenation.
        /// </summary>
        private Uri _localHelpVersionPath;

        #region Constants
        // sitemap file name
        private const string HelpBrickSiteMapFileName = "HelpBrick-sitemap.xml";
        private const string SiteMapManagement = "SiteMapManagement";
        private const string NoHelpFound = "NoHelpFound";

        //xml element names correspond to actual sitemap structure elements
        private const string XEleRoot = "HelpBrickStructureFile";
        private const string XEleLanguage = "Language";
        private const string XEleStructureInfo = "StructureInfo";
        private const string XEleFolder = "Folder";
        private const string XEleHelpBook = "HelpBook";
        private const string XEleVisibility = "HelpBookVisibility";
        private const string XEleTitle = "Title";
        private const string XEleHelpBookDownloadPath = "RelativePath";
        private const string XEleHelpBookFolderSize = "FolderSize";
        private const string XEleHelpbookVersion = "HelpBookReferenceNumber";
        private const string XEleHelpbookNewestVersion = "HelpBookNewestReferenceNumber";

        private const string XEleVersion = "Version";

        // the attributes are specified with a @-notation for some reason.
        private const string XAttrValue = "value";

        //growth 2.2
        private const string XEleProduct = "HelpProduct";

        private const string XAttrId = "id";
        private const string XAttrInstalled = "installed";
        private const bool Installed = true;
        private const string XEleProductTitle = "Product";

        private const string XEleShortDescription = "ShortDescription";

        #endregion


        /// <summary>
        /// The dictionary is used to keep the elements of the HelpBooks in ServerSide SiteMap to keep track on the up to date HelpBooks
        /// </summary>
        internal readonly Dictionary<string, XElement> BookXElements = new Dictionary<string, XElement>();
        //2.2
        internal ObservableCollection<LanguageCollectionOfHelpStructs> LanguageStructItems = new ObservableCollection<LanguageCollectionOfHelpStructs>();

        /// <summary>
        /// Constructor
        /// </summary>
        internal SiteMapManager()
        {
            // Loading, merging and writing all happen here. Errors are logged inside and never
            // thrown, so BookXElements may stay empty.
            SaveLocalSiteMap();
        }

        /// <summary>
        /// Downloads to sitemap folder then returns values.
        /// Return null on exceptions and empty map.
        /// </summary>
        private XDocument GetSiteMapAsXDocument(string siteMapPath)
        {
            XDocument map = null;

            // GetFullPath throws on an invalid path. Only the outer catch of SaveLocalSiteMap
            // handles that.
            siteMapPath = Path.GetFullPath(siteMapPath);

            // read. return
            if (File.Exists(siteMapPath))
            {
                try
                {
                    map = XDocument.Load(siteMapPath);
                }
                catch (Exception e)
                {
                    // maybe connection problems, maybe access rights. Don't try to download it again. The rest can be handled upstream
                    Logger.Fatal("Source SiteMap cold not be read. Exception: " + e);

                    // If site map file exists but could not be read first try to delete it an then try to reload it.
                    // This is to ensure that we try to download it again when offline help is being managed 
                    // the next time. This way we avoid getting stuck with a corrupted version.
                    try
                    {
                        // Deleting the unreadable file lets the next run copy the server map again
                        // instead of failing on the same file.
                        File.Delete(siteMapPath);
                    }
                    catch (Exception deleteException)
                    {
                        HelpBrickLogger.Error("Trying to delete corrupted site Map file also failed with exception: " + deleteException);
                    }
                }
            }
            else
            {
                Logger.Fatal("Source SiteMap was not found. Map is null.");
            }
            // Null means missing or unreadable. Callers must handle it.
            return map;
        }


        /// <summary>
        /// Returns null when the server map is missing, has no root or a wrong root, or when an
        /// exception occurs. Otherwise the local map is edited in place and returned.
        /// </summary>
        public XDocument CompareServerSiteMapToLocalSiteMap(XDocument serverMap, XDocument localMap)
        {
            XDocument newLocalMap = null;

            try
            {
                bool isServerMapValid = true;

                if (serverMap?.Root == null)
                {
                    HelpBrickLogger.Error("server site map doesn't contain a root element");
                    isServerMapValid = false;
                }
                else
                {
                    if (!serverMap.Root.Name.LocalName.Equals(XEleRoot))
                    {
                        HelpBrickLogger.Error("server site map root name doesn't match with expected root name");
                        isServerMapValid = false;
                    }
                }

                if (isServerMapValid)
                {
                    // if the local copy doesn't have a root, or a wrong root, then we have an error and try to just be the server copy.
                    if (localMap?.Root == null || !localMap.Root.Name.LocalName.Equals(XEleRoot))
                    {
                        Logger.Warn("local site map doesn't have root or root name doesn't match with expected root name, copying server map");
                        // The old local content and its root attributes are discarded. The map is
                        // rebuilt from the server children.
                        localMap = new XDocument(new XElement(XEleRoot));
                        foreach (XElement child in serverMap.Root.Elements())
                        {
                            AddContentAsChild(child, localMap.Root);
                        }
                    }

                    //go on processing beginning with the Root-Element
                    ProcessRootLevel(serverMap.Root, localMap.Root);
                    newLocalMap = localMap;
                }
            }
            catch (Exception abc)
            {
                HelpBrickLogger.Error("Error during the comparison of site maps. Exception: " + abc);
            }
            return newLocalMap;
        }


        //sets an new Element/node as child of another element
        private static XElement AddContentAsChild(XElement content, XElement parent)
        {
            XElement c1 = new XElement(content);
            parent.Add(c1);

            return c1;
        }



        #region comparison of XElements of Server and Local SiteMap

        //processes the language specific content and adds it to a List of StructItems for StructItem-Tree representations
        /// <summary>
        /// Processes the version elements into the individual language specific StructItem-Trees within the LanguageStructItems list
        /// </summary>
        /// <param name="serverVersion"></param>
        /// <param name="localVersion"></param>
        /// <param name="parent">parent will be the productStructItem</param>
        private void ProcessVersionLevel(XElement serverVersion, XElement localVersion, HelpStructItem parent)
        {
            foreach (XElement versionElementChild in serverVersion.Elements())
            {
                switch (versionElementChild.Name.LocalName)
                {
                    case XEleLanguage:
                        {
                            HelpStructItem languageStructItem = new HelpStructItem(parent);
                            // Any local child with the same "value" attribute matches, whatever
                            // its element name. When both sides lack the attribute, null equals
                            // null and that child matches.
                            IEnumerable<XElement> existingLanguageXmlElements = localVersion.Elements().Where(x => x.Attribute(XAttrValue)?.Value == versionElementChild.Attribute(XAttrValue)?.Value);
                            XElement localVersionLanguageElement = existingLanguageXmlElements.Any() ? existingLanguageXmlElements.First() : AddContentAsChild(versionElementChild, localVersion);
                            TryMapLanguagePropertiesToStructItemProperty(localVersionLanguageElement, languageStructItem);
                            XElement serverStructureInfoElement = versionElementChild.Element(XEleStructureInfo);
                            if (serverStructureInfoElement == null)
                            {
                                Logger.Warn("server sitemap doesn't have a structureInfo element");
                                // Returning leaves the whole loop, so the remaining languages of
                                // this version are skipped too. The language element already added
                                // to the local map stays.
                                return;
                            }
                            XElement localVersionLanguageStructureInfoElement = localVersionLanguageElement.Element(XEleStructureInfo) ?? AddContentAsChild(serverStructureInfoElement, localVersionLanguageElement);

                            ProcessStructureLevel(serverStructureInfoElement, localVersionLanguageStructureInfoElement, languageStructItem);
                            // The language is listed only after its whole structure is built, and
                            // the list is never cleared.
                            LanguageStructItems.Add(new LanguageCollectionOfHelpStructs { HelpStruct = languageStructItem.HelpStructItemChilds, Language = languageStructItem.Description });
                        }
                        break;
                    default:
                        // Each non-language child reassigns Name and Description of the version
                        // item, so the last such child wins.
                        TryMapVersionPropertiesToStructItemProperty(versionElementChild, parent);
                        break;
                }
            }
        }

        private static void TryMapLanguagePropertiesToStructItemProperty(XElement languageElement, HelpStructItem languageStructItem)
        {
            languageStructItem.Name = languageElement.Attribute(XAttrId)?.Value;
            languageStructItem.Description = languageElement.Attribute(XAttrValue)?.Value;
        }

        /// <summary>
        /// Performs Comparison of the serverside SiteMap with Local SiteMap to check for Updates
        /// </summary>
        /// <param name="serverStructureParentElement"></param>
        /// <param name="localStructureParentElement"></param>
        /// <param name="parent"> Represents the HelpStructItemTree</param>
        private void ProcessStructureLevel(XElement serverStructureParentElement, XElement localStructureParentElement, HelpStructItem parent)
        {
            foreach (XElement child in serverStructureParentElement.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case XEleFolder:
                        ProcessFolderElement(child, localStructureParentElement, parent);
                        break;
                    case XEleHelpBook:
                        ProcessHelpBookElement(child, localStructureParentElement, parent);
                        break;
                }
            }
        }

        /// <summary>
        /// Processes HelpBoook Elements.
        /// Starts a Comparison of ServerSide HelpBooks to Local HelpBooks if already downloaded.
        /// In Case a HelpBook is not downloaded, the Node is removed and is added as new node because Version cannot be compared
        /// The HelpBook Node is mapped In StructItem Element
        /// The reference of HelpbookNode is stored in the Help book Dictionary
        /// </summary>
        /// <param name="serverStructureElement"></param>
        /// <param name="localStructureParentElement"></param>
        /// <param name="parent"></param>
        private void ProcessHelpBookElement(XElement serverStructureElement, XElement localStructureParentElement, HelpStructItem parent)
        {
            // this is the version in the structure item tree. It has a helpbook element.
            HelpStructItem bookStructItem = new HelpStructItem(parent);

            // this will be the version in the local DetailPage Map.
            IEnumerable<XElement> existingHelpBookXmlElements = localStructureParentElement.Elements().Where(x => x.Attribute(XAttrId)?.Value == serverStructureElement.Attribute(XAttrId)?.Value);
            // Books match by id. With duplicate local ids, the first one wins. Missing ids on both
            // sides match each other.
            XElement localHelpBookElement = existingHelpBookXmlElements.Any() ? existingHelpBookXmlElements.First() : AddContentAsChild(serverStructureElement, localStructureParentElement);

            // is downloaded: modify by comparison with server side site map (current version)
            if (IsLocallyDownloaded(localHelpBookElement))
            {
                SetVisibility(localHelpBookElement, true);
                CompareBookReleaseDate(serverStructureElement, localHelpBookElement, bookStructItem);
            }
            // is not downloaded: take server-side check it
            else
            {
                // we need to remove it so the new version can be added at the index of the HelpBook
                localHelpBookElement.Remove();
                localHelpBookElement = AddContentAsChild(serverStructureElement, localStructureParentElement);
                SetVisibility(localHelpBookElement, false);
            }
            // Downloaded and non-downloaded books are both registered, so the dictionary covers
            // every book in the merged map.
            RegisterBookInDictionary(localHelpBookElement);
            // put the map entry into the structure item tree
            TryMapBookPropertiesToStructItem(localHelpBookElement, bookStructItem);
        }

        private void RegisterBookInDictionary(XElement localHelpBook)
        {
            string helpBookId = localHelpBook.Attribute(XAttrId)?.Value;
            // A book without id is left out. UpdateBookReferenceNumber and SetBookVisibility
            // cannot reach it.
            if (helpBookId != null)
            {
                if (BookXElements.ContainsKey(helpBookId))
                {
                    BookXElements.Remove(localHelpBook.Attribute(XAttrId).Value);
                }
                // The same id seen again replaces the earlier element, so the last occurrence
                // wins.
                BookXElements.Add(localHelpBook.Attribute(XAttrId).Value, localHelpBook);
            }
        }

        /// <summary>
        /// Processes the Folder Element of the ServerSIde SiteMap. This comparison is needed when the ONline Site Map is updated.
        /// 
        /// </summary>
        /// <param name="serverStructureElement"></param>
        /// <param name="localStructureParentElement"></param>
        /// <param name="parent"></param>
        private void ProcessFolderElement(XElement serverStructureElement, XElement localStructureParentElement, HelpStructItem parent)
        {
            // this is the version in the structure item tree. It has a helpbook element.
            HelpStructItem folderStructItem = new HelpStructItem(parent);

            // this will be the version in the local DetailPage Map.
            IEnumerable<XElement> existingFolderXmlElements = localStructureParentElement.Elements().Where(x => x.Attribute(XAttrId)?.Value == serverStructureElement.Attribute(XAttrId)?.Value);
            XElement localFolderElement = existingFolderXmlElements.Any() ? existingFolderXmlElements.First() : AddContentAsChild(serverStructureElement, localStructureParentElement);

            TryMapFolderElementPropertiesToStructItemProperty(localFolderElement, folderStructItem);
            // rekursiv aufrufen
            ProcessStructureLevel(serverStructureElement, localFolderElement, folderStructItem);
        }

        /// <summary>
        /// Set visibility of the Help according to the availability and version number of help Book
        /// </summary>
        /// <param name="localHelpbook"></param>
        /// <param name="visible"></param>
        private static void SetVisibility(XElement localHelpbook, bool visible)
        {
            // A missing visibility element is not created. Values are written as "true" or
            // "false".
            if (localHelpbook?.Element(XEleVisibility) != null)
            {
                localHelpbook.Element(XEleVisibility).Value = visible.ToString().ToLowerInvariant();
            }
        }

        private static void TryMapFolderElementPropertiesToStructItemProperty(XElement serverFolderElement, HelpStructItem structItem)
        {
            structItem.Name = serverFolderElement.Element(XEleTitle)?.Value;
            structItem.Description = serverFolderElement.Element(XEleShortDescription)?.Value;
            // Folders are never checked and never flagged for update. Only books carry these
            // states.
            structItem.HelpItemType = HelpStructItem.ItemType.Folder;
            structItem.IsChecked = false;
            structItem.IsUpdateAvailable = false;
            string helpBookFolderPath = serverFolderElement.Element(XEleHelpBookDownloadPath)?.Value;
            structItem.RelativePath = RemoveVersionFromPath(helpBookFolderPath);
        }

        private void TryMapBookPropertiesToStructItem(XElement localHelpbookElement, HelpStructItem bookStructItem)
        {
            bookStructItem.Name = localHelpbookElement.Element(XEleTitle)?.Value;
            bookStructItem.Description = localHelpbookElement.Element(XEleShortDescription)?.Value;
            string helpBookFolderPath = localHelpbookElement.Element(XEleHelpBookDownloadPath)?.Value;
            bookStructItem.RelativePath = RemoveVersionFromPath(helpBookFolderPath);
            bookStructItem.IsDownloaded = IsLocallyDownloaded(localHelpbookElement);
            // A book is pre-checked exactly when it is downloaded.
            bookStructItem.IsChecked = bookStructItem.IsDownloaded;
            bookStructItem.HelpItemType = HelpStructItem.ItemType.HelpBook;
            // A missing FolderSize gives 0. Non-numeric text throws, and the catch in
            // ProcessRootLevel then stops all remaining processing.
            bookStructItem.Size = Convert.ToInt64(localHelpbookElement.Element(XEleHelpBookFolderSize)?.Value);
            bookStructItem.Id = localHelpbookElement.Attribute(XAttrId)?.Value;
        }

        // versions and help book names are not renameable result in path's like this: TVDA/V1.0/FR/FR-helpBookOne/...
        // path's are known from the bottom up. So the InstallDir 
        // should always be known by this point and only needs to 
        // be added in the diretory method. removing the version folder 
        // with names unknown.

        private static string RemoveVersionFromPath(string relativePath)
        {
            string path = "";

            if (!string.IsNullOrEmpty(relativePath))
            {
                int indexOfFirstSlash = relativePath.IndexOf('\\');
                // Keeps everything from the first backslash on, the backslash included. For
                // example, "V1.0\FR\FR-bookOne" becomes "\FR\FR-bookOne". A non-empty path without
                // a backslash gives IndexOf -1, and Substring(-1) throws.
                path = relativePath.Substring(indexOfFirstSlash);
            }

            return path;
        }


        private void CompareBookReleaseDate(XElement serverHelpBook, XElement localHelpBook, HelpStructItem bookStructItem)
        {
            // get the correct directory
            DirectoryInfo bookDirectory = new DirectoryInfo(Path.Combine(Directory.GetParent(_localHelpVersionPath.LocalPath)?.Parent?.FullName ?? string.Empty, localHelpBook.Element(XEleHelpBookDownloadPath)?.Value ?? string.Empty));

            // Because the LocalPath ends in a separator, Directory.GetParent returns the version
            // folder itself and .Parent returns the product folder. RelativePath still starts with
            // its version segment, so it is joined at the product level. When no such folder
            // exists, IsUpdateAvailable keeps its previous value. A book present only as a PDF
            // never gets this check.
            if (Directory.Exists(bookDirectory.FullName))
            {
                string book = string.Empty;
                //base of date check: for every html - file (file in file folder) check the validation value or until the first valid value is detected
                string pattern = "<p class=\"footer-partno\">";

                //get all html fies in subfolder
                FileInfo[] files = bookDirectory.GetFiles("*.htm*", SearchOption.AllDirectories);

                int indexOfPartno;

                // "*.htm*" matches .htm and .html in all subfolders. The first file with a
                // non-empty footer decides the result.
                foreach (FileInfo file in files)
                {
                    string fileContent = File.ReadAllText(file.FullName);

                    // Both sides are lowered, so the tag matches regardless of case.
                    indexOfPartno = fileContent.ToLower().IndexOf(pattern.ToLower(), StringComparison.Ordinal);

                    if (indexOfPartno >= 0)
                    {
                        //move inside the pagee for the footer
                        indexOfPartno = indexOfPartno + pattern.Length;

                        // pos of the end of this start element in the rest of the string. < (to + pattern.Length) by definition
                        int indexOfPatternEnd = fileContent.Substring(indexOfPartno).ToLower().IndexOf("</p>", StringComparison.Ordinal);

                        // indexOfPatternEnd counts from just after the opening tag, so it serves
                        // as the length. For example, <p class="footer-partno"> 12 </p> yields
                        // "12".
                        if (indexOfPartno >= 0 && indexOfPatternEnd >= 0)
                        {
                            book = fileContent.Substring(indexOfPartno, indexOfPatternEnd).Replace("\r", "").Replace("\n", "").Trim();
                            if (book != string.Empty)
                                break;
                        }
                    }
                }

                // This is a culture string comparison, not a numeric one, so "9" ranks above "10"
                // and server "10" against local "9" shows no update. A missing server number
                // compares as null, which is lower than any text.
                int comparisonResult = string.Compare(serverHelpBook.Element(XEleHelpbookVersion)?.Value, book, StringComparison.InvariantCulture);
                // No footer found in any file means the local number is unknown, so an update is
                // always offered.
                bookStructItem.IsUpdateAvailable = comparisonResult > 0 || book == string.Empty; // rc string empty is there because no html with footer could be found
                if (bookStructItem.IsUpdateAvailable)
                {
                    // store new version in local help book element (for xml and changing the property in the item)
                    if (localHelpBook.Element(XEleHelpbookNewestVersion) == null)
                    {
                        // The server number is kept as the newest one. UpdateBookReferenceNumber
                        // later copies it into HelpBookReferenceNumber.
                        XElement helpBookNewestVersion = new XElement(XEleHelpbookNewestVersion)
                        { Value = serverHelpBook.Element(XEleHelpbookVersion).Value };

                        localHelpBook.Add(helpBookNewestVersion);
                    }
                    else
                    {
                        localHelpBook.Element(XEleHelpbookNewestVersion).Value = serverHelpBook.Element(XEleHelpbookVersion).Value;
                    }
                }
            }
        }


        /// <summary>
        /// A HelpBook is available locally if it has been downloaded to the localHelp directory.
        /// The folder need to be already in the local sitemap.
        /// </summary>
        /// <param name="localHelpBook">the HelpBook-XElement of the local map</param>
        /// <returns></returns>
        internal bool IsLocallyDownloaded(XElement localHelpBook)
        {
            // For example, "V1.0\FR\book" becomes ".\FR\book" and resolves below the current
            // version folder, whatever version the map names. A book without RelativePath resolves
            // to the version folder itself, so it counts as downloaded whenever that folder
            // exists.
            Uri relativePath = new Uri("." + RemoveVersionFromPath(localHelpBook.Element(XEleHelpBookDownloadPath)?.Value), UriKind.Relative);
            Uri absoluteHelpbookFolderPath = new Uri(_localHelpVersionPath, relativePath);
            string helpbookFolderPath = absoluteHelpbookFolderPath.LocalPath;
            // A file named like the book folder plus ".pdf" also counts as a download.
            string helpbookPdfPath = helpbookFolderPath + ".pdf";
            return Directory.Exists(helpbookFolderPath) || File.Exists(helpbookPdfPath);
        }

        #endregion


        /// <summary>
        /// creates a correct js object from the Local sitemap
        /// necessary for interface on html pages
        /// </summary>
        /// <param name="localSiteMap"></param>
        private void TransformXmlSiteMapToJsSiteMap(XDocument localSiteMap)
        {
            // This writes HelpBrick-sitemap.js next to the XML map.
            string tempSitemapPath = Path.Combine(_localHelpVersionPath.LocalPath, HelpBrickSiteMapFileName.Replace(".xml", ".js"));

            string convertedSitemapfile;

            using (MemoryStream sitemapStream = new MemoryStream())
            {
                // The writer is not disposed. The Flush before the rewind is what moves its output
                // into the stream.
                XmlWriter writer = XmlWriter.Create(sitemapStream, new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Encoding = Encoding.UTF8,
                    Indent = false,
                    NewLineOnAttributes = false
                });

                // The reader is created first but reads only after the stream is rewound to 0. It
                // detects and skips the UTF-8 preamble that the writer emits.
                using (StreamReader reader = new StreamReader(sitemapStream, Encoding.UTF8))
                {
                    localSiteMap.Save(writer);
                    writer.Flush();
                    sitemapStream.Position = 0;
                    convertedSitemapfile = reader.ReadToEnd();
                }
            }

            // Backslashes must be doubled before quotes are escaped. Otherwise the backslash added
            // in front of each quote would be doubled as well.
            convertedSitemapfile = convertedSitemapfile.Replace("\\", "\\\\"); // backslash escapen
            convertedSitemapfile = convertedSitemapfile.Replace("\"", "\\\""); // Fertigungslos\"-Schaltschrank Vorschriften
            // Only Environment.NewLine sequences are removed. With Indent off, the writer adds
            // none of its own.
            convertedSitemapfile = convertedSitemapfile.Replace(Environment.NewLine, string.Empty); // newline

            // The result is a JS statement holding the whole sitemap as one string. For example, a
            // title a"b\c becomes a\"b\\c.
            string jsobj = "var se_helpBrickConfigXmlStr = \"" + convertedSitemapfile + "\";";

            using (StreamWriter writer = new StreamWriter(tempSitemapPath, false, Encoding.UTF8))
            {
                writer.Write(jsobj);
                writer.Flush();
            }
        }


        /// <summary>
        /// Updates the sitemap according to a successful update of a helpbook.
        /// </summary>
        /// <param name="helpBookId">Identifies the helpbook in the sitemap</param>
        public void UpdateBookReferenceNumber(string helpBookId)
        {
            if (!string.IsNullOrEmpty(helpBookId) && BookXElements.ContainsKey(helpBookId))
            {
                BookXElements.TryGetValue(helpBookId, out XElement bookXElement);
                // This requires HelpBookNewestReferenceNumber, which CompareBookReleaseDate writes
                // only after it has flagged an update.
                bookXElement.Element(XEleHelpbookVersion).Value = bookXElement.Element(XEleHelpbookNewestVersion).Value;
            }
        }

        public void SetBookVisibility(string helpBookId, bool visible)
        {
            if (!string.IsNullOrEmpty(helpBookId) && BookXElements.ContainsKey(helpBookId))
            {
                BookXElements.TryGetValue(helpBookId, out XElement bookXElement);
                // The book must carry a HelpBookVisibility element. Unlike SetVisibility, nothing
                // is checked here.
                bookXElement.Element(XEleVisibility).Value = visible.ToString().ToLowerInvariant();
            }
        }

        public void SaveLocalSiteMap()
        {
            try
            {
                string systemTemporaryDirectory = Path.GetTempPath();
                _localHelpVersionPath = new Uri(HelpStandardization.Instance.BaseFileUri, new Uri(@"./" + HelpStandardization.Instance.Product + "/" + HelpStandardization.Instance.ProductVersion + @"/", UriKind.Relative));

                if (!Directory.Exists(_localHelpVersionPath.LocalPath))
                {
                    // When no installed help exists for this product and version, a NoHelpFound
                    // folder under the temp directory takes its place.
                    Uri noHelpFoundDirectory = new Uri(systemTemporaryDirectory + HelpStandardization.Instance.Product + @"/" + HelpStandardization.Instance.ProductVersion + @"/" + NoHelpFound + @"/");

                    Directory.CreateDirectory(noHelpFoundDirectory.LocalPath);
                    _localHelpVersionPath = noHelpFoundDirectory;
                }

                //ready for later webserver downloads
                Uri mapDownloadPath = new Uri(systemTemporaryDirectory + HelpStandardization.Instance.Product + @"/" + HelpStandardization.Instance.ProductVersion + @"/" + SiteMapManagement + @"/" + HelpBrickSiteMapFileName);
                // The local map lives in the version folder. The server map is read from the
                // SiteMapManagement folder under the temp directory.
                Uri localSitemapDirectory = new Uri(_localHelpVersionPath?.ToString() + HelpBrickSiteMapFileName);

                XDocument serverSiteMap = GetSiteMapAsXDocument(mapDownloadPath.LocalPath);
                // if the file of the local site map isn't existing: copy the one from the server
                // must be at this position to avoid that the local sitemap doesn't have a change-able node
                if (!File.Exists(localSitemapDirectory.LocalPath) && File.Exists(mapDownloadPath.LocalPath))
                {
                    // This must run before the local map is read. On a first run the local map
                    // then equals the server map, and every element finds its local match by id.
                    File.Copy(mapDownloadPath.LocalPath, localSitemapDirectory.LocalPath, true);
                }

                XDocument localSiteMap = GetSiteMapAsXDocument(localSitemapDirectory.LocalPath);

                // we don't want to risk breaking anything - even when the server side site map is broken
                localSiteMap = CompareServerSiteMapToLocalSiteMap(serverSiteMap, localSiteMap);

                // When the comparison returned null, this call throws and the catch below logs it.
                // Neither the XML nor the JS file is written then. The path is built by
                // concatenation, which needs the trailing slash on _localHelpVersionPath.
                localSiteMap.Save(_localHelpVersionPath.LocalPath + HelpBrickSiteMapFileName);

                TransformXmlSiteMapToJsSiteMap(localSiteMap);
            }
            catch (Exception e)
            {
                HelpBrickLogger.Error("Failed to save local SiteMap. Exception: " + e);
            }
        }



        /// <summary>
        /// Verifies that the product has the versions under the product
        /// </summary>
        /// <param name="serverProduct"></param>
        /// <param name="localProduct"></param>
        /// <param name="parent"></param>
        private void ProcessProductLevel(XElement serverProduct, XElement localProduct, HelpStructItem parent)
        {
            foreach (XElement productElementChild in serverProduct.Elements())
            {
                switch (productElementChild.Name.LocalName)
                {
                    case XEleVersion:
                        {
                            HelpStructItem versionStructItem = new HelpStructItem(parent);
                            // A version must match on both "value" and "id". The first match wins.
                            IEnumerable<XElement> existingVersionXmlElements = localProduct.Elements().Where(x => x.Attribute(XAttrValue)?.Value == productElementChild.Attribute(XAttrValue)?.Value).Where(x => x.Attribute(XAttrId)?.Value == productElementChild.Attribute(XAttrId)?.Value);
                            XElement localVersionElement = existingVersionXmlElements.Any() ? existingVersionXmlElements.First() : AddContentAsChild(productElementChild, localProduct);
                            // Properties come from the server element here, while products,
                            // folders and books are mapped from their local elements.
                            TryMapVersionPropertiesToStructItemProperty(productElementChild, versionStructItem);
                            ProcessVersionLevel(productElementChild, localVersionElement, versionStructItem);
                        }

                        break;
                }
            }
        }

        private static void TryMapVersionPropertiesToStructItemProperty(XElement versionElementChild, HelpStructItem versionStructItem)
        {
            versionStructItem.Name = versionElementChild.Element(XEleProductTitle)?.Value;
            versionStructItem.Description = versionElementChild.Element(XEleShortDescription)?.Value;
        }

        /// <summary>
        /// Start Level of comparison of Server Site map with Local Site map. This actually starts with the Level of the products.
        /// </summary>
        /// <param name="serverRoot">Root of the site map</param>
        /// <param name="localRoot">Root of the local site amp</param>
        private void ProcessRootLevel(XElement serverRoot, XElement localRoot)
        {
            try
            {
                // check or add if the files were installed, to recognice previous installed files
                if (localRoot.Attribute(XAttrInstalled) != null)
                {
                    // bool.ToString gives "True" with a capital letter, unlike the lower-cased
                    // visibility values.
                    localRoot.Attribute(XAttrInstalled).Value = Installed.ToString();
                }
                else
                {
                    localRoot.Add(new XAttribute(XAttrInstalled, Installed.ToString()));
                }

                // A root with zero children also stops here. The installed attribute has been set
                // already.
                if (serverRoot.Elements().Count() != 1)
                {
                    HelpBrickLogger.Error("More than one element was found under the root folder ('HelpBrickStructureFile') in the sitemap");
                    return;
                }

                foreach (XElement serverProduct in serverRoot.Elements())
                {
                    // takes only product
                    if (serverProduct.Name.LocalName.Equals(XEleProduct))
                    {
                        // the top folder in structure sitemap StructItem tree
                        HelpStructItem productStructItem = new HelpStructItem(null);

                        // Products match by id. When no match exists, the server product is copied
                        // into the local root.
                        IEnumerable<XElement> existingProductXmlElements = localRoot.Elements().Where(x => x.Attribute(XAttrId)?.Value == serverProduct.Attribute(XAttrId)?.Value);
                        XElement localProductElement = existingProductXmlElements.Any() ? existingProductXmlElements.First()
                            : AddContentAsChild(serverProduct, localRoot);

                        TryMapProductPropertiesToStructItemProperty(localProductElement, productStructItem);
                        ProcessProductLevel(serverProduct, localProductElement, productStructItem);
                    }
                }
            }
            catch (Exception exception)
            {
                HelpBrickLogger.Error("Exception during processing of Site map Root level. Exception: " + exception);
            }
        }

        private void TryMapProductPropertiesToStructItemProperty(XElement productElement, HelpStructItem productStructItem)
        {
            productStructItem.Name = productElement.Element(XEleProductTitle)?.Value;
            productStructItem.Description = productElement.Element(XEleShortDescription)?.Value;
        }



    }
}
