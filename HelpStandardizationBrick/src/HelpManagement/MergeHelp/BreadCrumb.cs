/*
 * Holds one breadcrumb step of a help, written by Json.NET under short keys; the topic reference
 * "tpc" is left out when null.
 */
using Newtonsoft.Json;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class Breadcrumb
    {
        [JsonProperty("id")]
        public string FolderId { get; set; }

        [JsonProperty("n")]
        public string FolderName { get; set; }

        [JsonProperty("tpc", NullValueHandling = NullValueHandling.Ignore)]
        public string Reference { get; set; }

        [JsonProperty("ttl")]
        public string Title { get; set; }
    }
}
