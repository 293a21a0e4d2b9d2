using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using HelpStandardizationBrick.HelpManagement.MergeHelp;
using HelpStandardizationBrick.SiteMapHelpers;  
using JaldeMex.DownloadBrick;

namespace HelpStandardizationBrick.BL
{
    /// <summary>
    /// Service to merge all prior generated local <see cref="SearchInformation"/> and <see cref="IndexInformation"/>.
    /// </summary>
    internal class MergeLocalSearch
    {
        /// <summary>
        /// Struct used to get hold of all needed files to merge.
        /// </summary>
        public struct SearchElements
        {
            /// <summary>
            /// foldername to store search_data and index_data
            /// </summary>
            internal string SearchFolder;
            /// <summary>
            /// List of search_data to use for merging
            /// </summary>
            internal ObservableCollection<string> SearchFilesToMerge;
            /// <summary>
            /// List of index_data to use for merging
            /// </summary>
            internal ObservableCollection<string> IndexFilesToMerge;
        }

        /// <summary>
        /// Merge all prior generated local <see cref="SearchInformation"/> and <see cref="IndexInformation"/> and writes the merged data to a new file
        /// </summary>
        /// <param name="rootHelpStruct"></param>
        public void MergeHelpForHelpStruct(ObservableCollection<HelpStructItem> rootHelpStruct)
        {
            // Builds one merge job per HelpBook plus one for the whole tree. Each job writes
            // index_data.min.js and search_data.min.js into its own _search folder.
            ObservableCollection<SearchElements> searchElements = new ObservableCollection<SearchElements>();
            // rootHelpStruct must not be empty, because its first item decides the root folder for
            // all source file lookups.
            string rootSearchFolder = Path.GetDirectoryName(rootHelpStruct[0].RelativePath.Replace('\\', Path.DirectorySeparatorChar));

            void AddSearchElementsToCollection(HelpStructItem currentHelpStruct)
            {
                if (currentHelpStruct.HelpItemType == HelpStructItem.ItemType.HelpBook)
                    searchElements.Add(ReturnSearchElements(currentHelpStruct, rootSearchFolder)); //search structure found, retrieve data now
                foreach (HelpStructItem structItem in currentHelpStruct.HelpStructItemChilds)
                    AddSearchElementsToCollection(structItem);
            }

            // A synthetic folder item above the top level, so the root job collects the files of
            // every HelpBook in the tree.
            HelpStructItem rootHelpStructItem = new HelpStructItem(null) {RelativePath = rootSearchFolder, HelpStructItemChilds = rootHelpStruct, HelpItemType = HelpStructItem.ItemType.Folder};
            searchElements.Add(ReturnSearchElements(rootHelpStructItem, rootSearchFolder)); //add root search to search index merge

            foreach (HelpStructItem rootStruct in rootHelpStruct)
                AddSearchElementsToCollection(rootStruct);

            // Jobs lacking either index or search files are dropped, for example a HelpBook with
            // no HelpBook below it.
            RemoveEmptySearchElements(searchElements);

            foreach (SearchElements searchElement in searchElements)
            {
                IEnumerable<string> indexFilesToMerge = searchElement.IndexFilesToMerge;
                string indexNameToSave = Path.Combine(searchElement.SearchFolder, "index_data.min.js");
                IEnumerable<string> searchFilesToMerge = searchElement.SearchFilesToMerge;
                string searchNameToSave = Path.Combine(searchElement.SearchFolder, "search_data.min.js");

                // A failure is logged and the next job still runs. If the index merge throws, the
                // search merge of that job is skipped.
                try
                {
                    //merging index information as key-value-pair (grouped by indexname) and write output to file
                    IndexGroupCompressor indexGroupCompressor = new IndexGroupCompressor();
                    indexGroupCompressor.Bundle(indexFilesToMerge, indexNameToSave);

                    //merging search information as key-value-pair (grouped by indexname) and write output to file
                    SearchCompressor searchCompressor = new SearchCompressor();
                    searchCompressor.Bundle(searchFilesToMerge, searchNameToSave);
                }
                catch (Exception e)
                {
                    Logger.Error("Error while merging search and index. Exception: " + e);
                }
            }
        }

        private static void RemoveEmptySearchElements(ObservableCollection<SearchElements> searchElements)
        {
            // Removal happens in a second pass because changing a collection inside its own
            // foreach throws.
            ObservableCollection<SearchElements> searchElementsOnEmptyFolder = new ObservableCollection<SearchElements>();
            foreach (SearchElements searchElement in searchElements)
            {
                if (searchElement.IndexFilesToMerge.Any() == false || searchElement.SearchFilesToMerge.Any() == false)
                {
                    searchElementsOnEmptyFolder.Add(searchElement);
                }
            }

            foreach (SearchElements emptySearchElement in searchElementsOnEmptyFolder)
            {
                searchElements.Remove(emptySearchElement);
            }
        }

        /// <summary>
        /// Returns new particular filled structure containing Foldername and search- and indexfilenames
        /// </summary>
        /// <param name="currentHelpStructItem"></param>
        /// <param name="rootSearchFolder"></param>
        /// <returns></returns>
        private SearchElements ReturnSearchElements(HelpStructItem currentHelpStructItem, string rootSearchFolder)
        {
            string baseBaseFileUri = Path.Combine(HelpStandardization.Instance.BaseFileUri.LocalPath, HelpStandardization.Instance.Product, HelpStandardization.Instance.ProductVersion);
            // RelativePath is appended without a separator, so it is expected to start with a
            // backslash. Backslashes then become the platform separator.
            string searchFolder = Path.GetFullPath((baseBaseFileUri + currentHelpStructItem.RelativePath + "\\_search").Replace('\\', Path.DirectorySeparatorChar));
            string helpPath = Path.GetFullPath((baseBaseFileUri + currentHelpStructItem.RelativePath).Replace('\\', Path.DirectorySeparatorChar));

            ObservableCollection<string> searchFilesToMerge = new ObservableCollection<string>();
            ObservableCollection<string> indexFilesToMerge = new ObservableCollection<string>();

            void AddSearchAndIndexElementsToCollection(ObservableCollection<HelpStructItem> helpStructItemChildren)
            {
                foreach (HelpStructItem currentHelpStruct in helpStructItemChildren)
                {
                    // The existence test is on the folder of the item being collected for, not on
                    // the child book's folder.
                    if (currentHelpStruct.HelpItemType == HelpStructItem.ItemType.HelpBook && Directory.Exists(helpPath))
                    {
                        // Only the book's last folder name is used, so sources are looked up
                        // directly below the root folder. For example, a book at '\help\a\b' reads
                        // <base>\<root>\b\_search\search_data.json.
                        string lastFolderRelativePath = Path.GetFileName(currentHelpStruct.RelativePath.Replace('\\', Path.DirectorySeparatorChar));
                        string searchElementFileFullPath = Path.GetFullPath((baseBaseFileUri + @"\" + rootSearchFolder + @"\" + lastFolderRelativePath + @"\_search\search_data.json").Replace('\\', Path.DirectorySeparatorChar));
                        string indexElementFileFullPath = Path.GetFullPath((baseBaseFileUri + @"\" + rootSearchFolder + @"\" + lastFolderRelativePath + @"\_index\idx_data.json").Replace('\\', Path.DirectorySeparatorChar));
                        searchFilesToMerge.Add(searchElementFileFullPath);
                        indexFilesToMerge.Add(indexElementFileFullPath);
                    }
                    // Recursion continues below every child, HelpBook or not, so nested books are
                    // included as well.
                    AddSearchAndIndexElementsToCollection(currentHelpStruct.HelpStructItemChilds);
                }
            }

            AddSearchAndIndexElementsToCollection(currentHelpStructItem.HelpStructItemChilds); //searching all children down the tree
            return new SearchElements {SearchFolder = searchFolder, SearchFilesToMerge = searchFilesToMerge, IndexFilesToMerge = indexFilesToMerge};
        }
    }
}
