/*
 * Lists the kinds of disc space location, and since there are no XmlEnum attributes, XML
 * serialization writes and reads each member's exact name.
 */
namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public enum DiscSpaceLocationType
    {
        SystemDir,
        InstallDir,
        ComAppDir,
        ComUserDir,
        ProgramFilesDir,
        OnlineHelpDir,
        AdditionalComponentsDrive,
        TempDownloadCache,
        ProgFilesX64,
        ProgFilesX86,
    }
}
