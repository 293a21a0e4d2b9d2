/*
 * Maps one Version entry to its specification file and any number of AddOnReleaseNote elements,
 * read repeatedly into a list without a wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.AddOn
{
    public class AddOnVersion
    {
        [XmlElement("AddOnSpecificationFile")]
        public AddOnSpecificationFile AddOnSpecificationFile { get; set; }
        [XmlElement("AddOnReleaseNote")]
        public List<ElementFileWithLang> AddOnReleaseNote { get; set; }
    }
}
