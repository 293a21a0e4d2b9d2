/*
 * Installs public documents through the FileItemHandler base. It supplies a destination under the
 * product's documents folder and returns true for the base's KeepLocalSecoFileStructure flag.
 */
using JaldeMex.Installer.Utilities;
using System;
using System.IO;
using static JaldeMex.Installer.Environment.SpecialFolders;
namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    internal class PublicDocumentItemHandler : FileItemHandler
    {
        internal const string PublicDocumentsDirectoryName = "Documents";

        internal readonly TargetConfiguration targetConfiguration;

        /// <summary>
        /// Computed on every read; for documents folder D and version folder V it gives
        /// D\V\Documents.
        /// </summary>
        protected override string DestinationPathRoot
        {
            get
            {
                return Path.Combine(getProductDocumentsPath(targetConfiguration.ProductName).FullName, targetConfiguration.GetVersionDirectoryName(), PublicDocumentsDirectoryName);
            }
        }

        /// <summary>
        /// Always true for this handler; only the base class reads it.
        /// </summary>
        protected override bool KeepLocalSecoFileStructure
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The base constructor runs before this null check and before targetConfiguration is
        /// assigned.
        /// </summary>
        public PublicDocumentItemHandler(Installer.Manifest.SecoPackage.InstallationItem installationItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager) : base(installationItem, fileSystemManager) 
        {
            if (targetConfiguration == null) 
            { 
              throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null."); 
            }

            this.targetConfiguration = targetConfiguration;
        }
    }
}
