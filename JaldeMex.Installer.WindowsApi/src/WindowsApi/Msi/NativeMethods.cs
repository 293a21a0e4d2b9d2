/*
 * Declares the P/Invoke signatures into msi.dll; each call returns a raw uint code that maps onto
 * MsiError. Calls that return a string use the Windows Installer buffer protocol: the caller
 * passes a StringBuilder and its capacity in characters. When the buffer is too small, the call
 * returns the more-data code and updates the count.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JaldeMex.Installer.WindowsApi.WindowsApi.Msi {

    /// <summary>
    /// The msi.dll entry points (Windows Installer). CharSet.Auto takes the W entry points on Windows;
    /// under Mono, JaldeMex.Installer.WindowsApi.dll.config maps msi.dll to the stand-in in stubs/msi.
    /// </summary>
    public static class NativeMethods {

        /// <summary>
        /// Returns the previous UI level, so the caller can restore it afterwards.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern InstallUiLevel MsiSetInternalUI(InstallUiLevel dwUiLevel, IntPtr phWnd);

        /// <summary>
        /// The delegate must stay referenced from managed code for as long as it is registered,
        /// because the marshaled function pointer does not keep it alive for the garbage collector.
        /// The previously registered handler comes back through the out parameter.
        /// </summary>
        [DllImport("msi.dll")]
        public static extern uint MsiSetExternalUIRecord(InstallUiHandlerRecord puiHandler, InstallLogMode dwMessageFilter,
            IntPtr pvContext, out InstallUiHandlerRecord ppuiPrevHandler);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);

        /// <summary>
        /// The Ex variant below takes the same arguments plus a command line of property settings.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiConfigureProduct(string szProduct, InstallLevel iInstallLevel, InstallState eInstallState);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiConfigureProductEx(string szProduct, InstallLevel iInstallLevel, InstallState eInstallState,
            string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiSourceListAddSource(string szProduct, string szUserName, uint dwReserved, string szSource);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiReinstallProduct(string szProduct, ReinstallMode szReinstallMode);

        /// <summary>
        /// On success, hProduct receives a handle that must be released with MsiCloseHandle; this
        /// code types handles as int.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiOpenPackageEx(string szPackagePath, MsiOpenPackageFlags dwOptions, ref int hProduct);

        /// <summary>
        /// pcchValueBuf is in/out: on input it is the capacity in characters, and on output it is
        /// the value's length without the terminator.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiGetProperty(int hInstall, string szName, StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll")]
        public static extern uint MsiCloseHandle(int hAny);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);

        /// <summary>
        /// lpProductBuf must hold at least 39 characters, a product code GUID plus its terminator.
        /// Callers raise iProductIndex from 0 until the no-more-items code comes back.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint iProductIndex, StringBuilder lpProductBuf);

        /// <summary>
        /// Formats the record that an <see cref="InstallUiHandlerRecord"/> receives into its message text
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern uint MsiFormatRecord(int hInstall, IntPtr hRecord, StringBuilder szResultBuf, ref int pcchResultBuf);
    }
}
