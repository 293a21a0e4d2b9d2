/*
 * One named requirement with an optional version window; the XmlMinVersion and XmlMaxVersion
 * string attributes convert to and from the Version properties used in code.
 */
using System;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  public class RequiresEntry
  {
    public void Validate()
    {
      if (string.IsNullOrEmpty(this.Name))
        throw new Exception("RequiresEntry/Name must not be null or emtpy");
      // MaxVersion is optional and not checked here.
      if (this.MinVersion == null)
        throw new Exception("RequiresEntry/MinVersion must not be null or emtpy");
    }

    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlAttribute("MinVersion")]
    public string XmlMinVersion
    {
      get
      {
        // A null MinVersion is written as an empty attribute, which the setter below reads back as
        // not set, leaving MinVersion unchanged.
        if (!(this.MinVersion != null))
          return string.Empty;
        return this.MinVersion.ToString();
      }
      set
      {
        if (string.IsNullOrEmpty(value))
          return;
        // "2.1.0" gives Version 2.1.0; text such as "2.x" makes the Version constructor throw
        // during deserialization.
        this.MinVersion = new Version(value);
      }
    }

    [XmlIgnore]
    public Version MinVersion { get; set; }

    [XmlAttribute("MaxVersion")]
    public string XmlMaxVersion
    {
      get
      {
        if (!(this.MaxVersion != null))
          return string.Empty;
        return this.MaxVersion.ToString();
      }
      set
      {
        if (string.IsNullOrEmpty(value))
          return;
        this.MaxVersion = new Version(value);
      }
    }

    [XmlIgnore]
    public Version MaxVersion { get; set; }
  }
}
