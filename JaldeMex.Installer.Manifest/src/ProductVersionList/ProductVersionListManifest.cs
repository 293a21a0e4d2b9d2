/*
 * Root of a ProductVersionList document; each Version child becomes a ProductVersion, and the
 * constructor starts the list empty so it is not null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductVersionList
{
  [Serializable]
  [XmlRoot("ProductVersionList")]
  public class ProductVersionListManifest
  {
    public ProductVersionListManifest()
    {
      ProductVersionList = new List<ProductVersion>();
    }

    [XmlElement("Version")]
    public List<ProductVersion> ProductVersionList { get; set; }
  }
}
