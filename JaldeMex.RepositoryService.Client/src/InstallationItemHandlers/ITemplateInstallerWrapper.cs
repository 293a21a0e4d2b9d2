namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Installs and uninstalls template libraries (see <see cref="TemplateInstallerWrapper"/>).
    /// </summary>
    public interface ITemplateInstallerWrapper
    {
        /// <summary>
        /// Install yields the library name and device-template flag that the uninstall call takes
        /// back, together with the same root folder.
        /// </summary>
        void TemplateInstallerInstallTemplateLibrary(string fullFilePath, string rootFolder, out string libraryName, out bool isDeviceTemplate);

        void TemplateInstallerUninstallTemplateLibrary(string rootFolder, string libraryName, bool isDeviceTemplate);
    }
}
