using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Tests;

namespace JaldeMex.Installer.Cli.Tests
    {
    /// <summary>
    /// The sample catalogue (stubs/downloadserver/make_catalogue.py) in a temporary folder, served by the download server
    /// stand-in (serve.py) on a free port of 127.0.0.1, which the server configuration file the engine reads points at;
    /// the Windows Installer stand-in keeps its products in a temporary store. Puts back the database found before, and removes the download cache.
    /// </summary>
    public sealed class CatalogueServer : IDisposable
        {
        private static readonly string ServerConfiguration = Path.Combine(Path.GetPathRoot(SpecialFolders.SystemPath.FullName), "MachineExpertInstallerServerConfigurationSettings.txt");
        private static readonly string DataFolder = SpecialFolders.getProductSharedSettingsPath("WebInstaller").FullName;
        private readonly string _formerServerConfiguration = File.Exists(ServerConfiguration) ? File.ReadAllText(ServerConfiguration) : null;
        private static readonly string Database = Path.Combine(DataFolder, "Configuration.db");
        private readonly Process _server;

        public CatalogueServer()
            {
            JaldeMex.Installer.Tests.MachineStateLock.Acquire();
            System.Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", Path.Combine(Folder, "msi-store"));
            var port = FreePort();
            Python("make_catalogue.py", $"\"{Catalogue}\" --install-root \"{Path.Combine(Folder, "install")}\" --repository-service \"{AppDomain.CurrentDomain.BaseDirectory}\" --server-config --port {port}").WaitForExit();
            RepositoryServiceStandIn.EmptyDownloadFolder();
            RepositoryServiceStandIn.Place(Path.Combine(Folder, "install"));
            if (File.Exists(Database))
                {
                File.Move(Database, Path.Combine(Folder, "Configuration.db"));
                }
            _server = Python("serve.py", $"{port} \"{Catalogue}\"");
            for (var wait = 0; wait < 100 && !IsListening(port); wait++)
                {
                Thread.Sleep(100);
                }
            }

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "jaldemex-cli-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The catalogue folder, also an offline folder: its ProductList.sepl is a source of the program.
        /// </summary>
        public string Catalogue => Path.Combine(Folder, "catalogue");

        /// <summary>
        /// Forgets every installation: the database, the Windows Installer stand-in's products, the installed files and the sample's repositories.
        /// </summary>
        public void Reset()
            {
            File.Delete(Database);
            File.Delete(Path.Combine(Folder, "msi-store"));
            foreach (var folder in new[] { Path.Combine(Folder, "install"), SpecialFolders.getProductSharedSettingsPath("Sample Suite").FullName })
                {
                if (Directory.Exists(folder))
                    {
                    Directory.Delete(folder, true);
                    }
                }
            }

        private static Process Python(string script, string arguments)
            {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "JaldeMex.Installer.sln")))
                {
                folder = folder.Parent;
                }
            return Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(folder.FullName, "stubs", "downloadserver", script)}\" {arguments}") { UseShellExecute = false });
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
            if (_formerServerConfiguration == null)
                {
                File.Delete(ServerConfiguration);
                }
            else
                {
                File.WriteAllText(ServerConfiguration, _formerServerConfiguration);
                }
            File.Delete(Database);
            if (File.Exists(Path.Combine(Folder, "Configuration.db")))
                {
                File.Move(Path.Combine(Folder, "Configuration.db"), Database);
                }
            if (Directory.Exists(Path.Combine(DataFolder, "Online")))
                {
                Directory.Delete(Path.Combine(DataFolder, "Online"), true);
                }
            RepositoryServiceStandIn.EmptyDownloadFolder();
            Directory.Delete(Folder, true);
            }
        }
    }
