using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaldeMex.Installer.Environment;

namespace JaldeMex.Installer.Engine.Tests
    {
    /// <summary>
    /// The sample catalogue (stubs/downloadserver/make_catalogue.py) in a temporary folder, served by the download server
    /// stand-in (serve.py) on a free port of 127.0.0.1 that the server configuration file names; the Windows Installer
    /// stand-in keeps its store in the same folder. Restores the configuration file and removes the database if it made them.
    /// </summary>
    public sealed class DownloadServerStandIn : IDisposable
        {
        private static readonly string ConfigurationFile = Path.Combine(Path.GetPathRoot(SpecialFolders.SystemPath.FullName), "MachineExpertInstallerServerConfigurationSettings.txt");
        private static readonly string DataFolder = SpecialFolders.getProductSharedSettingsPath("WebInstaller").FullName;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousConfiguration = File.Exists(ConfigurationFile) ? File.ReadAllText(ConfigurationFile) : null;
        private readonly bool _databaseExisted = File.Exists(Path.Combine(DataFolder, "Configuration.db"));
        private readonly Process _server;

        public DownloadServerStandIn()
            {
            JaldeMex.Installer.Tests.MachineStateLock.Acquire();
            var scripts = Path.Combine(RepositoryFolder, "stubs", "downloadserver");
            Run("python3", $"\"{Path.Combine(scripts, "make_catalogue.py")}\" \"{CatalogueFolder}\" --install-root \"{Path.Combine(_folder, "install")}\"").WaitForExit();
            var port = FreePort();
            _server = Run("python3", $"\"{Path.Combine(scripts, "serve.py")}\" {port} \"{CatalogueFolder}\"");
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            for (var wait = 0; wait < 100 && !IsListening(port); wait++)
                {
                Thread.Sleep(100);
                }
            File.WriteAllText(ConfigurationFile, $"http://127.0.0.1:{port}/\n");
            System.Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", Path.Combine(_folder, "products"));
            DeleteDownloadFolder();
            // the repository service stand-in where the engine starts it: beside the RepositoryService component's install location
            var common = Directory.CreateDirectory(Path.Combine(_folder, "install", "RepositoryService", "3.5.16.0", "Common")).FullName;
            foreach (var file in new[] { "JaldeMex.RepositoryService.exe", "JaldeMex.RepositoryService.exe.config", "Seco.Common.RemotingTypes.dll" })
                {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(common, file));
                }
            }

        /// <summary>
        /// Ends the repository service stand-ins that this process started: the engine leaves one running until its starter
        /// ends, and the next Facade of the same process can connect to a service only after the earlier one let it go.
        /// </summary>
        public static void StopRepositoryService()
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
        /// Empties the engine's download folder: it takes a seco already unpacked there by label, and every fixture's
        /// catalogue packs other install folders into secos of the same labels.
        /// </summary>
        private static void DeleteDownloadFolder()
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

        public string CatalogueFolder => Path.Combine(_folder, "catalogue");

        public string ProductList => Path.Combine(CatalogueFolder, "ProductList.sepl");

        private static string RepositoryFolder
            {
            get
                {
                var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(folder.FullName, "JaldeMex.Installer.sln")))
                    {
                    folder = folder.Parent;
                    }
                return folder.FullName;
                }
            }

        private static Process Run(string program, string arguments)
            {
            return Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            }

        private static int FreePort()
            {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
            }

        private static bool IsListening(int port)
            {
            try
                {
                using (new TcpClient("127.0.0.1", port))
                    {
                    return true;
                    }
                }
            catch (SocketException)
                {
                return false;
                }
            }

        public void Dispose()
            {
            _server.Kill();
            _server.Dispose();
            if (_previousConfiguration == null)
                {
                File.Delete(ConfigurationFile);
                }
            else
                {
                File.WriteAllText(ConfigurationFile, _previousConfiguration);
                }
            System.Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", null);
            if (!_databaseExisted)
                {
                File.Delete(Path.Combine(DataFolder, "Configuration.db"));
                }
            if (Directory.Exists(Path.Combine(DataFolder, "Online")))
                {
                Directory.Delete(Path.Combine(DataFolder, "Online"), true);
                }
            DeleteDownloadFolder();
            Directory.Delete(_folder, true);
            }
        }
    }
