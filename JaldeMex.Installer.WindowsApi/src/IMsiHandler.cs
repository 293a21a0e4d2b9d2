/*
 * Contract over the Windows Installer operations. Install, uninstall and repair report their
 * outcome as an MsiError code, and each takes an InstallUiHandlerRecord callback that receives the
 * installer's message records while it works.
 */
using JaldeMex.Installer.WindowsApi.WindowsApi.Msi;

namespace JaldeMex.Installer.WindowsApi {

    /// <summary>
    /// Installs, removes, repairs and queries MSI products (implemented by <see cref="MsiHandler"/>)
    /// </summary>
    public interface IMsiHandler {

        MsiError InstallMsi(string msiFileName, string installerParameters, InstallUiHandlerRecord installUiHandlerRecord);

        MsiError UnInstallMsi(string productCode, InstallLevel installLevel, InstallState installState,
            InstallUiHandlerRecord installUiHandlerRecord, string installParameters);

        MsiError RepairMsi(string msiFilePath, string productCode, InstallUiHandlerRecord installUiHandlerRecord);

        bool GetInstalledVersion(string productCode);
    }
}
