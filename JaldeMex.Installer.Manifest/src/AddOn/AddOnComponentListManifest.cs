/*
 * Maps an AddOnSpecification document, where the ContainerSeco element wraps one SecoPackage, so
 * callers reach the package through ContainerComponent.SecoPackage.
 */
using System;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.AddOn
{
    using JaldeMex.Installer.Manifest.SecoPackage;

    [Serializable]
    [XmlRoot("AddOnSpecification")]
    public class AddOnComponentListManifest
    {
        [XmlElement("ContainerSeco")]
        public AddOnContainerSeco ContainerComponent { get; set; }
    }

    public class AddOnContainerSeco
    {
        [XmlElement("SecoPackage")]
        public SecoPackage SecoPackage { get; set; }
    }
}
