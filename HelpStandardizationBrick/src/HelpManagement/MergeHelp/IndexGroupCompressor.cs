/*
 * Merges several index JSON files into one script file. Each input is read and deserialized, and
 * null results are dropped. ZallanexIndexDataReader combines the rest, and the merged result is
 * serialized back to JSON. That JSON is wrapped in a jQuery ready handler that passes it to
 * SE_LoadIndexInformation. The target's folder is created if needed, and any old target is deleted
 * before writing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal class IndexGroupCompressor
    {
        public void Bundle(IEnumerable<string> filenames, string targetFileName)
        {
            var directory = Path.GetDirectoryName(targetFileName);

            if(!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (File.Exists(targetFileName))
            {
                File.Delete(targetFileName);
            }

            // DeserializeIndex is lazy; the ToArray on the next line reads every file once, so the
            // merge, which enumerates its input several times, does not reread files.
            var objs = DeserializeIndex(filenames);
            objs = objs.Where(x => x != null).ToArray();

            var isr = new ZallanexIndexDataReader();
            var idx = isr.Merge(objs);

            File.WriteAllText(targetFileName, BuildJavaScript(SerializeIndex(idx)), Encoding.UTF8);
        }

        public string SerializeIndex(IndexInformation indexInformation)
        {
            return JsonConvert.SerializeObject(indexInformation);
        }

        private IEnumerable<IndexInformation> DeserializeIndex(IEnumerable<string> filenames)
        {
            foreach (var item in filenames)
            {
                yield return DeserializeIndex(item);
            }
        }

        private IndexInformation DeserializeIndex(string indexDataFile)
        {
            // A missing file leaves the text empty, which Newtonsoft deserializes to null; Bundle
            // filters such nulls out.
            var data = string.Empty;

            if (File.Exists(indexDataFile))
            {
                data = File.ReadAllText(indexDataFile);
            }

            var resultObj = JsonConvert.DeserializeObject<IndexInformation>(data);

            return resultObj;
        }

        /// <summary>
        /// The JSON is inserted verbatim as the single argument of SE_LoadIndexInformation, which
        /// runs once the page's document is ready.
        /// </summary>
        private string BuildJavaScript(string jsonData)
        {
            var str = new StringBuilder();

            str.AppendLine("$(document).ready(");
            str.AppendLine("   function()");
            str.AppendLine("   {");
            str.AppendLine("       SE_LoadIndexInformation(");
            str.Append(jsonData);
            str.AppendLine();
            str.AppendLine("       );");
            str.AppendLine("   }");
            str.AppendLine(");");

            return str.ToString();
        }
    }
}
