/*
 * One Requires group: its type attribute and the entries listed under it.
 */
using System.Collections.Generic;

namespace Evberen.XO.Seco.MetaInformation
{
    public class Requires
    {
        public List<RequiresEntry> Items { get; set; }
        public string Type { get; internal set; }
    }
}
