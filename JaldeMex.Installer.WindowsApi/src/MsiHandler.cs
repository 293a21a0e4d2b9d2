using System;
using System.Collections.Generic;
using System.Text;
using JaldeMex.Installer.WindowsApi.WindowsApi.Msi;
using JaldeMex.Installer.WindowsApi.WindowsApi;

namespace JaldeMex.Installer.WindowsApi {

    /// <summary>
    /// A class that wraps the Msi.dll functions that manage installations
    /// </summary>
    public class MsiHandler : IMsiHandler {

        /// <summary>
        /// Each read builds a new dictionary, so callers can change the returned entries without
        /// affecting later reads. The empty values are what a caller sees for any property that is
        /// never filled in.
        /// </summary>
        public static Dictionary<string, string> StandardProperties => new() {
            { MsiProperty.ProductName, "" },
            { MsiProperty.ProductCode, "" },
            { MsiProperty.ProductVersion, "" },
            { MsiProperty.UpgradeCode, "" },
            { "PackageCode", "" },
        };

        /// <summary>
        /// Any instance created overwrites the shared static handler, and the static
        /// GetMsiInstallerProperties only installs a handler once some instance has been created.
        /// </summary>
        public MsiHandler() {
            InstallUiHandlerRecordProperty = new InstallUiHandlerRecord(InstallUiHandlerRecord);
        }

        /// <summary>
        /// Holding the delegate in a static keeps it reachable while native code may still call it;
        /// if a delegate passed to unmanaged code is collected, the callback is left dangling.
        /// </summary>
        private static InstallUiHandlerRecord? InstallUiHandlerRecordProperty { get; set; }

        /// <summary>
        /// Installs an MSI package
        /// </summary>
        /// <param name="msiFileName">Full file name of MSI</param>
        /// <param name="installerParameters">MSI command line parameters</param>
        /// <param name="installUiHandlerRecord">Optional install progress handler</param>
        /// <returns>MSI error code</returns>
        public MsiError InstallMsi(string msiFileName, string installerParameters, InstallUiHandlerRecord? installUiHandlerRecord) {

            // Stays null when no handler is supplied, so the reset call below then passes null
            // with logging mode None.
            InstallUiHandlerRecord? prevUiHandler = null;

            if (installUiHandlerRecord != null) {
                // Suppress internal error dialog
                NativeMethods.MsiSetInternalUI(InstallUiLevel.InstallUiLevelNone, IntPtr.Zero);

                // Install custom UI
                var installLogMode = InstallLogMode.InstallLogModeFatalExit |
                                     InstallLogMode.InstallLogModeError |
                                     InstallLogMode.InstallLogModeWarning |
                                     InstallLogMode.InstallLogModeUser |
                                     InstallLogMode.InstallLogModeInfo |
                                     InstallLogMode.InstallLogModeResolveSource |
                                     InstallLogMode.InstallLogModeOutOfDiskSpace |
                                     InstallLogMode.InstallLogModeInitialize |
                                     InstallLogMode.InstallLogModeTerminate |
                                     InstallLogMode.InstallLogModeShowDialog |
                                     InstallLogMode.InstallLogModeFilesInUse |
                                     InstallLogMode.InstallLogModeRmFilesInUse |
                                     InstallLogMode.InstallLogModeInstallStart |
                                     InstallLogMode.InstallLogModeInstallEnd;
                // The previous handler comes back through the out parameter so it can be restored
                // once the install call returns.
                NativeMethods.MsiSetExternalUIRecord(installUiHandlerRecord, installLogMode, IntPtr.Zero, out prevUiHandler);
            }

            // Install the product
            var result = NativeMethods.MsiInstallProduct(msiFileName, installerParameters);

            // Reset install handler
            NativeMethods.MsiSetExternalUIRecord(prevUiHandler, InstallLogMode.InstallLogModeNone, IntPtr.Zero, out _);

            // Codes that have no named MsiError member still come back as their raw numeric value.
            return (MsiError)result;
        }

        /// <summary>
        /// Uninstalls an MSI package
        /// </summary>
        /// <param name="productCode">Product code of package to uninstall</param>
        /// <param name="installLevel">MSI level of detail for installing</param>
        /// <param name="installState">MSI object's state</param>
        /// <param name="installUiHandlerRecord">Optional install progress handler</param>
        /// <returns>MSI error code</returns>
        public MsiError UnInstallMsi(string productCode, InstallLevel installLevel, InstallState installState,
            InstallUiHandlerRecord installUiHandlerRecord, string installParameters) {
            // Both branches below assign this, so it needs no initial value.
            MsiError result;

            InstallUiHandlerRecord? prevUiHandler = null;

            if (installUiHandlerRecord != null) {
                // Suppress internal error dialog
                NativeMethods.MsiSetInternalUI(InstallUiLevel.InstallUiLevelNone, IntPtr.Zero);

                // Install custom UI
                var installLogMode = InstallLogMode.InstallLogModeFatalExit |
                                     InstallLogMode.InstallLogModeError |
                                     InstallLogMode.InstallLogModeWarning |
                                     InstallLogMode.InstallLogModeUser |
                                     InstallLogMode.InstallLogModeInfo |
                                     InstallLogMode.InstallLogModeResolveSource |
                                     InstallLogMode.InstallLogModeOutOfDiskSpace |
                                     InstallLogMode.InstallLogModeInitialize |
                                     InstallLogMode.InstallLogModeTerminate |
                                     InstallLogMode.InstallLogModeShowDialog |
                                     InstallLogMode.InstallLogModeFilesInUse |
                                     InstallLogMode.InstallLogModeRmFilesInUse |
                                     InstallLogMode.InstallLogModeInstallStart |
                                     InstallLogMode.InstallLogModeInstallEnd;
                // The previous handler is kept so the same external UI state is restored after
                // configuration.
                NativeMethods.MsiSetExternalUIRecord(installUiHandlerRecord, installLogMode, IntPtr.Zero, out prevUiHandler);
            }

            // A whitespace-only parameter string counts as none and takes the plain call; any
            // other text goes to the Ex variant as a command line.
            if (string.IsNullOrWhiteSpace(installParameters)) {
                result = (MsiError)NativeMethods.MsiConfigureProduct(productCode, installLevel, installState);
            } else {
                result = (MsiError)NativeMethods.MsiConfigureProductEx(productCode, installLevel, installState, installParameters);
            }


            // Reset install handler
            NativeMethods.MsiSetExternalUIRecord(prevUiHandler, InstallLogMode.InstallLogModeNone, IntPtr.Zero, out _);

            return result;
        }

        /// <summary>
        /// Repairs an MSI package
        /// </summary>
        /// <param name="msiFilePath">Full file name of MSI to repair</param>
        /// <param name="productCode">Product code of MSI package to repair</param>
        /// <param name="installUiHandlerRecord">Optional install progress handler</param>
        /// <returns>MSI error code</returns>
        public MsiError RepairMsi(string msiFilePath, string productCode, InstallUiHandlerRecord? installUiHandlerRecord) {

            InstallUiHandlerRecord? prevUiHandler = null;

            if (installUiHandlerRecord != null) {
                // Suppress internal error dialog
                NativeMethods.MsiSetInternalUI(InstallUiLevel.InstallUiLevelNone, IntPtr.Zero);

                // Install custom UI
                var installLogMode = InstallLogMode.InstallLogModeFatalExit |
                                     InstallLogMode.InstallLogModeError |
                                     InstallLogMode.InstallLogModeWarning |
                                     InstallLogMode.InstallLogModeUser |
                                     InstallLogMode.InstallLogModeInfo |
                                     InstallLogMode.InstallLogModeResolveSource |
                                     InstallLogMode.InstallLogModeOutOfDiskSpace |
                                     InstallLogMode.InstallLogModeInitialize |
                                     InstallLogMode.InstallLogModeTerminate |
                                     InstallLogMode.InstallLogModeShowDialog |
                                     InstallLogMode.InstallLogModeFilesInUse |
                                     InstallLogMode.InstallLogModeRmFilesInUse |
                                     InstallLogMode.InstallLogModeInstallStart |
                                     InstallLogMode.InstallLogModeInstallEnd;
                NativeMethods.MsiSetExternalUIRecord(installUiHandlerRecord, installLogMode, IntPtr.Zero, out prevUiHandler);
            }

            // Make sure MSI is added to source list
            NativeMethods.MsiSourceListAddSource(productCode, "", 0,
                msiFilePath);

            // The package flag re-caches the package from its source, which is why the file path
            // is added as a source first. The other flags reinstall exact-version files, verify
            // checksums, rewrite user data and recreate shortcuts.
            ReinstallMode reinstallMode = ReinstallMode.ReinstallModeFileExact |
                                          ReinstallMode.ReinstallModeFileVerify |
                                          ReinstallMode.ReinstallModeUserData |
                                          ReinstallMode.ReinstallModeShortcut |
                                          ReinstallMode.ReinstallModePackage;

            // This runs whether or not a UI handler was installed above.
            uint res = NativeMethods.MsiReinstallProduct(productCode, reinstallMode);

            // Reset install handler
            NativeMethods.MsiSetExternalUIRecord(prevUiHandler, InstallLogMode.InstallLogModeNone, IntPtr.Zero, out _);

            return (MsiError)res;
        }

        // Handler function that is called for the installer's handler record
        private static int InstallUiHandlerRecord(IntPtr context, uint messageType,
            IntPtr hRecord) {
            // Every message gets 0 and all arguments are ignored. The handler exists only so a
            // callback can be registered while the internal UI is set to none.
            return 0;
        }

        /// <summary>
        /// Gets properties from an MSI file package
        /// </summary>
        /// <param name="msiFileName">MSI file name</param>
        /// <param name="properties">Properties to request from package</param>
        /// <returns>MSI error code</returns>
        public static MsiError GetMsiInstallerProperties(string msiFileName, out Dictionary<string, string> properties) {
            properties = new(StandardProperties);

            // This is overwritten by the package open and then by each property read.
            var result = MsiError.MsiErrorSuccess;
            // Holds no package until MsiOpenPackageEx succeeds. It is closed only on that success
            // path.
            var packageHandle = 0;

            // I don't know why, but the Dictionary<>.Keys collection won't
            // permit the modification of the dictionary while iterating
            // over the keys.  But it's okay if I iterate over a copy.

            var propertyKeys = new Dictionary<string, string>(properties);

            // Ensure things don't hang trying to get user input

            if (InstallUiHandlerRecordProperty != null) {
                // Suppress internal error dialog
                NativeMethods.MsiSetInternalUI(InstallUiLevel.InstallUiLevelNone, IntPtr.Zero);

                // Install custom UI
                var installLogMode = InstallLogMode.InstallLogModeFatalExit |
                                     InstallLogMode.InstallLogModeError |
                                     InstallLogMode.InstallLogModeWarning |
                                     InstallLogMode.InstallLogModeUser |
                                     InstallLogMode.InstallLogModeInfo |
                                     InstallLogMode.InstallLogModeResolveSource |
                                     InstallLogMode.InstallLogModeOutOfDiskSpace |
                                     InstallLogMode.InstallLogModeInitialize |
                                     InstallLogMode.InstallLogModeTerminate |
                                     InstallLogMode.InstallLogModeShowDialog |
                                     InstallLogMode.InstallLogModeFilesInUse |
                                     InstallLogMode.InstallLogModeRmFilesInUse |
                                     InstallLogMode.InstallLogModeInstallStart |
                                     InstallLogMode.InstallLogModeInstallEnd;
                NativeMethods.MsiSetExternalUIRecord(InstallUiHandlerRecordProperty, installLogMode, IntPtr.Zero, out InstallUiHandlerRecord? prevUiHandler);

                // Reset install handler
                NativeMethods.MsiSetExternalUIRecord(prevUiHandler, InstallLogMode.InstallLogModeNone, IntPtr.Zero, out InstallUiHandlerRecord _);
            }

            // Ignoring machine state lets the file's own properties be read whether or not the
            // product is installed.
            result = (MsiError)NativeMethods.MsiOpenPackageEx(msiFileName, MsiOpenPackageFlags.MsiOpenPackageFlagsIgnoreMachineState, ref packageHandle);

            // If the open fails, every property keeps its empty default and the open error is
            // returned.
            if (result == MsiError.MsiErrorSuccess) {

                // Get the requested properties
                foreach (KeyValuePair<string, string> kvp in propertyKeys) {
                    // This is a character capacity passed in and updated by the native call; it is
                    // reset for each property.
                    int dataSize = 512;
                    var data = new StringBuilder(dataSize);

                    // Each read overwrites result, so the method returns the status of the last
                    // property read.
                    result = (MsiError)NativeMethods.MsiGetProperty(packageHandle, kvp.Key, data, ref dataSize);

                    // The value is stored whatever status the read returned.
                    properties[kvp.Key] = data.ToString();
                }

                NativeMethods.MsiCloseHandle(packageHandle);
            }

            return result;
        }

        /// <summary>
        /// Gets properties from a product installation
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static void GetInstalledProductProperties(Guid productCode, Dictionary<string, string> properties) {

            // I don't know why, but the Dictionary<>.Keys collection won't
            // permit the modification of the dictionary while iterating
            // over the keys.  But it's okay if I iterate over a copy.

            var propertyKeys = new Dictionary<string, string>(properties);

            // Get the requested properties
            foreach (KeyValuePair<string, string> kvp in propertyKeys) {
                // This is a character capacity, updated in place by MsiGetProductInfo and reset
                // for each key.
                int dataSize = 512;
                var data = new StringBuilder(dataSize);

                // "B" formats the GUID with braces, as in {00000000-0000-0000-0000-000000000000}.
                // A failed lookup leaves the caller's existing value in place.
                if (NativeMethods.MsiGetProductInfo(productCode.ToString("B"), kvp.Key, data, ref dataSize) == 0) {
                    properties[kvp.Key] = data.ToString();
                }
            }
        }

        /// <summary>
        /// is the upgrade code installed
        /// </summary>
        /// <param name="upgradeCode"> the upgrade code to be verified</param>
        /// <param name="productCode"> return the product code related to the upgrade code</param>
        /// <returns> true if installed for any product</returns>
        public static bool IsUpgradeCodeInstalled(Guid upgradeCode, out string productCode) {

            // A braced GUID is 38 characters (32 hex digits, 4 hyphens, 2 braces), plus 1 for the
            // terminating null, which makes 39.
            StringBuilder result = new StringBuilder(39);
            uint productIndex = 0, returnVal;

            // check that the upgrade code is installed and return the product code
            returnVal = NativeMethods.MsiEnumRelatedProducts(upgradeCode.ToString("B"), 0, productIndex, result);
            // Any status other than success returns false, including when no product shares the
            // upgrade code. Only the product at index 0 is reported.
            if (returnVal != (int)(MsiError.MsiErrorSuccess)) {
                // upgrade code isn't in the registry, return empty string and false
                productCode = "";
                return false;
            }
            // The code comes back in the braced text form that the enumeration writes.
            productCode = result.ToString();
            return true;
        }

        /// <summary>
        /// Is a product installed that contains the specified upgrade code 
        /// and product code
        /// </summary>
        /// <param name="productCode">currently installed product code</param>
        /// <param name="upgradeCode">installed product's upgrade code</param>
        /// <returns>True if installed</returns>
        public static bool IsProductCodeInstalled(string productCode, Guid upgradeCode) {

            // 39 holds the 38-character braced GUID plus the terminating null.
            StringBuilder result = new StringBuilder(39);
            var productIndex = (uint)0;
            bool isInstalled = false;
            MsiError productFlag = (MsiError)NativeMethods.MsiEnumRelatedProducts(upgradeCode.ToString("B"),
                0, productIndex, result);
            // Enumeration stops at the first status other than success, which includes running
            // past the last related product.
            while (productFlag == MsiError.MsiErrorSuccess) {
                // The comparison is ordinal and case-sensitive, so productCode must match the
                // braced form the enumeration returns.
                if (result.ToString() == productCode) {
                    // product found, return installed
                    isInstalled = true;
                    break;
                }
                // Indexes must start at 0 and rise by one per call for the enumeration to walk
                // every related product.
                productIndex += 1;
                productFlag = (MsiError)NativeMethods.MsiEnumRelatedProducts(upgradeCode.ToString("B"),
                    0, productIndex, result);
            }
            return isInstalled;
        }


        /// <summary>
        /// Returns the installed version of the MSI
        /// </summary>
        /// <param name="productCode">Product Code</param>
        /// <returns></returns>
        public bool GetInstalledVersion(string productCode) {
            // Only reports whether a version string was found; the version itself is discarded.
            return GetInstalledVersion(productCode, out var _);
        }

        /// <summary>
        /// Returns the installed version of the MSI
        /// </summary>
        /// <param name="productCode">Product Code</param>
        /// <param name="installedVersion">Installed version</param>
        /// <returns></returns>
        public static bool GetInstalledVersion(string productCode, out Version? installedVersion) {
            var found = false;

            Dictionary<string, string> properties = new() {
                { "VersionString", "" }
            };
            
            // new Guid throws FormatException unless productCode parses as a GUID, with or without
            // braces.
            GetInstalledProductProperties(new Guid(productCode), properties);

            // Do we have anything returned that is not empty?
            if (!string.IsNullOrEmpty(properties["VersionString"])) {
                found = true;
                installedVersion = new Version(properties["VersionString"]);

                // Drop the Revision number as MSIs build number is not contained in this value when installed
                installedVersion = new Version(
                                            installedVersion.Major != -1 ? installedVersion.Major : 0,
                                            installedVersion.Minor != -1 ? installedVersion.Minor : 0,
                                            installedVersion.Build != -1 ? installedVersion.Build : 0,
                                            0);
            }
            else {
                // Null when the lookup failed or returned an empty string, since a failed lookup
                // leaves the initial "".
                installedVersion = null;
            }

            return found;
        }

        /// <summary>
        /// Determines if an product is installed and if so has the packaged code value
        /// </summary>
        /// <param name="productCode">Product Code</param>
        /// <returns>packaged code value if one exists for the given product code</returns>
        public static string GetInstalledPackageCode(string productCode) {
            // This empty string is returned when the product has no package code or the lookup
            // fails.
            var code = string.Empty;

            Dictionary<string, string> properties = new() {
                { "PackageCode", "" }
            };

            // Throws FormatException when productCode is not GUID text.
            GetInstalledProductProperties(new Guid(productCode), properties);

            // Do we have anything returned that is not empty?
            if (!string.IsNullOrEmpty(properties["PackageCode"])) {
                code = properties["PackageCode"];
            }

            return code;
        }
    }
}
