/*
 * Finds the executable of the current user's default http handler and opens URIs with it. The
 * constructor resolves the path once. GetProgId reads the ProgId from the user's http UserChoice
 * key, then GetDefaultBrowserPath reads that ProgId's shell\open\command value, trims it to the
 * .exe path and keeps it only if its signature checks pass. When no path survives, StartBrowser
 * hands the URI to the shell instead.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IdentityModel;
using System.IO;
using JaldeMex.Platform.DigitalSignatures;
using JaldeMex.Platform.DigitalSignatures.Common;
using System.Security.Cryptography.X509Certificates;

namespace MELSALIO.Help
{
    internal class DefaultBrowser
    {
        /// <summary>
        /// Empty when the handler couldn't be read or its signature couldn't be confirmed, in which
        /// case StartBrowser falls back to the shell.
        /// </summary>
        private readonly string _defaultBrowserPath;
        private readonly HelpBrickLogger _helpBrickLogger;
        private const string ExeSuffix = ".exe";
        private const string ShellOpenCommand = "\\shell\\open\\command";
        private const string UserChoice = "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";

        internal DefaultBrowser(HelpBrickLogger helpBrickLogger)
        {
            _helpBrickLogger = helpBrickLogger;
            _defaultBrowserPath = GetDefaultBrowserPath();
        }
        
        internal void StartBrowser(Uri browserPath)
        {
            if (string.IsNullOrEmpty(_defaultBrowserPath))
            {
                // Without a verified path the URI itself is started, so the shell's own
                // association picks the program.
                Process.Start(browserPath.AbsoluteUri);
                _helpBrickLogger.Error("The default browser was not found. The Uri was called by Process.Start(uri)");
                return;
            }

            // The URI is wrapped in quotes so it reaches the browser as a single argument.
            Process.Start(_defaultBrowserPath, "\"" + browserPath.AbsoluteUri + "\"");

            _helpBrickLogger.Info("Started default browser with following Uri: " + browserPath.AbsoluteUri);
        }

        internal string GetDefaultBrowserPath()
        {
            var pathOfAppWithShellOpenCmd = GetProgId() + ShellOpenCommand;
            var pathOfBrowserExe = string.Empty;

            using (RegistryKey applicationPath = Registry.ClassesRoot.OpenSubKey(pathOfAppWithShellOpenCmd))
            {
                if (applicationPath != null)
                {
                    try
                    {
                        // The command text is lowercased and stripped of quotes, so
                        // "C:\App\app.exe" --flag "%1" becomes c:\app\app.exe --flag %1. A missing
                        // default value makes ToString throw here.
                        pathOfAppWithShellOpenCmd = applicationPath.GetValue(null).ToString().ToLower(CultureInfo.InvariantCulture).Replace("\"", "");
                        if (!pathOfAppWithShellOpenCmd.EndsWith(ExeSuffix))
                        {
                            // Everything after the last ".exe" is cut off, which leaves
                            // c:\app\app.exe in the example above.
                            pathOfAppWithShellOpenCmd = pathOfAppWithShellOpenCmd.Substring(0, pathOfAppWithShellOpenCmd.LastIndexOf(ExeSuffix, StringComparison.Ordinal) + ExeSuffix.Length);
                        }

                        pathOfAppWithShellOpenCmd = new FileInfo(Path.GetFullPath(pathOfAppWithShellOpenCmd)).ToString();

                        try
                        {
                            var certificate = new X509Certificate2(pathOfAppWithShellOpenCmd);

                            // The path is kept only if the file's signing certificate chain
                            // verifies and VerifySignedFile reports Success; either failure is
                            // logged as a signature warning.
                            if (!certificate.Verify() || VerifySignedFile.Verify(pathOfAppWithShellOpenCmd, false, new List<string>()) != VerificationTrustResults.Success)
                            {
                                throw new SignatureVerificationFailedException();
                            }

                            pathOfBrowserExe = pathOfAppWithShellOpenCmd;
                        }
                        catch (SignatureVerificationFailedException)
                        {
                            _helpBrickLogger.Warn("Couldn't verify the digital signature of the browser " + pathOfAppWithShellOpenCmd);
                        }
                    }
                    catch
                    {
                        // Other exceptions end here and leave the path empty, such as a missing
                        // default value or one raised by the X509Certificate2 constructor.
                        _helpBrickLogger.Warn("The registry value was set incorrectly, or some unknown browser was used");
                    }
                }
            }

            return pathOfBrowserExe;
        }

        /// <summary>
        /// Returns null when the UserChoice key or its Progid value is missing. The switch only
        /// logs a browser name and never changes the returned value.
        /// </summary>
        private string GetProgId()
        {
            string progId = null;
            using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(UserChoice))
            {
                if (userChoiceKey == null)
                {
                    _helpBrickLogger.Warn("No User Choice Key was found in the Registry");
                }
                else
                {
                    object progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue == null)
                    {
                        _helpBrickLogger.Warn("The value of the User Choice Key was empty");
                    }
                    else
                    {
                        progId = progIdValue.ToString();
                    }
                }

                switch (progId)
                {
                    case "IE.HTTP":
                        _helpBrickLogger.Info("The default browser is Internet Explorer");
                        break;
                    case "FirefoxURL":
                        _helpBrickLogger.Info("The default browser is FireFox");
                        break;
                    case "ChromeHTML":
                        _helpBrickLogger.Info("The default browser is Chrome");
                        break;
                    case "AppXq0fevzme2pys62n3e0fbqa7peapykr8v":
                        _helpBrickLogger.Info("The default browser is Edge");
                        break;
                    case "OperaStable":
                        _helpBrickLogger.Info("The default browser is Opera");
                        break;
                    default:
                        _helpBrickLogger.Info("The default browser is unknown");
                        break;
                }
            }

            return progId;
        }
    }
}
