/*
 * Describes the component handler that starts and reports on the repository service, installs and
 * uninstalls components for a product configuration, raises progress events, and exposes the
 * BaseSecoHandler that package installers reuse once the service has started.
 */
using System;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Utilities;
using JaldeMex.RepositoryService.Client;

namespace JaldeMex.Installer.Engine.Component
{
    public interface IBasicComponentHandler : IBaseService, IDisposable
    {
        void StartRepositoryService(InstallerProductConfiguration productConfiguration);

        bool Install(InstallerProductConfiguration productConfiguration, ComponentInfo component);

        void UnInstall(InstallerProductConfiguration productConfiguration, ComponentInfo component);

        void CheckIfRepositoryServiceIsRunning();

        event EventHandler<InstallerProgressEventArgs> InstallerProgressStartEvent;

        /// <summary>
        /// Checked before StartRepositoryService so the service is started only once.
        /// </summary>
        bool IsRepositoryServiceStarted { get; set; }

        BaseSecoHandler BaseSecoHandler { get; }

        IRepositoryServiceHandler RepositoryServiceHandler { get; }
    }
}
