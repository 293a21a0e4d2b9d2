/*
 * Installs, uninstalls and checks the three Smart Template artifact kinds (module, plug-in and
 * common) through the repository service client, all under a per-product, per-version Smart
 * Template folder. Each operation switches on the item's ArtifactType to choose the matching
 * service call. Install stores the display name returned by the service as both DisplayName and
 * UniqueId. CheckAvailability looks the item up by that UniqueId, but Uninstall rebuilds the
 * installed path from LocalPath instead. Any other ArtifactType makes Install and Uninstall return
 * an Exception result and CheckAvailability report NotAvailable.
 */
using Seco.Common.RemotingTypes;
using System;
using System.IO;
using System.Xml;
using static JaldeMex.Installer.Environment.SpecialFolders;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    internal sealed class SmartTemplateItemHandler : IInstallationItemHandler
    {
        internal readonly InstallationItem installationItem;
        private readonly TargetConfiguration targetConfiguration;
        private readonly IRepositoryServiceHandler _repositoryServiceHandler;
        private readonly IFileSystemManager _fileSystemManager;

        public SmartTemplateItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IRepositoryServiceHandler repositoryServiceHandler, IFileSystemManager fileSystemManager)
        {
            if (installationItem == null)
            {
                throw new ArgumentNullException("installationItem");
            }

            if (targetConfiguration == null)
            {
                throw new ArgumentNullException("targetConfiguration");
            }

            this.installationItem = installationItem;
            this.targetConfiguration = targetConfiguration;
            _repositoryServiceHandler = repositoryServiceHandler;
            _fileSystemManager = fileSystemManager;
        }

        /// <summary>
        /// install Smart Templates
        /// </summary>
        /// <param name="tempDirPath">Temporary source directory for the SECO package.</param>
        /// <returns>RemotingResult</returns>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            string sourceFileName = Path.Combine(tempDirPath, installationItem.LocalPath);
            // A missing source file is reported before the artifact type is looked at.
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, "", "");
            }

            // Stays null when ArtifactType is none of the three Smart Template kinds.
            IRemotingResult result = null;
            switch (installationItem.ArtifactType)
            {
                case ArtifactType.SmartTemplateModule:
                    result = _repositoryServiceHandler.ServiceClient.InstallSmartTemplateModule(sourceFileName, GetTargetRepositoryDirectoryPath());
                    break;
                case ArtifactType.SmartTemplatePlugin:
                    // The path is stored in a local here, but it is the same value the other
                    // branches compute inline.
                    string SmartTemplateLibraryPath = GetTargetRepositoryDirectoryPath();
                    result = _repositoryServiceHandler.ServiceClient.InstallSmartTemplatePlugin(sourceFileName, SmartTemplateLibraryPath);
                    break;
                case ArtifactType.SmartTemplateCommon:
                    result = _repositoryServiceHandler.ServiceClient.InstallSmartTemplateCommon(sourceFileName, GetTargetRepositoryDirectoryPath());
                    break;
            }

            if (result == null)
            {
                // Reported as an Exception result even though nothing was thrown, and the item's
                // names are left unchanged.
                return new RemotingResult(RepositoryActionResult.Exception, string.Empty, string.Empty);
            }

            installationItem.DisplayName = result.DisplayName; //displayName
            // UniqueId takes the display name, which is the key CheckAvailability later sends to
            // the service.
            installationItem.UniqueId = result.DisplayName;    //displayName
            return (RemotingResult)result;
        }

        /// <summary>
        /// uninstall Smart Templates
        /// </summary>
        public RemotingResult Uninstall()
        {
            IRemotingResult result = null;
            switch (installationItem.ArtifactType)
            {
                case ArtifactType.SmartTemplateModule:
                    // Every occurrence of the exact text smarttemplate\ is removed, matching case,
                    // and what is left is joined to the target folder. Example: LocalPath
                    // smarttemplate\x.mod with target T gives T\x.mod. UniqueId is not used in any
                    // of these branches.
                    result = _repositoryServiceHandler.ServiceClient.UninstallSmartTemplateModule(Path.Combine(GetTargetRepositoryDirectoryPath(), installationItem.LocalPath.Replace("smarttemplate\\", "")), GetTargetRepositoryDirectoryPath());
                    break;
                case ArtifactType.SmartTemplatePlugin:
                    result = _repositoryServiceHandler.ServiceClient.UninstallSmartTemplatePlugin(Path.Combine(GetTargetRepositoryDirectoryPath(), installationItem.LocalPath.Replace("smarttemplate\\", "")), GetTargetRepositoryDirectoryPath());
                    break;
                case ArtifactType.SmartTemplateCommon:
                    result = _repositoryServiceHandler.ServiceClient.UninstallSmartTemplateCommon(Path.Combine(GetTargetRepositoryDirectoryPath(), installationItem.LocalPath.Replace("smarttemplate\\", "")), GetTargetRepositoryDirectoryPath());
                    break;
            }

            // An ArtifactType outside the three kinds again gives an Exception result without
            // calling the service.
            if (result == null)
            {
                return new RemotingResult(RepositoryActionResult.Exception, string.Empty, string.Empty);
            }

            return (RemotingResult)result;
        }

        /// <summary>
        /// check availability of a Smart Template 
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            // Starts as not installed, so an ArtifactType outside the three kinds reports
            // NotAvailable.
            bool installed = false;

            switch (installationItem.ArtifactType)
            {
                case ArtifactType.SmartTemplateModule:
                    installed = _repositoryServiceHandler.ServiceClient.IsSmartTemplateModuleInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath());
                    break;
                case ArtifactType.SmartTemplatePlugin:
                    installed = _repositoryServiceHandler.ServiceClient.IsSmartTemplatePluginInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath());
                    break;
                case ArtifactType.SmartTemplateCommon:
                    installed = _repositoryServiceHandler.ServiceClient.IsSmartTemplateCommonInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath());
                    break;
            }

            if (!installed)
            {
                return ItemAvailability.NotAvailable;
            }

            return ItemAvailability.Available;
        }

        internal string GetTargetRepositoryDirectoryPath()
        {
            // For shared settings folder S and version folder V this gives S\V\Smart Template,
            // which every branch uses.
            return Path.Combine(getProductSharedSettingsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), "Smart Template");
        }
    }
}
