/*
 * Contract for installing and removing single items of a package against a target configuration.
 * Results come back as RemotingResult values, and the handler is IDisposable.
 */
using System;
using Seco.Common.RemotingTypes;
using JaldeMex.Installer.Manifest.CDSPackage;

namespace JaldeMex.RepositoryService.Client
{
    /// <summary>
    /// Installs and uninstalls the items of a CDS package.
    /// </summary>
    public interface ICDSPackageHandler : IDisposable
    {
        BaseSecoHandler BaseSecoHandler { get; set; }

        /// <summary>
        /// Only installing needs the unpacked package directory; UninstallItem works from the
        /// configuration, the item and the package alone.
        /// </summary>
        RemotingResult InstallItem(string unpackedPackageDirectoryPath, TargetConfiguration targetConfiguration, PackageComponentItem itemToInstall, Package package);

        RemotingResult UninstallItem(TargetConfiguration targetConfiguration, PackageComponentItem itemToUninstall, Package package);
    }
}
