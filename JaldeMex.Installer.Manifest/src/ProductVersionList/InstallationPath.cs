/*
 * Reads install-location settings from attributes; an absent boolean stays false and an absent
 * maxInstallDirLength stays 0, booleans must read "true", "false", "1" or "0", and non-numeric
 * length text fails deserialization.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductVersionList
{
  public class InstallationPath
  {
    [XmlAttribute(AttributeName = "isInstallDirSelectable")]
    public bool IsInstallDirSelectable { get; set; }

    [XmlAttribute(AttributeName = "maxInstallDirLength")]
    public int MaxInstallDirLength { get; set; }

    [XmlAttribute(AttributeName = "isOptionalComponentsDriveSelectable")]
    public bool IsOptionalComponentsDriveSelectable { get; set; }

    [XmlAttribute(AttributeName = "defaultNameForInstallationPath")]
    public string DefaultNameForInstallationPath { get; set; }
  }
}
