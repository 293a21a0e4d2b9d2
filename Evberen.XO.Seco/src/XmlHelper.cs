/*
 * Reads an attribute's text, returning the given default when the node is null or has no attribute
 * of that name.
 */
using System.Xml;

namespace Evberen.XO.Seco
{
    static class XmlHelper
    {
        public static string GetAttributeValueOrDefault(XmlNode node, string name, string defaultValue)
        {
            if (node != null)
            {
                XmlAttribute attribute = node.Attributes[name];
                if (attribute != null)
                    return attribute.InnerText;
            }

            return defaultValue;
        }
    }    
}
