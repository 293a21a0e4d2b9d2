using System;
using System.Collections.Generic;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.DiskSpace
{
    /// <summary>
    /// This interface defines the accessible members of the DiskSpaceService class.
    /// </summary>
    public interface IDiskSpaceService : IBaseService, IDisposable
    {
        #region Public methods

        /// <summary>
        /// Returns a list of all the drive that are accessible.
        /// filters drives of types (Unknow, No Root Directory, Removable, Ram, Network and Cd Rom)
        /// </summary>
        /// <returns>IReadOnly of available drives</returns>
        IReadOnlyCollection<string> GetAvailableDrives();

        /// <summary>
        /// Provides the amount of required disk space for each SECO divided by installation type.
        /// </summary>
        /// <param name="selectedVersion">The currently selected version</param>
        /// <param name="componentsToInstall">The components to be installed or downloaded.</param>
        /// <param name="componentsToUninstall">The components to be uninstalled or removed.</param>
        /// <param name="selectedSourceMode">The selected source mode.</param>
        /// <returns>RequiredSpaceResponse which will be filled.</returns>
        RequiredSpaceResponse GetRequiredSpaceResponse(InstallerProductConfiguration selectedVersion, IReadOnlyCollection<ComponentInfo> componentsToInstall, IReadOnlyCollection<ComponentInfo> componentsToUninstall, SourceMode selectedSourceMode);

        /// <summary>
        /// Provides the total amount of MB required for all the selected seco components.
        /// </summary>
        /// <param name="componentsToInstall">Components to be installed or downloaded.</param>
        /// <param name="selectedSourceMode">The selected source mode.</param>
        /// <returns>Returns the required space for the secos that needed to install.</returns>
        long GetRequiredSpaceForSecos(IReadOnlyCollection<ComponentInfo> componentsToInstall, SourceMode selectedSourceMode);

        /// <summary>
        /// Checks for the enough space on the drive before installing.
        /// </summary>
        /// <param name="root">The path to check for free space</param>
        /// <param name="requiredSpace">The size to verify if the free space is larger.</param>
        /// <returns>True if the desired available space is available. False otherwise.</returns>
        bool IsEnoughDiskSpaceAvailable(string root, long requiredSpace);

        #endregion Public methods
    }
}
