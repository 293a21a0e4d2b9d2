/*
 * Stores a SearchMatch as a compact JSON array [Key, Scoring] instead of an object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    /// <summary>
    /// Converts a match between a <see cref="SearchWord"/> and a <see cref="SearchHelpInfo"/>.
    /// </summary>
    internal class SearchMatchJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(SearchMatch);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // These defaults apply when the array is short or unreadable. For example, [7] gives
            // Key 7 and Scoring 1, and [7,3] gives Key 7 and Scoring 3.
            SearchMatch match = new SearchMatch() { Key = 0, Scoring = 1 };
            try
            {
                var array = JArray.Load(reader);
                if (array == null)
                    return match;

                if (array.Count > 0)
                {
                    match.Key = array[0].ToObject<int>();
                    if (array.Count > 1)
                    {
                        match.Scoring = array[1].ToObject<int>();
                    }
                }
            }
            catch
            {
                // Parse failures are swallowed and fields already read stay set, so [7,"x"] gives
                // Key 7 and Scoring 1.
                return match;
            }
            return match;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Written in the same order that ReadJson expects.
            JArray obj = new JArray(new int[] { ((SearchMatch)value).Key, ((SearchMatch)value).Scoring });
            obj.WriteTo(writer);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
    }
}
