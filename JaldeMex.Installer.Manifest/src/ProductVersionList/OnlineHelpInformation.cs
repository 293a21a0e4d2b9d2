/*
 * Reads help download settings from attributes of one element; server, product, version and paths
 * stay strings, the numeric attributes stay 0 when absent and the boolean stays false.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductVersionList
{
  public class OnlineHelpInformation
  {
    [XmlAttribute("server")]
    public string Server { get; set; }

    [XmlAttribute("product")]
    public string Product { get; set; }

    [XmlAttribute("version")]
    public string Version { get; set; }

    [XmlAttribute("downloadPath")]
    public string DownloadPath { get; set; }

    [XmlAttribute("maxHelpDownloadPathLength")]
    public int MaxHelpDownloadPathLength { get; set; }

    [XmlAttribute("helpDownloadPathRegistryKey")]
    public string HelpDownloadPathRegistryKey { get; set; }

    [XmlAttribute("isHelpDownloadPathSelectable")]
    public bool IsHelpDownloadPathSelectable { get; set; }

    /// <summary>
    /// The property keeps the lowercase attribute name; non-integer text in this attribute fails
    /// deserialization.
    /// </summary>
    [XmlAttribute("helpBrickVersion")]
    public int helpBrickVersion { get; set; }
  }
}
