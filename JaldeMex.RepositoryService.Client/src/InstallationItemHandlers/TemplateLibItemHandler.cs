/*
 * Installs and uninstalls template libraries through ITemplateInstallerWrapper instead of the
 * repository service, under the product's shared settings folder for the target version. Install
 * makes sure that folder exists, lets the wrapper install the library, and records the returned
 * library name as DisplayName and UniqueId along with the device-template flag. Uninstall passes
 * exactly those stored values back to the wrapper, so it depends on Install having filled them in.
 * Exceptions from the wrapper are returned as a RemotingResult instead of being thrown.
 */
using Seco.Common.RemotingTypes;
using System;
using System.IO;
using System.Xml;
using JaldeMex.Platform.Templates.Installation;
using static JaldeMex.Installer.Environment.SpecialFolders;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    internal sealed class TemplateLibItemHandler : IInstallationItemHandler
    {        
        /// <summary>
        /// Install writes DisplayName, UniqueId and IsDeviceTemplate back onto this item, and
        /// Uninstall reads them.
        /// </summary>
        private readonly InstallationItem _installationItem;
        private readonly TargetConfiguration _targetConfiguration;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly ITemplateInstallerWrapper _templateInstallerWrapper;

        public TemplateLibItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager, ITemplateInstallerWrapper templateInstallerWrapper)
        {
            if (installationItem == null)
            {
                throw new ArgumentNullException("installationItem", "installationItem is null.");
            }

            if (targetConfiguration == null)
            {
                throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            }

            _installationItem = installationItem;
            _targetConfiguration = targetConfiguration;
            _fileSystemManager = fileSystemManager;
            // Not checked for null. ItemHandlerFactory passes a new TemplateInstallerWrapper, and
            // a test can pass a mock instead.
            _templateInstallerWrapper = templateInstallerWrapper;
        }

        /// <summary>
        /// Install a Template library
        /// Execute following steps for installation:
        ///      1. Extract Smart template OR Device template using templateInstallerWrapper
        ///      2. The displayName and UniqueId gets populated using the extracted information
        /// </summary>
        /// <param name="tempDirPath">Temporary source directory for the SECO package.</param>
        /// <returns>RemotingResult</returns>
        public RemotingResult Install(string tempDirPath, XmlDocument manifest)
        {
            string sourceFileName = Path.Combine(tempDirPath, _installationItem.LocalPath);
            if (!_fileSystemManager.FileExists(sourceFileName))
            {
                // A missing source file means no directory is created and the item is left
                // unchanged.
                return new RemotingResult(RepositoryActionResult.ManifestFileNotFound, string.Empty, string.Empty);
            }

            var targetRepositoryDirPath = GetTargetRepositoryDirectoryPath();
            // The target folder is created before the install call. This step is outside the try,
            // so a failure here is thrown to the caller.
            if (!_fileSystemManager.DirectoryExists(targetRepositoryDirPath))
            {
                _fileSystemManager.CreateDirectory(targetRepositoryDirPath);
            }
            try
            {
                // The library name, UniqueId and flag are assigned only after the installer
                // returns.
                _templateInstallerWrapper.TemplateInstallerInstallTemplateLibrary(sourceFileName, targetRepositoryDirPath, out string libraryName, out bool isDeviceTemplate);
                _installationItem.DisplayName = libraryName;  
                _installationItem.UniqueId = libraryName;
                _installationItem.IsDeviceTemplate = isDeviceTemplate;
            }
            catch (Exception ex)
            {
                // If the installer throws, DisplayName still holds whatever value the item had
                // before this call, and the result carries that value.
                return new RemotingResult(ex, _installationItem.DisplayName, _installationItem.DisplayName);
              
            }

            return new RemotingResult(RepositoryActionResult.Success, _installationItem.DisplayName, _installationItem.DisplayName);
        }

        /// <summary>
        /// Uninstall a Template library
        /// Execute following steps for un-installation:
        ///      1. Uninstall Smart/Device template using templateInstallerWrapper
        /// </summary>
        public RemotingResult Uninstall()
        {
            
            try
            {
                // Uses the UniqueId and IsDeviceTemplate recorded by Install; for an item that was
                // never installed, whatever those fields hold is passed on.
                _templateInstallerWrapper.TemplateInstallerUninstallTemplateLibrary(GetTargetRepositoryDirectoryPath(), _installationItem.UniqueId, _installationItem.IsDeviceTemplate);
            }
            catch(Exception ex)
            {
                return new RemotingResult(ex, _installationItem.DisplayName, _installationItem.DisplayName);
              
            }

            // On success DisplayName fills both strings, as it does in the Install results.
            return new RemotingResult(RepositoryActionResult.Success, _installationItem.DisplayName, _installationItem.DisplayName);
        }

        /// <summary>
        /// check availability of a Template library 
        /// </summary>
        public ItemAvailability CheckAvailability()
        {
            throw new NotImplementedException();
        }        

        /// <summary>
        /// get the target repository path
        /// </summary>
        private string GetTargetRepositoryDirectoryPath()
        {
            // Unlike the other repository handlers, no subfolder is added: for shared settings
            // folder S and version folder V this gives S\V, which the installer receives as its
            // root folder.
            return Path.Combine(getProductSharedSettingsPath(_targetConfiguration.ProductName).FullName, _targetConfiguration.GetVersionDirectoryName());
        }
    }    
}
