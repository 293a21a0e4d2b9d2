/*
 * One registry entry given by path, name and data attributes, all kept as plain strings.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductList
{
  public class CustomRegistryKey 
  {
    [XmlAttribute("path")]
    public string Path {get;set;}

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("data")]
    public string Data { get; set; }
  }
}
