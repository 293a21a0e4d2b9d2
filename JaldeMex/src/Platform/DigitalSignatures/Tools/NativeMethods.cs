using System;
using System.Runtime.InteropServices;

namespace JaldeMex.Platform.DigitalSignatures.Tools
{
    /// <summary>
    /// Defines the memory allocation method.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem,
    }

    /////////////////////////////////////////
    // Revocation Checking Flags
    //
    // Specifies which state to check for revocation
    /////////////////////////////////////////
    internal enum RevocationCheckFlags
    {
        None = 0x00000000,          // WTD_REVOCATION_CHECK_NONE
        WholeChain = 0x00000001,    // WTD_REVOCATION_CHECK_CHAIN
    }

    /////////////////////////////////////////
    // State Actions
    //
    // Defines what action for verification
    /////////////////////////////////////////
    internal enum StateAction
    {
        Ignore = 0x00000000,    // WTD_STATEACTION_IGNORE
        Verify = 0x00000001,    // WTD_STATEACTION_VERIFY
        Close = 0x00000002,    // WTD_STATEACTION_CLOSE
        AutoCache = 0x00000003,    // WTD_STATEACTION_AUTO_CACHE
        AutoCacheFlush = 0x00000004,    // WTD_STATEACTION_AUTO_CACHE_FLUSH
    }

    internal enum UIContext
    {
        Execute = 0,
        Install = 1
    }

    /////////////////////////////////////////
    // Choice of user interface
    //
    // Defines whether Win32 user interface used or not
    /////////////////////////////////////////
    internal enum UiChoice
    {
        All = 1,    // WTD_UI_ALL
        NoUI = 2,   // WTD_UI_NONE
        NoBad = 3,   // WTD_UI_NOBAD
        NoGood = 4,   // WTD_UI_NOGOOD
    }

    /////////////////////////////////////////
    // Union choice
    //
    // Defines which verification operation is requested
    /////////////////////////////////////////
    internal enum UnionChoice
    {
        File = 1,       // WTD_CHOICE_FILE
        Catalog = 2,    // WTD_CHOICE_CATALOG
        Blob = 3,    // WTD_CHOICE_BLOB
        Signer = 4,    // WTD_CHOICE_SIGNER
        Cert = 5,    // WTD_CHOICE_CERT
    }
    /// <summary>
    /// WINTRUST_FILE_INFO: the file to verify.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal sealed class WinTrustFileInfo
    {
        /// <summary>
        /// Set from the marshaled size, so WinVerifyTrust can tell which version of the structure
        /// it receives.
        /// </summary>
        public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
        public string FilePath;
        public IntPtr FileHandle = IntPtr.Zero;
        public IntPtr KnownSubject = IntPtr.Zero;
    }

    /// <summary>
    /// WINTRUST_DATA: what WinVerifyTrust verifies and how.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal sealed class WinTrustData : IDisposable
    {
        /// <summary>
        /// The fields are marshaled in declaration order as WINTRUST_DATA, so their order and types
        /// must stay as they are.
        /// </summary>
        public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        public IntPtr PolicyCallbackData = IntPtr.Zero;
        public IntPtr SIPClientData = IntPtr.Zero;
        public UiChoice UIChoice = UiChoice.NoUI;
        public RevocationCheckFlags RevocationChecks;
        public UnionChoice UnionChoice = UnionChoice.File;
        public IntPtr FileInfoPtr;
        /// <summary>
        /// With Ignore, no state data is kept, so no closing call is needed after verification.
        /// </summary>
        public StateAction StateAction = StateAction.Ignore;
        public IntPtr StateData = IntPtr.Zero;
        public string URLReference;
        public uint ProvFlags;
        public UIContext UIContext = UIContext.Execute;
        public IntPtr SignatureSettings = IntPtr.Zero;

        public WinTrustData(string fileName, RevocationCheckFlags revocationChecks)
        {
            RevocationChecks = revocationChecks;
            // The file info lives in unmanaged memory that this instance owns until Dispose.
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // false: the block was just allocated, so there is no old structure to release.
            Marshal.StructureToPtr(new WinTrustFileInfo { FilePath = fileName }, FileInfoPtr, false);
        }

        public void Dispose()
        {
            // This releases the marshaled FilePath string, which must happen before the block that
            // holds its pointer is freed.
            Marshal.DestroyStructure(FileInfoPtr, typeof(WinTrustFileInfo));
            Marshal.FreeCoTaskMem(FileInfoPtr);
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2: Authenticode policy.
        /// </summary>
        public static readonly Guid WintrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern uint WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WinTrustData pWVTData);
    }
}
