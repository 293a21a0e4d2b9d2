/*
 * Reads the useWCF boolean and codesysVersion text attributes; the version is kept unparsed.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductVersionList
{
  public class RepositoryServiceConfig
  {
    [XmlAttribute(AttributeName="useWCF")]
    public bool UseWcf {get;set;}

    [XmlAttribute(AttributeName="codesysVersion")]
    public string CodesysVersion {get;set;}
  }
}
