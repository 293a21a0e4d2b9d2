/*
 * Holds a set property read from its name attribute alone.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductComponentList.Sets
{
  public class SetProperties
  {
    [XmlAttribute("name")]
    public string Name { get; set; }
  }
}
