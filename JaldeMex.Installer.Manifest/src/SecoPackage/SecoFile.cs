using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  /// <summary>
  /// Adds nothing to ElementWithFileAndChecksum; it gives the element its own type.
  /// </summary>
  public class SecoFile : ElementWithFileAndChecksum { }
}
