/*
 * One required item: element name, Name attribute, and minimum and maximum versions, null when
 * absent or unparsable.
 */
using System;

namespace Evberen.XO.Seco.MetaInformation
{
    public class RequiresEntry
    {
        public Version MaxVersion { get; internal set; }
        public Version MinVersion { get; internal set; }
        public string Name { get; internal set; }
        public string Type { get; internal set; }
    }
}
