/*
 * Pairs a Package with its uncompressed size, label and an optional license flag; every value but
 * LicenseRequired is fixed at construction, and a null LicenseRequired means the flag is not
 * stated.
 */
namespace JaldeMex.Installer.Manifest.CDSPackage
{
  public class CDSPackageManifest
  {
    public CDSPackageManifest(Package Manifest, long UncompressedSize, string PackageLabel, bool? LicenseRequired = null)
    {
      this.Manifest = Manifest;
      this.UncompressedSize = UncompressedSize;
      this.PackageLabel = PackageLabel;
      this.LicenseRequired = LicenseRequired;
    }

    public Package Manifest { get; private set; }

    public long UncompressedSize { get; private set; }

    public string PackageLabel { get; private set; }
    
    public bool? LicenseRequired { get; set; }
  }
}
