using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaldeMex.Installer.Environment;

namespace JaldeMex.Installer.Tests
{
    /// <summary>
    /// The sample catalogue (stubs/downloadserver/make_catalogue.py) in a temporary folder, served by the download server
    /// stand-in (serve.py) on a free port of 127.0.0.1 that the server configuration file names; the Windows Installer
    /// stand-in keeps its store in the same folder. Restores the configuration file and the database found before.
    /// </summary>
    public sealed class DownloadServerStandIn : IDisposable
    {
        private static readonly string ConfigurationFile = Path.Combine(Path.GetPathRoot(SpecialFolders.SystemPath.FullName), "MachineExpertInstallerServerConfigurationSettings.txt");
        private static readonly string DataFolder = SpecialFolders.getProductSharedSettingsPath("WebInstaller").FullName;
        private readonly string _previousConfiguration = File.Exists(ConfigurationFile) ? File.ReadAllText(ConfigurationFile) : null;
        private static readonly string Database = Path.Combine(DataFolder, "Configuration.db");
        private readonly Process _server;

        public DownloadServerStandIn() : this(string.Empty) { }

        /// <param name="catalogueArguments">More options of make_catalogue.py (the help tests name their help server).</param>
        internal DownloadServerStandIn(string catalogueArguments)
        {
            MachineStateLock.Acquire();
            var scripts = Path.Combine(RepositoryFolder, "stubs", "downloadserver");
            Run("python3", $"\"{Path.Combine(scripts, "make_catalogue.py")}\" \"{CatalogueFolder}\" --install-root \"{InstallRoot}\" --repository-service \"{AppDomain.CurrentDomain.BaseDirectory}\" {catalogueArguments}").WaitForExit();
            var port = FreePort();
            _server = Run("python3", $"\"{Path.Combine(scripts, "serve.py")}\" {port} \"{CatalogueFolder}\"");
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            for (var wait = 0; wait < 100 && !IsListening(port); wait++)
            {
                Thread.Sleep(100);
            }
            File.WriteAllText(ConfigurationFile, $"http://127.0.0.1:{port}/\n");
            System.Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", MsiStore);
            RepositoryServiceStandIn.EmptyDownloadFolder();
            if (File.Exists(Database))
            {
                File.Move(Database, SavedDatabase);
            }
        }

        /// <summary>The temporary folder of the catalogue, the installed files and the Windows Installer stand-in's store.</summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "jaldemex-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>The catalogue folder, also an offline folder: its ProductList.sepl is a source of the program.</summary>
        public string CatalogueFolder => Path.Combine(Folder, "catalogue");

        public string ProductList => Path.Combine(CatalogueFolder, "ProductList.sepl");

        public string InstallRoot => Path.Combine(Folder, "install");

        /// <summary>The sample product's repositories (the repository service stand-in installs the library items there).</summary>
        public string Repositories => SpecialFolders.getProductSharedSettingsPath("Sample Suite").FullName;

        private string MsiStore => Path.Combine(Folder, "products");

        private string SavedDatabase => Path.Combine(Folder, "Configuration.db");

        /// <summary>
        /// Forgets every installation: the database, the products of the Windows Installer stand-in, the installed files and repositories,
        /// the sample add-on kept in the global repository.
        /// </summary>
        public void Reset()
        {
            File.Delete(Database);
            File.Delete(MsiStore);
            foreach (var addOn in SpecialFolders.GlobalRepositoryPath.Exists ? SpecialFolders.GlobalRepositoryPath.GetFiles("SampleAddOn*.seco") : new FileInfo[0])
            {
                addOn.Delete();
            }
            foreach (var folder in new[] { InstallRoot, Repositories })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        internal static string RepositoryFolder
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

        internal static int FreePort()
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
            Reset();
            if (File.Exists(SavedDatabase))
            {
                File.Move(SavedDatabase, Database);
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
