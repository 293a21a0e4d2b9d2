/*
 * Maps a VersionList root whose repeated Version children are read straight into VersionList, with
 * no wrapper element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.AddOn
{
    [Serializable]
    [XmlRoot("VersionList")]
    public class AddOnVersionList
    {
        [XmlElement("Version")]
        public List<AddOnVersion> VersionList { get; set; }
    }

}
