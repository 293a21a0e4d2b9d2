/*
 * Stores each SearchStopWord as a bare JSON string holding its Word, and reads one back from the
 * current token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class SearchStopWordsJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(SearchStopWord);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only the current token's value is used; a non-string token gives a null word.
            return new SearchStopWord(reader.Value as string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JValue obj = new JValue(((SearchStopWord)value).Word);
            obj.WriteTo(writer);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }
    }
}
