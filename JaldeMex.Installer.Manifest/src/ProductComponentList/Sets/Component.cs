/*
 * Maps an element whose only content is its name attribute.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductComponentList.Sets
{
  public class Component
  {
    [XmlAttribute("name")]
    public string Name { get; set; }
  }
}
