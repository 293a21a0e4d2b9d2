/*
 * Installs, uninstalls and checks device descriptions by handing a source file and a per-product,
 * per-version Devices folder to the repository service client. Install finds the file inside the
 * unpacked package, lets the service install it, and stores the display name and device ID it
 * returns on the installation item. Uninstall and CheckAvailability then look the description up
 * by that stored UniqueId. They therefore rely on Install, or some other code, having filled
 * UniqueId in.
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
    internal sealed class DeviceDescriptionItemHandler : IInstallationItemHandler
    {
        /// <summary>
        /// This item is shared with the caller, and Install writes DisplayName and UniqueId back
        /// onto it.
        /// </summary>
        internal readonly InstallationItem installationItem;
        private readonly TargetConfiguration targetConfiguration;
        private readonly IRepositoryServiceHandler _repositoryServiceHandler;
        private readonly IFileSystemManager _fileSystemManager;

        public DeviceDescriptionItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IRepositoryServiceHandler repositoryServiceHandler,IFileSystemManager fileSystemManager)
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
        /// install device description
        /// </summary>
        /// <param name="tempDirPath">Temporary source directory for the SECO package.</param>
        /// <returns>RemotingResult</returns>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            // LocalPath is relative to the unpacked package. If it were rooted, Path.Combine would
            // return it unchanged and ignore tempDirPath.
            string sourceFileName = Path.Combine(tempDirPath, installationItem.LocalPath);
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                // A missing source file is reported as ManifestFileNotFound without calling the
                // service, and the item is left unchanged.
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, string.Empty, string.Empty);
            }

            IRemotingResult result = _repositoryServiceHandler.ServiceClient.InstallDeviceDescription(sourceFileName, GetTargetRepositoryDirectoryPath());
            installationItem.DisplayName = result.DisplayName;  //displayName
            // The device ID becomes the key that Uninstall and CheckAvailability later pass back
            // to the service.
            installationItem.UniqueId = result.DeviceID;        //deviceId

            // The interface result is cast to the concrete type, so a service result of any other
            // type would throw InvalidCastException here.
            return (RemotingResult)result;
        }

        /// <summary>
        /// uninstall device description
        /// </summary>
        public RemotingResult Uninstall()
        {
            return (RemotingResult)_repositoryServiceHandler.ServiceClient.UninstallDeviceDescription(installationItem.UniqueId, GetTargetRepositoryDirectoryPath());
        }

        /// <summary>
        /// check availability of a device description
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            if (!_repositoryServiceHandler.ServiceClient.IsDeviceDescriptionInstalled(installationItem.UniqueId, GetTargetRepositoryDirectoryPath()))
            {
                return ItemAvailability.NotAvailable;
            }

            return ItemAvailability.Available;
        }

        internal string GetTargetRepositoryDirectoryPath()
        {
            // For shared settings folder S and version folder V this gives S\V\Devices, the same
            // folder for install, uninstall and lookup.
            return Path.Combine(getProductSharedSettingsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), "Devices");
        }
    }
}
