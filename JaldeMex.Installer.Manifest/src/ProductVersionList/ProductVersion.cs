/*
 * Describes one product version on top of ProductVersionInformation: build number, specification
 * and add-on files, installer version, release notes, help, install path, advertising, repository
 * settings, field-test flag and languages, each mapped to its own element or attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductVersionList
{
  /// <summary>
  /// The root name Version applies only when this type is serialized alone; inside
  /// ProductVersionListManifest the list's Version element name governs.
  /// </summary>
  [XmlRoot(ElementName = "Version")]
  public class ProductVersion : ProductVersionInformation
  {
    [XmlElement("ProductSpecification")]
    public ProductSpecification ProductSpecification { get; set; }

    [XmlElement("AddOnList")]
    public ElementWithFile AddOnList { get; set; }

    [XmlElement("MachineExpertInstaller")]
    public MachineExpertInstallerVersion MachineExpertInstaller { get; set; }

    [XmlAttribute("buildNr")]
    public String Build { get; set; }
    
    /// <summary>
    /// Repeated ReleaseInformation elements sit directly under Version with no wrapper element;
    /// AdvertisementFile is read the same way.
    /// </summary>
    [XmlElement("ReleaseInformation")]
    public List<ReleaseInformation> ReleaseInformation { get; set; }

    [XmlElement("Documentation")]
    public string Documentation { get; set; }

    [XmlElement("OnlineHelpInformation")]
    public OnlineHelpInformation OnlineHelpInformation { get; set; }

    [XmlElement("PublicKey")]
    public ElementWithStringContent PublicKey { get; set; }

    [XmlElement("InstallationPath")]
    public InstallationPath InstallationPath { get; set; }

    [XmlElement("AdvertisementHtml")]
    public ElementWithFile AdvertisementHtml { get; set; }

    [XmlElement("AdvertisementFile")]
    public List<ElementWithFile> AdvertisementFile { get; set; }

    [XmlElement("RepositoryServiceConfig")]
    public RepositoryServiceConfig RepositoryServiceConfig { get; set; }

    [XmlElement("ComponentsRequiredProductName")]
    public string ComponentsRequiredProductName { get; set; }

    [XmlElement("LocalOfferId")]
    public string LocalOfferId { get; set; }
    
    /// <summary>
    /// Read from element text, which must be "true", "false", "1" or "0"; an absent element leaves
    /// false.
    /// </summary>
    [XmlElement("IsFieldTestVersion")]
    public bool IsFieldTestVersion { get; set; }

    [XmlElement("SupportedLanguages")]
    public ProductLanguages SupportedLanguages { set; get; }
  }
}
