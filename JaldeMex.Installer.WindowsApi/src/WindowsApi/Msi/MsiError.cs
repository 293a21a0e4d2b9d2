/*
 * Names the result codes that the msi.dll calls in NativeMethods return as uint. Because the enum
 * is uint-backed, a raw result casts directly, and codes not listed here keep their numeric value.
 */
namespace JaldeMex.Installer.WindowsApi.WindowsApi.Msi {

    /// <summary>
    /// Windows Installer result codes
    /// </summary>
    public enum MsiError : uint {
        MsiErrorSuccess = 0,
        MsiErrorInvalidHandle = 6,
        MsiErrorInvalidParameter = 87,
        MsiErrorMoreData = 234,
        MsiErrorNoMoreItems = 259,
        MsiErrorInstallUserExit = 1602,
        MsiErrorInstallFailure = 1603,
        MsiErrorUnknownProduct = 1605,
        MsiErrorUnknownProperty = 1608,
        MsiErrorInstallPackageOpenFailed = 1619,
        MsiErrorInstallPackageInvalid = 1620,
        SucessRebootInitiated = 1641,
    }
}
