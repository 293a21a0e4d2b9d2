using System;
using System.Runtime.InteropServices;

namespace JaldeMex.Installer.WindowsApi.WindowsApi.Msi {

    /// <summary>
    /// External UI handler: receives the installer's messages (type in the high byte, message box flags below)
    /// and returns 0 (not handled), -1 (ignored) or the button chosen
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate int InstallUiHandlerRecord(IntPtr context, uint messageType, IntPtr hRecord);

    /// <summary>
    /// Passed to MsiSetInternalUI, which returns the level it replaced.
    /// </summary>
    public enum InstallUiLevel {
        InstallUiLevelNone = 2,
    }

    /// <summary>
    /// Message filter of an external UI handler: one bit per message type
    /// </summary>
    [Flags]
    public enum InstallLogMode : uint {
        InstallLogModeNone = 0,
        InstallLogModeFatalExit = 1 << 0,
        InstallLogModeError = 1 << 1,
        InstallLogModeWarning = 1 << 2,
        InstallLogModeUser = 1 << 3,
        InstallLogModeInfo = 1 << 4,
        InstallLogModeFilesInUse = 1 << 5,
        InstallLogModeResolveSource = 1 << 6,
        InstallLogModeOutOfDiskSpace = 1 << 7,
        InstallLogModeInitialize = 1 << 12,
        InstallLogModeTerminate = 1 << 13,
        InstallLogModeShowDialog = 1 << 14,
        InstallLogModeRmFilesInUse = 1 << 25,
        InstallLogModeInstallStart = 1 << 26,
        InstallLogModeInstallEnd = 1 << 27,
    }

    /// <summary>
    /// Members OR into the DWORD that MsiReinstallProduct takes: FileExact | UserData | Package =
    /// 0x510.
    /// </summary>
    [Flags]
    public enum ReinstallMode : uint {
        ReinstallModeFileExact = 0x10,
        ReinstallModeFileVerify = 0x20,
        ReinstallModeUserData = 0x100,
        ReinstallModeShortcut = 0x200,
        ReinstallModePackage = 0x400,
    }

    public enum MsiOpenPackageFlags : uint {
        MsiOpenPackageFlagsIgnoreMachineState = 1,
    }

    /// <summary>
    /// These values pass unchanged to msi.dll, so they must keep these numbers.
    /// </summary>
    public enum InstallLevel {
        InstallLevelDefault = 0,
    }

    public enum InstallState {
        InstallStateAbsent = 2,
        InstallStateLocal = 3,
        InstallStateDefault = 5,
    }

    /// <summary>
    /// Windows Installer property names are case-sensitive, so these strings must match exactly.
    /// </summary>
    public static class MsiProperty {
        public const string ProductName = "ProductName";
        public const string ProductCode = "ProductCode";
        public const string ProductVersion = "ProductVersion";
        public const string UpgradeCode = "UpgradeCode";
    }
}
