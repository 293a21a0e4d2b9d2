using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using JaldeMex.Installer.Engine;

namespace JaldeMex.Installer.Tests
{
    /// <summary>
    /// The repository service stand-in (stubs/repository/RepositoryService, built beside the tests) as the sample's
    /// RepositoryService component leaves it installed, and the engine state that installs from several catalogues in one
    /// process must not share.
    /// </summary>
    internal static class RepositoryServiceStandIn
    {
        /// <summary>
        /// Ends the stand-ins that this process started: the engine leaves one running until its starter ends, and the next
        /// Facade of the same process connects to a service only after the earlier one let it go.
        /// </summary>
        internal static void Stop()
        {
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    if (File.ReadAllText($"/proc/{process.Id}/cmdline").Contains("JaldeMex.RepositoryService.exe") &&
                        File.ReadAllText($"/proc/{process.Id}/stat").Split(' ')[3] == Process.GetCurrentProcess().Id.ToString())
                    {
                        process.Kill();
                        process.WaitForExit();
                        Thread.Sleep(500);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Empties the engine's download folder: it takes a seco already unpacked there by label, and each catalogue packs
        /// its own install root into secos of the same labels.
        /// </summary>
        internal static void EmptyDownloadFolder()
        {
            var folder = new DirectoryInfo(SettingsSerializer.Settings.DownloadPath);
            foreach (var entry in folder.Exists ? folder.GetFileSystemInfos() : new FileSystemInfo[0])
            {
                if (entry is DirectoryInfo directory)
                {
                    directory.Delete(true);
                }
                else
                {
                    entry.Delete();
                }
            }
        }
    }
}
