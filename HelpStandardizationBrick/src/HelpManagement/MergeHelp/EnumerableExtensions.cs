/*
 * Two LINQ helpers that deduplicate by a selected key: one yields the distinct keys, the other the
 * first element of each key group, both in order of first appearance.
 */
using System.Collections.Generic;
using System.Linq;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal static class EnumerableExtensions
    {
        public static IEnumerable<TKey> Distinct<T, TKey>(this IEnumerable<T> source, System.Func<T, TKey> selector)
        {
            return source.GroupBy(selector).Select(x => x.Key);
        }

        public static IEnumerable<T> DistinctObjects<T, TKey>(this IEnumerable<T> source, System.Func<T, TKey> selector)
        {
            var grp = source.GroupBy(selector);
            foreach (var group in grp)
            {
                // Groups are never empty, so this is always the first item that produced the key;
                // for keys a, b, a it yields the first and second items.
                yield return group.FirstOrDefault();
            }
        }
    }
}
