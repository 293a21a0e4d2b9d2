/*
 * Merges several search-data JSON files into one script file. Bundle deserializes each input and
 * drops null results, such as those from missing files. It renumbers reference keys so they are
 * unique across inputs, then merges help info, search words and stop words. It writes the JSON
 * wrapped in a jQuery ready call to SE_LoadSearchInformation. Renumbering must come before merging
 * because matches are deduplicated by key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class SearchCompressor
    {
        public void Bundle(IEnumerable<string> filenames, string targetFileName)
        {
            var directory = Path.GetDirectoryName(targetFileName);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (System.IO.File.Exists(targetFileName))
            {
                System.IO.File.Delete(targetFileName);
            }

            // ToArray materializes the inputs so the renumbering, which mutates these objects, is
            // seen by the later merge; a lazy sequence would deserialize fresh copies each time.
            var objs = this.Deserialize(filenames).ToArray();
            objs = objs.Where(x => x != null).ToArray();

            var si = this.Merge(objs);

            File.WriteAllText(targetFileName, BuildJavaScript(Serialize(si)), Encoding.UTF8);
        }

        private SearchInformation Merge(IEnumerable<SearchInformation> searchInfo)
        {
            this.IncrementHelpTopicCounter(searchInfo);

            // Help info keeps the first entry per HelpId, and words and stop words are merged by
            // Word, with null word lists skipped.
            var resultSearchInfo = new SearchInformation()
            {
                HelpInfo = searchInfo.SelectMany(x => x.HelpInfo).DistinctObjects(c => c.HelpId).ToArray(),
                SearchWords = Merge(searchInfo.Where(c => c.SearchWords != null).SelectMany(c => c.SearchWords)).ToArray(),
                StopWords = Merge(searchInfo.Where(c => c.StopWords != null).SelectMany(c => c.StopWords)).ToArray()
            };

            return resultSearchInfo;
        }

        /// <summary>
        /// Gives every reference across all inputs a new key from one running counter and moves
        /// each match to the new key of the reference that shared its old key in the same input.
        /// Example: input A has reference keys 1 and 2, and input B has key 1. These become 1, 2
        /// and 3, so B's matches keyed 1 become 3.
        /// </summary>
        private void IncrementHelpTopicCounter(IEnumerable<SearchInformation> searchInfo)
        {
            var counter = 1;
            foreach (var itemSearchInfo in searchInfo)
            {
                // Only this input's matches are searched, so equal old keys in other inputs are
                // untouched; the query is lazy and re-evaluated for each reference.
                var searchMatches = (itemSearchInfo.SearchWords ?? Enumerable.Empty<SearchWord>()).SelectMany(x => x.Matches);
                foreach (var searchHelpInfo in itemSearchInfo.HelpInfo)
                {
                    if (searchHelpInfo.ReferenceInfo != null)
                    {
                        foreach (var refInfo in searchHelpInfo.ReferenceInfo)
                        {
                            foreach (var match in searchMatches.Where(c => c.Key == refInfo.Key))
                            {
                                // The new key goes to OrgId rather than Key so that later
                                // references still compare against old keys; setting Key here
                                // could collide with a later reference whose old key equals a new
                                // number.
                                match.OrgId = counter;
                            }

                            refInfo.Key = counter;

                            counter++;
                        }
                    }
                }
            }

            // Second pass: once all references are renumbered, each match's new key replaces its
            // old one.
            foreach (var match in searchInfo.Where(x => x.SearchWords != null).SelectMany(x => x.SearchWords.SelectMany(y => y.Matches)))
            {
                match.Key = match.OrgId;
            }
        }

        private IEnumerable<SearchWord> Merge(IEnumerable<SearchWord> wordLists)
        {
            // Words from all inputs are grouped by text, their matches concatenated and
            // deduplicated by key, and the result sorted by word.
            return wordLists.GroupBy(y => y.Word).Select(x => new SearchWord(x.Key)
            {
                Matches = this.Merge(x.SelectMany(y => y.Matches))
            }).OrderBy(c => c.Word);
        }

        private IEnumerable<SearchMatch> Merge(IEnumerable<SearchMatch> matches)
        {
            return matches.DistinctObjects(c => c.Key);
        }

        private IEnumerable<SearchStopWord> Merge(IEnumerable<SearchStopWord> stopWords)
        {
            return stopWords.DistinctObjects(c => c.Word);
        }

        private string BuildJavaScript(string jsonData)
        {
            var str = new StringBuilder();

            str.AppendLine("$(document).ready(");
            str.AppendLine("   function()");
            str.AppendLine("   {");
            str.AppendLine("       SE_LoadSearchInformation(");
            str.Append(jsonData);
            str.AppendLine();
            str.AppendLine("       );");
            str.AppendLine("   }");
            str.AppendLine(");");

            return str.ToString();
        }

        private string Serialize(SearchInformation searchInfo)
        {
            return JsonConvert.SerializeObject(searchInfo);
        }

        private IEnumerable<SearchInformation> Deserialize(IEnumerable<string> filenames)
        {
            foreach (var item in filenames)
            {
                yield return Deserialize(item);
            }
        }

        private SearchInformation Deserialize(string searchDataFile)
        {
            var data = string.Empty;

            if (System.IO.File.Exists(searchDataFile))
            {
                data = File.ReadAllText(searchDataFile);
            }

            var resultObj = JsonConvert.DeserializeObject<SearchInformation>(data);

            return resultObj;
        }
    }
}
