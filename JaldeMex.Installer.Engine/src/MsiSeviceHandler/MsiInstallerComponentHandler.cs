/*
 * Runs the Windows Installer package of a component through the injected IMsiHandler. Install
 * builds a property command line from the version and the component, Repair finds the package in
 * the unpacked folder, and Uninstall goes by product code alone. Execute wraps each call, raising
 * MsiInstallerProgressStartEvent at 0 before it and at 100 after it, and returns the installer's
 * result. While the installer runs, InstallUiHandler passes its errors, warnings and user messages
 * to MsiProgressEvent subscribers and turns their answer back into a Windows result code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowsApi;
using JaldeMex.Installer.WindowsApi.WindowsApi;
using JaldeMex.Installer.WindowsApi.WindowsApi.Msi;

namespace JaldeMex.Installer.Engine.MsiSeviceHandler
{
    /// <summary>
    ///     Installs, repairs and removes the Windows Installer package of a component (the one .msi at the root of
    ///     its unpacked seco) and hands the installer's messages on as events.
    /// </summary>
    public class MsiInstallerComponentHandler
    {
        /// <summary>
        /// The high byte of an installer UI message holds its type and the lower bits hold message
        /// box flags. These four type values are the fatal exit, error, warning and user kinds.
        /// </summary>
        private const uint MessageTypeMask = 0xFF000000;
        private const uint FatalExitMessage = 0x00000000;
        private const uint ErrorMessage = 0x01000000;
        private const uint WarningMessage = 0x02000000;
        private const uint UserMessage = 0x03000000;

        private readonly IMsiHandler _msiHandler;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly InstallUiHandlerRecord _installUiHandler;

        public MsiInstallerComponentHandler(IMsiHandler msiHandler, IFileSystemManager fileSystemManager)
        {
            _msiHandler = msiHandler;
            _fileSystemManager = fileSystemManager;
            // The method group is stored once, so every call gets the same delegate and it stays
            // reachable for as long as this handler lives.
            _installUiHandler = InstallUiHandler;
        }

        public event EventHandler<InstallerProgressEventArgs> MsiInstallerProgressStartEvent;

        public event EventHandler<MsiProgressEventArgs> MsiProgressEvent;

        /// <summary>
        ///     Installs the package with the selected languages (for components whose language features can be modified)
        ///     and the version's custom installation folder.
        /// </summary>
        public MsiError Install(InstallerProductConfiguration selectedVersion, ComponentInfo component)
        {
            var parameters = new List<string> { component.InstallerParameter, "CUSTOMINSTALLATIONFOLDER=" + selectedVersion.CustomInstallFolder };
            if (component.IsLanguageFeatureModificationSupported)
            {
                parameters.Add("ADDLOCAL=" + string.Join(",", selectedVersion.SelectedLanguages.Values));
                if (!string.IsNullOrEmpty(selectedVersion.LanguagesForUninstallation))
                {
                    parameters.Add("REMOVE=" + selectedVersion.LanguagesForUninstallation);
                }
            }

            // Null or empty entries, such as a missing InstallerParameter, are dropped before
            // joining with spaces. An empty language selection still adds "ADDLOCAL=" because that
            // entry is not empty. Example: no InstallerParameter, folder V2.1 and languages LangEN
            // and LangDE give "CUSTOMINSTALLATIONFOLDER=V2.1 ADDLOCAL=LangEN,LangDE".
            string commandLine = string.Join(" ", parameters.Where(p => !string.IsNullOrEmpty(p)));
            UpdateLog.Info("Installing " + component.Label + " with parameters: " + commandLine);
            return Execute(InstallerAction.Install, () => _msiHandler.InstallMsi(GetMsiFilePath(component), commandLine, _installUiHandler));
        }

        public MsiError Repair(ComponentInfo component)
        {
            // Repair needs the unpacked package file and the product code, while Uninstall below
            // uses only the product code and never looks for the package.
            return Execute(InstallerAction.Repair, () => _msiHandler.RepairMsi(GetMsiFilePath(component), component.ProductCode, _installUiHandler));
        }

        public MsiError Uninstall(ComponentInfo component, string installParameters)
        {
            return Execute(InstallerAction.Uninstall, () => _msiHandler.UnInstallMsi(component.ProductCode, InstallLevel.InstallLevelDefault,
                InstallState.InstallStateAbsent, _installUiHandler, installParameters));
        }

        private MsiError Execute(InstallerAction action, Func<MsiError> msiAction)
        {
            MsiInstallerProgressStartEvent?.Invoke(this, new InstallerProgressEventArgs(0, action));
            MsiError result = msiAction();
            MsiInstallerProgressStartEvent?.Invoke(this, new InstallerProgressEventArgs(100, action, true));
            return result;
        }

        private string GetMsiFilePath(ComponentInfo component)
        {
            // Only the top level of the unpacked folder is searched. First throws
            // InvalidOperationException when no .msi is there, and when there are several, the
            // first one listed is used.
            return _fileSystemManager.DirectoryGetFiles(component.UnpackedDirectoryPath, "*.msi", SearchOption.TopDirectoryOnly).First();
        }

        /// <summary>
        ///     Hands errors, warnings and user messages of the installer to the subscribers and answers with their result.
        /// </summary>
        private int InstallUiHandler(IntPtr context, uint messageType, IntPtr record)
        {
            MsiProgressEventType progressEventType;
            // Example: 0x01000031 masks to 0x01000000, an error, and its low bits 0x31 mean
            // OK/Cancel buttons with a warning icon. Other types, such as progress, return 0 so
            // the installer handles them itself.
            switch (messageType & MessageTypeMask)
            {
                case FatalExitMessage:
                case ErrorMessage:
                    progressEventType = MsiProgressEventType.Error;
                    break;
                case WarningMessage:
                    progressEventType = MsiProgressEventType.Warning;
                    break;
                case UserMessage:
                    progressEventType = MsiProgressEventType.Information;
                    break;
                default:
                    return 0;
            }

            var flags = (User32.MessageBoxFlags)(messageType & ~MessageTypeMask);
            var eventArgs = new MsiProgressEventArgs(GetMessageText(record), progressEventType,
                MessageBoxConverter.GetMessageOptions(MessageBoxConverter.GetWindowsApiOptions(flags)));
            UpdateLog.Info("Windows Installer " + progressEventType + ": " + eventArgs.Message);
            MsiProgressEvent?.Invoke(this, eventArgs);
            // Whatever answer a subscriber leaves in Result is converted to the Windows result
            // code the installer waits for.
            return (int)MessageBoxConverter.GetWindowsApiResult(eventArgs.Result);
        }

        private static string GetMessageText(IntPtr record)
        {
            // MsiFormatRecord counts in characters. On ERROR_MORE_DATA it sets size to the needed
            // length without the terminating null, so the retry adds one.
            int size = 1024;
            var text = new StringBuilder(size);
            if ((MsiError)NativeMethods.MsiFormatRecord(0, record, text, ref size) == MsiError.MsiErrorMoreData)
            {
                text = new StringBuilder(++size);
                NativeMethods.MsiFormatRecord(0, record, text, ref size);
            }

            return text.ToString();
        }
    }
}
