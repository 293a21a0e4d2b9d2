using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using JaldeMex.Installer.Manifest.ProductComponentList.Sets;
using JaldeMex.Installer.Manifest.SecoPackage;

namespace JaldeMex.Installer.Manifest.ProductComponentList
{
  /// <summary>
  /// Reads a ProductVersion root whose Sets, prerequisites and Secos children wrap their items.
  /// </summary>
  [Serializable]
  [XmlRoot("ProductVersion")]
  public class ProductComponentList : ProductVersionInformation
  {
    /// <summary>
    /// Gets or sets the build number.
    /// </summary>
    /// <value>
    /// The build.
    /// </value>
    [XmlAttribute("buildNr")]
    public String Build { get; set; }

    [XmlArray("Sets")]
    [XmlArrayItem("Set")]
    public List<Set> Sets { get; set; }

    /// <summary>
    /// Prerequisites reuse Sets.Component, so each Seco entry under prerequisites carries only a
    /// name.
    /// </summary>
    [XmlArray("prerequisites")]
    [XmlArrayItem("Seco")]
    public List<Sets.Component> Prerequisites { get; set; }

    /// <summary>
    /// Gets or sets the SECO component list.
    /// </summary>
    /// <value>
    /// The component list.
    /// </value>
    [XmlArray("Secos")]
    [XmlArrayItem("SecoPackage")]
    public List<SecoPackage.SecoPackage> ComponentList { get; set; }

    /// <summary>
    /// Gets or sets the CDS packages information.
    /// </summary>
    /// <value>The CDS packages information.</value>
    [XmlElement("CDSPackagesInformation")]
    public CDSPackagesInformation CDSPackagesInformation { get; set; }
    
    public ProductComponentList()
    {
        // Only ComponentList is created here; the other collections and elements are not
        // initialized.
        ComponentList = new List<SecoPackage.SecoPackage>();
    }
  
  }
}
