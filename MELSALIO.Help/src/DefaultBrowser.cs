using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IdentityModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace MELSALIO.Help
{
    internal class DefaultBrowser
    {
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
                Process.Start(browserPath.AbsoluteUri);
                _helpBrickLogger.Error("The default browser was not found. The Uri was called by Process.Start(uri)");
                return;
            }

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
                        pathOfAppWithShellOpenCmd = applicationPath.GetValue(null).ToString().ToLower(CultureInfo.InvariantCulture).Replace("\"", "");
                        if (!pathOfAppWithShellOpenCmd.EndsWith(ExeSuffix))
                        {
                            pathOfAppWithShellOpenCmd = pathOfAppWithShellOpenCmd.Substring(0, pathOfAppWithShellOpenCmd.LastIndexOf(ExeSuffix, StringComparison.Ordinal) + ExeSuffix.Length);
                        }

                        pathOfAppWithShellOpenCmd = new FileInfo(Path.GetFullPath(pathOfAppWithShellOpenCmd)).ToString();

                        try
                        {
                            var certificate = new X509Certificate2(pathOfAppWithShellOpenCmd);

                            if (!certificate.Verify() || !IsFileSignatureValid(pathOfAppWithShellOpenCmd))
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
                        _helpBrickLogger.Warn("The registry value was set incorrectly, or some unknown browser was used");
                    }
                }
            }

            return pathOfBrowserExe;
        }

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

        private static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        private static bool IsFileSignatureValid(string filePath)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = filePath };
            IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFileInfo, false);
                try
                {
                    var trustData = new WinTrustData
                    {
                        cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                        dwUIChoice = 2, // WTD_UI_NONE
                        fdwRevocationChecks = 0, // WTD_REVOKE_NONE
                        dwUnionChoice = 1, // WTD_CHOICE_FILE
                        pFile = pFileInfo
                    };
                    return WinVerifyTrust(IntPtr.Zero, WintrustActionGenericVerifyV2, ref trustData) == 0;
                }
                finally
                {
                    Marshal.DestroyStructure(pFileInfo, typeof(WinTrustFileInfo));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pFileInfo);
            }
        }
    }
}
