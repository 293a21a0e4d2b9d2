namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public enum InstallMode
    {
        Unlimited,
        UniqueVersion,
        UniqueSystem,
    }
}
