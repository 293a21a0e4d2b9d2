/*
 * Keeps one process-wide Settings instance and persists it as Settings.json under
 * Utility.WebInstallerPath. The static constructor loads the file on first use of the class, so
 * Settings is never left unset. ImportSettings replaces Settings with defaults when the file is
 * missing or cannot be read. ExportSettings writes the current Settings back and reports success
 * as a bool. Failures in either direction are logged through UpdateLog.
 */
using Newtonsoft.Json;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Logging;
using System;
using System.IO;

namespace JaldeMex.Installer.Engine
{
    public static class SettingsSerializer
    {
        internal static string PathJsonFile = Path.Combine(Utility.WebInstallerPath, "Settings.json");

        public static Settings Settings { get; set; }

        static SettingsSerializer()
        {
            // A default object is assigned before importing, in case ImportSettings throws before
            // it assigns Settings itself.
            Settings = new Settings();
            ImportSettings();
        }

        /// <summary>
        /// Creates the parent folder if needed, then overwrites Settings.json with the current
        /// Settings; any exception is logged and turned into false instead of being thrown.
        /// </summary>
        public static bool ExportSettings()
        {
            try
            {
                // Make sure the directory exists
                if (!Directory.Exists(Directory.GetParent(PathJsonFile).FullName))
                {
                    Directory.CreateDirectory(Directory.GetParent(PathJsonFile).FullName);
                }

                var output = JsonConvert.SerializeObject(Settings);

                File.WriteAllText(PathJsonFile, output);

                return true;
            }
            catch (Exception exception)
            {
                UpdateLog.Error(exception.Message + System.Environment.NewLine + exception.StackTrace);
                return false;
            }
        }

        public static void ImportSettings()
        {
            try
            {
                if (!File.Exists(PathJsonFile))
                {
                    // With no saved file, downloads go to a folder at the root of the drive
                    // holding the system path, so a system path on C: gives "C:\tmp_si".
                    Settings = new Settings
                    {
                        DownloadPath = Path.Combine(Path.GetPathRoot(SpecialFolders.SystemPath.FullName), "tmp_si"),
                        ParallelExtractionModeEnabled = true
                    };

                    return;
                }

                var output = File.ReadAllText(PathJsonFile);

                Settings = JsonConvert.DeserializeObject<Settings>(output);

                // Settings saved without this key would deserialize it as false, so a missing key
                // is read as enabled, matching the defaults.
                if (!output.Contains("ParallelExtractionModeEnabled"))
                {
                    Settings.ParallelExtractionModeEnabled = true;
                }
            }
            catch (Exception exception)
            {
                // A read or parse failure is logged and replaced by defaults in the all-users temp
                // folder, not at the system drive root used when the file is missing.
                UpdateLog.Error(exception.Message + System.Environment.NewLine + exception.StackTrace);

                try
                {
                    Settings = new Settings
                    {
                        DownloadPath = Path.Combine(SpecialFolders.TempPathAllUsers.FullName, @"ESMEI"),
                        ParallelExtractionModeEnabled = true
                    };

                }
                catch (Exception)
                {
                    Settings = new Settings
                    {
                        DownloadPath = Path.Combine(SpecialFolders.TempPathAllUsers.FullName, @"ESMEI"),
                        ParallelExtractionModeEnabled = true
                    };
                }
            }
        }
    }
}
