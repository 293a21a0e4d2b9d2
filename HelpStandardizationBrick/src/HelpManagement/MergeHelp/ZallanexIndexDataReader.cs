/*
 * Merges several index data sets into one. Help info is deduplicated by HelpId. Index groups,
 * entries and sub-entries with equal names or keys are combined recursively and sorted. Each entry
 * reference is filled in with the layout, help id and title of the help topic that shares its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class ZallanexIndexDataReader
    {
        public IndexInformation Merge(IEnumerable<IndexInformation> idxs)
        {
            IndexInformation merged = new IndexInformation();

            merged.HelpInfo = idxs.SelectMany(x => x.HelpInfo).DistinctObjects(c => c.HelpId);

            // This is a lazy Select with side effects: each reference receives its owning topic's
            // HelpId whenever merged.HelpInfo is enumerated.
            merged.HelpInfo = merged.HelpInfo.Select(c => { c.ReferenceInfo =
                c.ReferenceInfo.Select(d => { d.HelpId = c.HelpId; return d; }); return c; });

            merged.IndexGroups = this.Merge(idxs.SelectMany(c => c.HelpInfo).SelectMany(c => c.ReferenceInfo),
                idxs.SelectMany(x => x.IndexGroups));

            return merged;
        }

        private IEnumerable<IndexEntryGroup> Merge(IEnumerable<IndexHelpTopic> helpReferenceInfo, IEnumerable<IndexEntryGroup> indexGroupLists)
        {
            // Groups from different inputs with the same GroupName become one group, sorted by
            // name.
            return indexGroupLists.GroupBy(y => y.GroupName).Select(x => new IndexEntryGroup()
            {
                GroupName = x.Key,
                IndexEntries = Merge(helpReferenceInfo, x.SelectMany(y => y.IndexEntries))

            }).OrderBy(c => c.GroupName);
        }

        private IEnumerable<IndexEntry> Merge(IEnumerable<IndexHelpTopic> helpReferenceInfo, IEnumerable<IndexEntry> entries)
        {
            IEnumerable<IndexEntry> result = Array.Empty<IndexEntry>();

            // Null or empty entry lists give an empty array, which also ends the recursion through
            // sub-entries.
            if(entries != null && entries.Any())
            {
                result = entries.GroupBy(y => y.Key)
                    .Select(x => new IndexEntry()
                    {
                        Key = x.Key,
                        ReferenceInfo = this.Merge(helpReferenceInfo, x.SelectMany(c => c.ReferenceInfo)),
                        SubEntries = this.Merge(helpReferenceInfo, x.SelectMany(y => y.SubEntries))

                    }).OrderBy(c => c.Key);
            }

            return result;
        }

        private IEnumerable<IndexEntryReference> Merge(IEnumerable<IndexHelpTopic> helpReferenceInfo, IEnumerable<IndexEntryReference> references)
        {
            return references.Select(x =>
            {
                // Looks up the first topic with the same Key among all inputs' references; if none
                // matches, all three fields become empty strings.
                x.FullLayout = helpReferenceInfo.FirstOrDefault(c => c.Key == x.Key)?.Reference ?? string.Empty;
                x.HelpId = helpReferenceInfo.FirstOrDefault(c => c.Key == x.Key)?.HelpId ?? string.Empty;
                x.Title = helpReferenceInfo.FirstOrDefault(c => c.Key == x.Key)?.Title ?? string.Empty;
                return x;
            });
        }
    }
}
