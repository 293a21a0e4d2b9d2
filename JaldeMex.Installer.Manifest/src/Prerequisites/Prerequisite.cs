/*
 * Maps an element whose Name attribute names a prerequisite.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.Prerequisites
{
    public class Prerequisite
    {
         [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
