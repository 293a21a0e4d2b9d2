using JaldeMex.Installer.Manifest.CDSPackage;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    /// <summary>
    /// Installs and uninstalls one item of a CDS package.
    /// </summary>
    internal interface IPackageItemHandler
    {
        /// <summary>
        /// Item paths are resolved relative to tempDirPath, the folder holding the unpacked
        /// package.
        /// </summary>
        RemotingResult Install(string tempDirPath, Package package);

        RemotingResult Uninstall(Package package);
    }
}
