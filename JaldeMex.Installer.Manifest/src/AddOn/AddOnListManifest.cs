/*
 * Maps an AddOnList root whose repeated AddOn children fill AddOnList directly, with no wrapper
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace JaldeMex.Installer.Manifest.AddOn
{
    [Serializable]
    [XmlRoot("AddOnList")]
    public class AddOnListManifest
    {
        public AddOnListManifest()
        {
            // Starting with an empty list means a document with no AddOn elements yields an empty
            // list rather than null.
            AddOnList = new List<AddOn>();
        }
        [XmlElement("AddOn")]
        public List<AddOn> AddOnList { get; set; }
    }
}
