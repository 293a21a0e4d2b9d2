/*
 * Enumerates the locations whose free disc space is considered.
 */
namespace JaldeMex.Installer.Engine
{
    public enum DiscSpaceType
    {
        InstallDir = 0,
        OnlineHelpDir = 1,
        AdditionalComponentsDrive = 2,
        TempDownloadAndExtractionCache = 3
    }
}
