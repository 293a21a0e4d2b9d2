/*
 * Defines the contract the package handler uses to install and uninstall a package's items for a
 * target product version, recording the results in the given database service.
 * StartupCdsPackageHandler supplies the product configuration the later calls depend on, so it
 * comes first.
 */
using System;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.RepositoryService.Client;

namespace JaldeMex.Installer.Engine.CDSPackage
{
    public interface ICdsPackageInstaller : IDisposable
    {
        /// <summary>
        /// Both install and uninstall need this call beforehand; the product configuration is kept
        /// for starting the repository service if an item requires it.
        /// </summary>
        void StartupCdsPackageHandler(InstallerProductConfiguration installerProductConfiguration);

        void InstallInstallationItems(string dataPath,
                                      PackageComponentItems installationItems,
                                      TargetConfiguration softwareTargetConfiguration,
                                      string packageLabel,
                                      string productLabel,
                                      Package package,
                                      IDatabaseService databaseService);

        void UnInstallInstallationItems(PackageComponentItems installationItems,
                                        TargetConfiguration softwareTargetConfiguration,
                                        string packageLabel,
                                        string productLabel,
                                        Package package,
                                        IDatabaseService databaseService);
    }
}
