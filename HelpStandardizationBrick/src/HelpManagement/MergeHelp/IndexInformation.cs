/*
 * Defines the Json.NET shapes of merged index data. An IndexInformation root holds helps, each an
 * IndexHelpInfo with breadcrumbs and topics, and named groups of IndexEntry trees whose entries
 * point to topics through IndexEntryReference. Collection getters create an empty list on first
 * read, so they never return null, and paired ShouldSerialize methods drop those lists from the
 * JSON when they are empty. Properties marked JsonIgnore are not written; they hold help ids and
 * layouts that feed derived values such as the reference key.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class IndexEntryGroup
    {
        [JsonProperty("ix")]
        public string GroupName { get; set; }

        [JsonProperty("idx")]
        public IEnumerable<IndexEntry> IndexEntries { get; set; }
    }

    internal class IndexEntry
    {
        private IEnumerable<IndexEntryReference> _referenceInfo;
        private IEnumerable<IndexEntry> _subEntries;

        [JsonProperty("id")]
        public string Key { get; set; }


        /// <summary>
        /// The getter never yields null, so NullValueHandling.Ignore does not drop this list; an
        /// empty list is dropped by ShouldSerializeReferenceInfo instead.
        /// </summary>
        [JsonProperty("tpcs", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<IndexEntryReference> ReferenceInfo
        {
            get
            {
                if (_referenceInfo == null)
                {
                    _referenceInfo = new List<IndexEntryReference>();
                }
                return _referenceInfo;
            }
            set { _referenceInfo = value; }
        }

        /// <summary>
        /// Json.NET finds this method by name. Reading ReferenceInfo here also creates the empty
        /// list if none was set.
        /// </summary>
        public bool ShouldSerializeReferenceInfo()
        {
            return ReferenceInfo.Any();
        }


        [JsonProperty("idx", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<IndexEntry> SubEntries
        {
            get
            {
                if (_subEntries == null)
                {
                    _subEntries = new List<IndexEntry>();
                }
                return _subEntries;
            }
            set { _subEntries = value; }
        }

        /// <summary>
        /// Omits "idx" for leaf entries, so an entry with no children is written without it.
        /// </summary>
        public bool ShouldSerializeSubEntries()
        {
            return SubEntries.Any();
        }
    }

    internal class IndexEntryReference
    {
        private string _key;

        [JsonProperty("id")]
        public string Key
        {
            get
            {
                // The key is built once, only when no key was set and both HelpId and FullLayout
                // are non-empty. For example, HelpId "h1" and FullLayout "a.htm" give
                // Shorten("h1/a.htm"). The result is cached, so later changes to HelpId or
                // FullLayout do not alter it, and a key set directly is never rebuilt.
                if (string.IsNullOrEmpty(_key) && !string.IsNullOrEmpty(HelpId) && !string.IsNullOrEmpty(FullLayout))
                {
                    _key = (HelpId + "/" + FullLayout).Shorten();
                }
                return _key;
            }
            set { _key = value; }
        }

        [JsonIgnore]
        public string HelpId { get; set; }

        [JsonIgnore]
        public string Title { get; set; }

        [JsonIgnore]
        public string Reference
        {
            // Joins layout and anchor, so "a.htm" and "s2" give "a.htm#s2". A null Anchor still
            // leaves the trailing "#".
            get { return FullLayout + "#" + Anchor; }
        }

        [JsonIgnore]
        public string FullLayout { get; set; }

        [JsonProperty("a")]
        public string Anchor { get; set; }
    }


    internal class IndexInformation
    {
        public IndexInformation()
        {
            // HelpInfo starts as an empty list and is written as "helps": []. IndexGroups stays
            // null and is left out until it is assigned.
            HelpInfo = new List<IndexHelpInfo>();
        }

        [JsonProperty("helps", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<IndexHelpInfo> HelpInfo { get; set; }


        [JsonProperty("groups", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<IndexEntryGroup> IndexGroups { get; set; }
    }


    internal class IndexHelpInfo
    {
        private IEnumerable<Breadcrumb> breadcrumbs;
        private IEnumerable<IndexHelpTopic> _referenceInfo;

        [JsonProperty("n")]
        public string HelpName { get; set; }

        [JsonProperty("ttl")]
        public string HelpTitle { get; set; }

        [JsonProperty("lng")]
        public string HelpLanguage { get; set; }

        [JsonProperty("ver")]
        public string HelpVersion { get; set; }

        [JsonProperty("id")]
        public string HelpId { get; set; }


        /// <summary>
        /// Unlike ReferenceInfo, breadcrumbs have no ShouldSerialize method, so an empty list is
        /// still written as "bc": [].
        /// </summary>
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


        public bool ShouldSerializeReferenceInfo()
        {
            return ReferenceInfo.Any();
        }


        [JsonProperty("tpcs", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<IndexHelpTopic> ReferenceInfo
        {
            get
            {
                if (_referenceInfo == null)
                {
                    _referenceInfo = new List<IndexHelpTopic>();
                }
                return _referenceInfo;
            }
            set { _referenceInfo = value; }
        }
    }

    internal class IndexHelpTopic
    {
        [JsonProperty("id")]
        public string Key { get; set; }

        [JsonIgnore]
        public string HelpId { get; set; }


        [JsonProperty("ttl")]
        public string Title { get; set; }

        [JsonProperty("tpc")]
        public string Reference { get; set; }
    }
}
