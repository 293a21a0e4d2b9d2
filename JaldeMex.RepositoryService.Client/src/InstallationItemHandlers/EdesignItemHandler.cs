/*
 * Installs, uninstalls and checks one eDesign item of a SECO package by calling the repository
 * service client, picking the rule-assembly or the module-description call from the item's
 * ArtifactType. All three operations target the folder built by GetTargetRepositoryDirectoryPath.
 * Install sets the item's UniqueId from the service result. Uninstall and CheckAvailability send
 * that UniqueId back to the service, so it must be set, by Install or otherwise, before they run.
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
    internal sealed class EdesignItemHandler : IInstallationItemHandler
    {
        internal readonly InstallationItem installationItem;
        private readonly TargetConfiguration targetConfiguration;
        private readonly IRepositoryServiceHandler _repositoryServiceHandler;
        private readonly IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Only installationItem and targetConfiguration are checked for null. The service handler
        /// and file system manager are stored as given and are first used in Install, Uninstall or
        /// CheckAvailability.
        /// </summary>
        public EdesignItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IRepositoryServiceHandler repositoryServiceHandler, IFileSystemManager fileSystemManager)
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
        /// install an eDesign rule assembly or module description
        /// </summary>
        /// <param name="tempDirPath">Temporary source directory for the SECO package.</param>
        /// <returns>RemotingResult</returns>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            // LocalPath is relative to the unpacked package folder. If the file is missing, the
            // method returns ManifestFileNotFound without calling the service.
            string sourceFileName = Path.Combine(tempDirPath, installationItem.LocalPath);
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, "", "");
            }

            // Any ArtifactType other than EdesignRuleAssembly takes the module-description path.
            IRemotingResult result = installationItem.ArtifactType == ArtifactType.EdesignRuleAssembly
                ? _repositoryServiceHandler.ServiceClient.InstallEdesignRuleAssembly(sourceFileName, GetTargetRepositoryDirectoryPath())
                : _repositoryServiceHandler.ServiceClient.InstallEdesignModuleDescription(sourceFileName, GetTargetRepositoryDirectoryPath());

            // UniqueId also takes the service's display name, since it is the key that Uninstall
            // and CheckAvailability pass to the service.
            installationItem.DisplayName = result.DisplayName; //displayName
            installationItem.UniqueId = result.DisplayName;    //displayName
            // The cast needs the service to return a RemotingResult instance; any other
            // IRemotingResult implementation throws InvalidCastException here.
            return (RemotingResult)result;
        }

        /// <summary>
        /// uninstall an eDesign rule assembly or module description
        /// </summary>
        public RemotingResult Uninstall()
        {
            return (RemotingResult)(installationItem.ArtifactType == ArtifactType.EdesignRuleAssembly
                ? _repositoryServiceHandler.ServiceClient.UninstallEdesignRuleAssembly(installationItem.UniqueId, GetTargetRepositoryDirectoryPath())
                : _repositoryServiceHandler.ServiceClient.UninstallEdesignModuleDescription(installationItem.UniqueId, GetTargetRepositoryDirectoryPath()));
        }

        /// <summary>
        /// check availability of an eDesign rule assembly or module description
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            bool installed = installationItem.ArtifactType == ArtifactType.EdesignRuleAssembly
                ? _repositoryServiceHandler.ServiceClient.IsEdesignRuleAssemblyInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath())
                : _repositoryServiceHandler.ServiceClient.IsEdesignModuleDescriptionInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath());

            if (!installed)
            {
                return ItemAvailability.NotAvailable;
            }

            return ItemAvailability.Available;
        }

        internal string GetTargetRepositoryDirectoryPath()
        {
            // With product "P" and version directory "V1", the result is P's shared settings
            // folder, then "V1", then "eDesign".
            return Path.Combine(getProductSharedSettingsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), "eDesign");
        }
    }
}
