using System;
using System.Collections.Generic;
using System.Linq;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Builds the absolute Uris of the standardized help: {base}/{product}/{version}/{language}/{book}/index.htm for a book,
    /// the topic of a help id or index entry from the book's list of help items (HelpBrick-sitemap.xml in the book folder),
    /// and {base}/{product}/{version}/LandingPages/{language}/[{vLp}/]index.htm for the landing pages.
    /// The base is BaseWebUri in online mode, else BaseFileUri.
    /// </summary>
    internal class ResolveHelpUri
    {
        /// <summary>
        /// Each book and landing page opens at this page; the item list is looked up next to it.
        /// </summary>
        private const string IndexPage = "index.htm";
        private const string HelpItemFile = "HelpBrick-sitemap.xml";
        private readonly GetIndexAndTopicLists _getIndexAndTopicLists = new GetIndexAndTopicLists();

        internal Uri AssembleHelpBookUri(string helpBook)
        {
            return AssembleUri($"{HelpStandardization.Instance.HelpLanguage}/{helpBook}/{IndexPage}");
        }

        internal Uri AssembleAbsoluteHelpTopicUri(Uri helpBookUri, string helpTopicId)
        {
            // The list file is resolved against the book Uri, so it replaces the last segment:
            // .../{language}/Book/index.htm gives .../{language}/Book/HelpBrick-sitemap.xml.
            return AssembleItemUri(helpBookUri, helpTopicId, _getIndexAndTopicLists.GetListOfHelpTopicAndUrls(new Uri(helpBookUri, HelpItemFile)));
        }

        internal Uri AssembleAbsoluteHelpIndexUri(Uri helpBookUri, string helpIndex)
        {
            return AssembleItemUri(helpBookUri, helpIndex, _getIndexAndTopicLists.GetListOfHelpIndexAndUrls(new Uri(helpBookUri, HelpItemFile)));
        }

        internal Uri AssembleLandingPageUri(string vLpPath)
        {
            // A null or empty vLpPath drops the segment and its slash, giving
            // LandingPages/{language}/index.htm rather than LandingPages/{language}//index.htm.
            return AssembleUri($"LandingPages/{HelpStandardization.Instance.HelpLanguage}/{(string.IsNullOrEmpty(vLpPath) ? string.Empty : vLpPath + "/")}{IndexPage}");
        }

        /// <summary>
        /// The topic of the help item with the id, relative to the book folder; the id itself if no item has it.
        /// </summary>
        private static Uri AssembleItemUri(Uri helpBookUri, string id, List<HelpItem> helpItems)
        {
            // The topic address is resolved against the book Uri, so a relative address replaces
            // the last segment index.htm.
            return new Uri(helpBookUri, helpItems.FirstOrDefault(item => item.HelpId == id).TopicWebAddress ?? id);
        }

        private static Uri AssembleUri(string relativePath)
        {
            var baseUri = HelpStandardization.Instance.OnlineMode ? HelpStandardization.Instance.BaseWebUri : HelpStandardization.Instance.BaseFileUri;
            return new Uri($"{baseUri.AbsoluteUri.TrimEnd('/')}/{HelpStandardization.Instance.Product}/{HelpStandardization.Instance.ProductVersion}/{relativePath}");
        }
    }
}
