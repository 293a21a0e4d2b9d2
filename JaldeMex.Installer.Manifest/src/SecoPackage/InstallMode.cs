/*
 * Serialized by exact member name, and Unlimited, being zero, is the default value.
 */
namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public enum InstallMode
    {
        Unlimited,
        UniqueVersion,
        UniqueSystem,
        MSI_MajorUpgrade,
        MSI_Repair,
        priority,
        Required,
    }
}
