/*
 * Places an online help file of a SECO package below the folder that
 * targetConfiguration.GetOnlineHelpPath returns, while FileItemHandler does the copying, deletion
 * and existence checks. The package's top folder is stripped from LocalPath, and the rest is kept
 * below that help folder.
 */
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using System;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Installs an online help file of a SECO package ("OnlineHelp/&lt;language&gt;/...") into the online help of the target.
    /// </summary>
    internal class OnlineHelpFileItemHandler : FileItemHandler
    {
        internal readonly TargetConfiguration targetConfiguration;

        protected override string DestinationPathRoot
        {
            get
            {
                return targetConfiguration.GetOnlineHelpPath();
            }
        }

        /// <summary>
        /// The base constructor rejects a null installationItem first, then this one rejects a null
        /// targetConfiguration.
        /// </summary>
        public OnlineHelpFileItemHandler(InstallationItem installationItem, TargetConfiguration targetConfiguration, IFileSystemManager fileSystemManager) : base(installationItem, fileSystemManager)
        {
            if (targetConfiguration == null)
            {
                throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            }

            this.targetConfiguration = targetConfiguration;
        }
    }
}
