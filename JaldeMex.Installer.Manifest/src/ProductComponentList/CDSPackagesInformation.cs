using System.Xml.Serialization;
using JaldeMex.Installer.Manifest.PackageCompatibilty;

namespace JaldeMex.Installer.Manifest.ProductComponentList
{
  /// <summary>
  /// The CDS package information.
  /// </summary>
  public class CDSPackagesInformation
  {
    /// <summary>
    /// Gets or sets the name of the CDS store server.
    /// </summary>
    /// <value>Name of the CDS store server.</value>
    [XmlAttribute("CDSStoreServer")]
    public string CDSStoreServer { get; set; }

    /// <summary>
    /// Gets or sets the codesys packages.
    /// </summary>
    /// <value>The codesys packages.</value>
    [XmlElement("CodesysPackage")]
    public CodesysPackages CodesysPackages { get; set; }
  }
}
