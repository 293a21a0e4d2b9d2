/*
 * Builds a Requirements object from a manifest's Requirements element. Each direct Requires child
 * becomes a Requires item carrying its optional type attribute. Every child node inside a Requires
 * element becomes a RequiresEntry named after that element, with optional Name, MinVersion and
 * MaxVersion attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Evberen.XO.Seco.MetaInformation
{
    public class Requirements
    {
        public List<Requires> Items { get; set; }
        
        /// <summary>
        /// Items is always a fresh list, empty when the node has no Requires children, so callers
        /// can iterate without a null check.
        /// </summary>
        public static Requirements CreateRequirementsFromRequirementsNode(XmlNode requirementsNode)
        {
            if (requirementsNode == null)
                throw new ArgumentNullException("requirementsNode", "'requirementsNode' cannot be null.");

            Requirements requirements = new Requirements();
            requirements.Items = new List<Requires>();
            // SelectNodes with a bare name matches only direct children called Requires.
            foreach (XmlNode childNode in requirementsNode.SelectNodes("Requires"))
            {
                Requires entry = CreateRequiresItemOrNull(childNode);
                if (entry != null)
                    requirements.Items.Add(entry);
            }
            return requirements;
        }

        private static Requires CreateRequiresItemOrNull(XmlNode requiresNode)
        {
            if (requiresNode == null)
                throw new ArgumentNullException("requiresNode", "'requiresNode' cannot be null.");

            Requires entry = new Requires();
            entry.Items = new List<RequiresEntry>();
            entry.Type = XmlHelper.GetAttributeValueOrDefault(requiresNode, "type", null);
            // Every child node is turned into an entry, with no filter on element name or node
            // type.
            foreach (XmlNode node in requiresNode.ChildNodes)
                entry.Items.Add(CreateRequiresEntry(node));
            return entry;
        }

        private static RequiresEntry CreateRequiresEntry(XmlNode requiresEntryNode)
        {
            if (requiresEntryNode == null)
                throw new ArgumentNullException("requiresEntryNode", "'requiresEntryNode' cannot be null.");

            // Type takes the element name itself. For example, <Library Name="X"
            // MinVersion="1.0"/> gives Type "Library", Name "X", MinVersion 1.0 and MaxVersion
            // null.
            RequiresEntry entry = new RequiresEntry()
            {
                Type = requiresEntryNode.Name,
                Name = XmlHelper.GetAttributeValueOrDefault(requiresEntryNode, "Name", null),
                MinVersion = GetVersionOrNull(XmlHelper.GetAttributeValueOrDefault(requiresEntryNode, "MinVersion", null)),
                MaxVersion = GetVersionOrNull(XmlHelper.GetAttributeValueOrDefault(requiresEntryNode, "MaxVersion", null))
            };
            return entry;
        }

        /// <summary>
        /// Blank, missing or unparsable text all become null, so a bad version attribute drops that
        /// bound instead of failing the manifest. For example, "1.2" parses, while "1" and "abc"
        /// both give null.
        /// </summary>
        private static Version GetVersionOrNull(string versionString)
        {
            if (String.IsNullOrWhiteSpace(versionString))
                return null;

            if (Version.TryParse(versionString, out Version version))
                return version;

            return null;
        }
    }
}
