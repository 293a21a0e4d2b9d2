/*
 * Installer settings held in memory and persisted as JSON by SettingsSerializer.
 */
namespace JaldeMex.Installer.Engine
{
    public class Settings
    {
        public string DownloadPath { get; set; }

        public bool ParallelExtractionModeEnabled { get; set; }
    }
}
