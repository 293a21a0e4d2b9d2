/*
 * Describes a set on top of GeneralInformation: visibility and IsLicenseSet attributes, a
 * translatable short description, and repeated Seco elements naming its components; IsLicenseSet
 * stays false when absent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductComponentList.Sets
{
  public class Set : GeneralInformation
  {

    [XmlAttribute("visibility")]
    public string Visibility { get; set; }

    [XmlElement("ShortDescription")]
    public TranslatableElement ShortDescription { get; set; }

    [XmlElement("Seco")]
    public List<Component> ComponentNameList { get; set; }

    [XmlAttribute("IsLicenseSet")]
    public bool IsLicenseSet { get; set; }


  }
}
