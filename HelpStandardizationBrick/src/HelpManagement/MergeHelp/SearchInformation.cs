/*
 * Defines the Json.NET shapes of merged search data: a SearchInformation root with helps, indexed
 * words and stop words, where each SearchHelpInfo carries its topics and breadcrumbs. Topic and
 * breadcrumb getters return an empty list instead of null, and empty topic lists are left out of
 * the output.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class SearchInformation
    {
        public SearchInformation()
        {
            // Only HelpInfo is preset, so "helps" is written even when empty, while "words" and
            // "stopwords" are omitted until assigned.
            HelpInfo = new List<SearchHelpInfo>();
        }

        [JsonProperty("helps", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<SearchHelpInfo> HelpInfo { get; set; }


        [JsonProperty("words", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<SearchWord> SearchWords { get; set; }


        [JsonProperty("stopwords", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<SearchStopWord> StopWords { get; set; }
    }

    internal class SearchHelpInfo
    {
        private IEnumerable<SearchHelpTopic> _referenceInfo;
        private IEnumerable<Breadcrumb> breadcrumbs;

        [JsonProperty("id")]
        public string HelpId { get; set; }

        [JsonProperty("ver")]
        public string HelpVersion { get; set; }

        [JsonProperty("lng")]
        public string HelpLanguage { get; set; }

        [JsonProperty("ttl")]
        public string HelpTitle { get; set; }

        [JsonProperty("n")]
        public string HelpName { get; set; }


        [JsonProperty("tpcs", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<SearchHelpTopic> ReferenceInfo
        {
            get
            {
                if (_referenceInfo == null)
                {
                    _referenceInfo = new List<SearchHelpTopic>();
                }
                return _referenceInfo;
            }
            set { _referenceInfo = value; }
        }

        /// <summary>
        /// Json.NET picks this up by name and skips "tpcs" when a help has no topics. Breadcrumbs
        /// lack such a check and are written as [] when empty.
        /// </summary>
        public bool ShouldSerializeReferenceInfo()
        {
            return ReferenceInfo.Any();
        }


        [JsonProperty("bc", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Breadcrumb> Breadcrumbs
        {
            get
            {
                if (breadcrumbs == null)
                {
                    breadcrumbs = new List<Breadcrumb>();
                }
                return breadcrumbs;
            }
            set { breadcrumbs = value; }
        }
    }

    internal class SearchHelpTopic
    {
        /// <summary>
        /// The numeric topic id is written as "id". OutId and HelpId below are ignored by
        /// serialization and never appear in the output.
        /// </summary>
        [JsonProperty("id")]
        public int Key { get; set; }

        [JsonIgnore]
        public string OutId { get; set; }

        [JsonIgnore]
        public string HelpId { get; set; }


        [JsonProperty("ttl")]
        public string Title { get; set; }

        [JsonProperty("tpc")]
        public string Reference { get; set; }

        /// <summary>
        /// Content and Context are written as "ct" and "cx" even when null, because no null
        /// handling is set on them.
        /// </summary>
        [JsonProperty("ct")]
        public string Content { get; set; }

        [JsonProperty("cx")]
        public string Context { get; set; }
    }
}
