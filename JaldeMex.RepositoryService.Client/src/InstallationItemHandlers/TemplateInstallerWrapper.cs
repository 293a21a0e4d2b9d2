/*
 * Forwards template library install and uninstall to the static TemplateInstaller, so that
 * TemplateLibItemHandler can depend on ITemplateInstallerWrapper instead of the static calls.
 */
using JaldeMex.Platform.Templates.Installation;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Wrapper class for TemplateInstaller. Useful for creating HighTestCoverage by mocking.
    /// </summary>
    public class TemplateInstallerWrapper : ITemplateInstallerWrapper
    {
        /// <summary>
        /// The library name and device-template flag are handed straight back from
        /// TemplateInstaller; the caller keeps both for the later uninstall.
        /// </summary>
        public void TemplateInstallerInstallTemplateLibrary(string fullFilePath, string rootFolder, out string libraryName, out bool isDeviceTemplate)
        {
            TemplateInstaller.InstallTemplateLibrary(fullFilePath, rootFolder, out libraryName, out isDeviceTemplate);
        }
        /// <summary>
        /// Takes the name and flag that the install call returned.
        /// </summary>
        public void TemplateInstallerUninstallTemplateLibrary(string rootFolder, string libraryName, bool isDeviceTemplate)
        {
            TemplateInstaller.UninstallTemplateLibrary(rootFolder, libraryName, isDeviceTemplate);
        }
    }
}
