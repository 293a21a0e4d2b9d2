/*
 * Places an example file of a SECO package through FileItemHandler, whose install, uninstall and
 * availability checks all resolve paths against the DestinationPathRoot defined here.
 * KeepLocalSecoFileStructure is not overridden, so the package's top folder is removed from
 * LocalPath before it is appended to this root.
 */
using JaldeMex.Installer.Utilities;
using System;
using System.IO;
using static JaldeMex.Installer.Environment.SpecialFolders;
namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Installs an example of a SECO package into the product's documents.
    /// </summary>
    internal class ExampleItemHandler : FileItemHandler
    {
        internal const string ExamplesDirectoryName = "Examples";

        internal readonly TargetConfiguration targetConfiguration;

        protected override string DestinationPathRoot
        {
            get
            {
                // The root is the product's documents folder, then the version directory, then
                // "Examples". It is rebuilt on each access from targetConfiguration.
                return Path.Combine(getProductDocumentsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), ExamplesDirectoryName);
            }
        }

        /// <summary>
        /// The base constructor rejects a null installationItem before this check rejects a null
        /// targetConfiguration.
        /// </summary>
        public ExampleItemHandler(Installer.Manifest.SecoPackage.InstallationItem installationItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager) : base(installationItem, fileSystemManager)
        {
            if (targetConfiguration == null)
            {
                throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            }

            this.targetConfiguration = targetConfiguration;
        }
    }
}
