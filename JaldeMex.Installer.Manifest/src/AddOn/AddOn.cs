/*
 * Maps one AddOn element to its single AddOnVersionList child element.
 */
namespace JaldeMex.Installer.Manifest.AddOn {
    using System.Xml.Serialization;

    public class AddOn {
        [XmlElement("AddOnVersionList")]
        public AddOnVersionListElement AddOnVersionList { get; set; }
    }
}
