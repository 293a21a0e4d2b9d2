/*
 * Installs, uninstalls and checks managed libraries by handing a source file and a per-product,
 * per-version Managed Libraries folder to the repository service client. Install stores the
 * display name returned by the service as both DisplayName and UniqueId. Uninstall and
 * CheckAvailability pass that UniqueId back to the service, so a library is identified by its
 * display name and has no separate ID.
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
    internal sealed class LibraryItemHandler : IInstallationItemHandler
    {
        /// <summary>
        /// Install writes DisplayName and UniqueId back onto this item, which is shared with the
        /// caller.
        /// </summary>
        internal readonly InstallationItem installationItem;
        private readonly TargetConfiguration targetConfiguration;
        private readonly IRepositoryServiceHandler _repositoryServiceHandler;
        private readonly IFileSystemManager _fileSystemManager;

        internal LibraryItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IRepositoryServiceHandler repositoryServiceHandler, IFileSystemManager fileSystemManager)
        {
            // Only the item and the configuration are rejected when null; the service handler and
            // file system manager are stored as given.
            if (installationItem == null)
            {
                throw new ArgumentNullException("installationItem", "installationItem is null.");
            }

            if (targetConfiguration == null)
            {
                throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            }

            this.installationItem = installationItem;
            this.targetConfiguration = targetConfiguration;
            _repositoryServiceHandler = repositoryServiceHandler;
            _fileSystemManager = fileSystemManager;
        }

        /// <summary>
        /// install a library
        /// </summary>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            // A rooted LocalPath would make Path.Combine ignore tempDirPath.
            string sourceFileName = Path.Combine(tempDirPath, installationItem.LocalPath);
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                // A missing source file is reported without calling the service, and the item is
                // left unchanged.
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, "", "");
            }

            IRemotingResult result = _repositoryServiceHandler.ServiceClient.InstallLibrary(sourceFileName, GetTargetRepositoryDirectoryPath());
            installationItem.DisplayName = result.DisplayName;  //displayName
            // The display name doubles as the key used later for uninstall and lookup.
            installationItem.UniqueId = result.DisplayName;     //displayName

            // The result is cast to the concrete type, so a service result of any other type would
            // throw InvalidCastException.
            return (RemotingResult)result;
        }

        /// <summary>
        /// uninstall a library
        /// </summary>
        public RemotingResult Uninstall()
        {
            return (RemotingResult)_repositoryServiceHandler.ServiceClient.UninstallLibrary(installationItem.UniqueId, GetTargetRepositoryDirectoryPath());
        }

        /// <summary>
        /// check availability of a library
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            if (!_repositoryServiceHandler.ServiceClient.IsLibraryInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath()))
            {
                return ItemAvailability.NotAvailable;
            }

            return ItemAvailability.Available;
        }

        internal string GetTargetRepositoryDirectoryPath()
        {
            // For shared settings folder S and version folder V this gives S\V\Managed Libraries.
            return Path.Combine(getProductSharedSettingsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), "Managed Libraries");
        }
    }
}
