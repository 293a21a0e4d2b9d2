/*
 * Places a project template file of a SECO package through FileItemHandler, below the product's
 * documents folder, the version directory and "Project Templates". The package's top folder is
 * removed from LocalPath before it is appended.
 */
using JaldeMex.Installer.Utilities;
using System;
using System.IO;
using static JaldeMex.Installer.Environment.SpecialFolders;
namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Installs a project template of a SECO package into the product's documents.
    /// </summary>
    internal class ProjectTemplateItemHandler : FileItemHandler
    {
        /// <summary>
        /// The name contains a space and forms the last segment of DestinationPathRoot.
        /// </summary>
        internal const string ProjectTemplatesDirectoryName = "Project Templates";

        internal readonly TargetConfiguration targetConfiguration;

        protected override string DestinationPathRoot
        {
            get
            {
                return Path.Combine(getProductDocumentsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), ProjectTemplatesDirectoryName);
            }
        }

        /// <summary>
        /// A null installationItem is rejected by the base constructor, then a null
        /// targetConfiguration here.
        /// </summary>
        public ProjectTemplateItemHandler(Installer.Manifest.SecoPackage.InstallationItem installationItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager) : base(installationItem, fileSystemManager)
        {
            if (targetConfiguration == null)
            {
                throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            }

            this.targetConfiguration = targetConfiguration;
        }
    }
}
