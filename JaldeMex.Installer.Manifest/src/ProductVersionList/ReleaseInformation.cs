/*
 * Type of repeated ReleaseInformation elements, adding nothing to ElementFileWithLang.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductVersionList
{
  public class ReleaseInformation : ElementFileWithLang { }
}
