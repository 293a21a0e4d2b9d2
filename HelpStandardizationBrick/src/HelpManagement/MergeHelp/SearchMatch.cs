/*
 * Defines the word-level search model. A SearchWord holds a word and its SearchMatch hits, and a
 * SearchStopWord wraps a single word. SearchMatch and SearchStopWord are written through the
 * converters named on their attributes. SearchWord uses plain Json.NET properties and leaves its
 * matches out when they are empty.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    [JsonConverter(typeof(SearchMatchJsonConverter))]
    internal class SearchMatch
    {
        private int _key = -1;

        [JsonProperty("id")]
        public int Key
        {
            get
            {
                // While the key is negative, it is taken from OutId when that has a value and then
                // kept. For example, OutId 7 yields 7 from then on. A null OutId returns -1 and is
                // checked again on the next read, and a non-negative value set directly is never
                // replaced.
                if (_key < 0)
                {
                    var outId = OutId;
                    if (outId != null) _key = outId ?? -1;
                }
                return _key;
            }
            set { _key = value; }
        }

        [JsonIgnore]
        public int OrgId { get; set; }

        [JsonIgnore]
        public int? OutId { get; set; }

        [JsonIgnore]
        public string Path { get; set; }

        [JsonIgnore]
        public string Title { get; set; }

        [JsonIgnore]
        public string Content { get; set; }

        [JsonIgnore]
        public string Context { get; set; }

        [JsonProperty("s", NullValueHandling = NullValueHandling.Ignore)]
        public int Scoring { get; set; }
    }

    [JsonConverter(typeof(SearchStopWordsJsonConverter))]
    internal class SearchStopWord
    {
        public SearchStopWord(string word)
        {
            Word = word;
        }

        [JsonProperty("w", NullValueHandling = NullValueHandling.Ignore)]
        public string Word { get; set; }
    }

    internal class SearchWord
    {
        private List<SearchMatch> _matches;

        public SearchWord()
        {
        }

        public SearchWord(string word)
        {
            Word = word;
        }

        public SearchWord(string word, IEnumerable<SearchMatch> matches)
        {
            Word = word;
            // The matches are copied into a new list, so later changes to the source sequence do
            // not affect this word. A null argument leaves the list to be created on first access.
            if (matches != null)
                _matches = matches.ToList();
        }


        [JsonProperty("w", NullValueHandling = NullValueHandling.Ignore)]
        public string Word { get; set; }


        [JsonProperty("m", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<SearchMatch> Matches
        {
            get
            {
                if (_matches == null)
                {
                    _matches = new List<SearchMatch>();
                }
                return _matches;
            }
            set
            {
                // A null assignment is ignored and keeps the existing matches, so ClearMatches is
                // the way to empty them.
                if (value != null)
                    _matches = value.ToList();
            }
        }

        public bool ShouldSerializeMatches()
        {
            return Matches.Any();
        }

        public void AddMatch(SearchMatch match)
        {
            if (_matches == null)
            {
                _matches = new List<SearchMatch>();
            }
            _matches.Add(match);
        }

        public void AddMatch(IEnumerable<SearchMatch> matches)
        {
            if (_matches == null)
            {
                _matches = new List<SearchMatch>();
            }
            // List.AddRange throws ArgumentNullException when matches is null.
            _matches.AddRange(matches);
        }

        public void ClearMatches()
        {
            if (_matches == null)
            {
                _matches = new List<SearchMatch>();
            }
            _matches.Clear();
        }
    }
}
