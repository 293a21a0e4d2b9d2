using System.Collections.Generic;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
  /// <summary>
  /// Named list type for collections of SecoPackage.
  /// </summary>
  public class SecoPackages : List<SecoPackage> { }
}
