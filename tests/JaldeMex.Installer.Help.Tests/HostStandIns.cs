using System;
using System.Diagnostics;
using System.IO;
using JaldeMex.Installer.Tests;
using Microsoft.Win32;

namespace JaldeMex.Installer.Help.Tests
{
    /// <summary>
    /// Runs the help server stand-in (stubs/helpserver/helpserver.py) on a free port of 127.0.0.1 for the tests.
    /// </summary>
    public sealed class HelpServer : IDisposable
    {
        private readonly Process _server;

        public HelpServer() : this(null) { }

        internal HelpServer(string certificateFolder)
        {
            JaldeMex.Installer.Tests.MachineStateLock.Acquire();
            // Without a certificate folder the server runs plain http. With one, it reads cert.pem
            // and key.pem from that folder and serves https.
            var tls = certificateFolder == null ? string.Empty : $" --cert \"{Path.Combine(certificateFolder, "cert.pem")}\" --key \"{Path.Combine(certificateFolder, "key.pem")}\"";
            // Port 0 lets the server choose a free port, which it then reports on its first output
            // line.
            _server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(DownloadServerStandIn.RepositoryFolder, "stubs", "helpserver", "helpserver.py")}\" --port 0{tls}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // This blocks until the server writes its first line, then reads the second
            // space-separated word as the port. For example, "x 54321" gives 54321.
            Port = int.Parse(_server.StandardOutput.ReadLine().Split(' ')[1]);
        }

        public int Port { get; }

        public void Dispose()
        {
            // The fixture is disposed once per test class, and that is when the server process
            // ends.
            _server.Kill();
            _server.Dispose();
        }
    }

    /// <summary>
    /// Runs the help server stand-in over https with the certificate that stubs/helpserver/make-cert.sh made and Mono trusts.
    /// </summary>
    public sealed class HttpsHelpServer : IDisposable
    {
        private readonly HelpServer _server = new HelpServer(Path.Combine(DownloadServerStandIn.RepositoryFolder, "stubs", "helpserver", "bin"));

        public int Port => _server.Port;

        public void Dispose() => _server.Dispose();
    }

    /// <summary>
    /// Registers the browser stand-in (stubs/browser) as the default browser where DefaultBrowser looks:
    /// HKCU UserChoice ProgId and HKCR\{ProgId}\shell\open\command. The copy lies in a lower-case path,
    /// since DefaultBrowser lower-cases the command.
    /// </summary>
    internal sealed class BrowserStandIn : IDisposable
    {
        private const string UserChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
        private const string ProgId = "JaldeMexTestBrowser";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "jaldemex-browser-" + Guid.NewGuid().ToString("N"));

        internal BrowserStandIn()
        {
            Directory.CreateDirectory(_folder);
            // browser.exe has to sit next to the test assembly. It is copied into a folder whose
            // own name is lower-case.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "browser.exe"), Path.Combine(_folder, "browser.exe"));
            using (var key = Registry.CurrentUser.CreateSubKey(UserChoice))
            {
                // This is the value that DefaultBrowser reads the ProgId from.
                key.SetValue("Progid", ProgId);
            }
            using (var key = Registry.ClassesRoot.CreateSubKey(ProgId + @"\shell\open\command"))
            {
                // This is the key's default value. The quotes around %1 keep a URL with spaces as
                // a single argument.
                key.SetValue(null, $"\"{Path.Combine(_folder, "browser.exe")}\" \"%1\"");
            }
        }

        private int _urlsRead;

        internal string UrlFile => Path.Combine(_folder, "urls.txt");

        /// <summary>
        /// The next URL the browser got, waiting up to 20 s for the browser process.
        /// </summary>
        internal string NextUrl()
        {
            // The loop waits up to 200 rounds of 100 ms (20 s) until urls.txt holds more lines
            // than have been read so far.
            for (var wait = 0; wait < 200 && (!File.Exists(UrlFile) || File.ReadAllLines(UrlFile).Length <= _urlsRead); wait++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // If the wait runs out with no new line, this throws and the test fails.
            return File.ReadAllLines(UrlFile)[_urlsRead++];
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown when the key does not exist.
            Registry.CurrentUser.DeleteSubKeyTree(UserChoice, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ProgId, false);
            Directory.Delete(_folder, true);
        }
    }
}
