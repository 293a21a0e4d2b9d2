/*
 * Wraps the CustomRegistryKey elements that appear directly inside a CustomRegistryKeys element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductList
{
  public class CustomRegistryKeys 
  {
    [XmlElement("CustomRegistryKey")]
    public List<CustomRegistryKey> CustomRegistryKey {get;set;}
  }
}
