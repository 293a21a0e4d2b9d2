using System;
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.OfflineMedium
{
    /// <summary>
    /// This interface defines the accessible members of the Offline Medium service class.
    /// </summary>
    public interface IOfflineMediumService : IBaseService, IDisposable
    {
        #region Public methods

        /// <summary>
        /// Creates an offline medium on the destination folder: it will copy the engine base and
        /// all of the other folders needed to Install or Uninstall the product. If the folder need to be cleaned up,
        /// it will ask the user for permission to do so.
        /// </summary>
        /// <param name="label">label</param>
        /// <param name="destinationFolder">Destination folder where the offline medium desired to be stored.</param>
        /// <param name="cleanUpDestinationFolder">Flag for cleanup the selected destination folder.</param>
        void CreateOfflineMedium(string label, string destinationFolder, bool cleanUpDestinationFolder);

        /// <summary>
        /// Checks destinationFolder for an offline medium left incomplete for selectedVersion. The
        /// facade's counterpart names this second argument label.
        /// </summary>
        bool IsPartiallyCreatedOfflineMediumExisting(string destinationFolder, string selectedVersion);

        /// <summary>
        /// The function checks whether the downloaded (external) productVersions.xml is valid.
        /// </summary>
        /// <param name="productListPath">Path to the productVersions.xml.</param>
        /// <param name="listOfNotCorrectVersions">List with all the versions that have been successfully updated.</param>
        /// <returns>If the product list is valid or not.</returns>
        bool IsProductListValid(string productListPath, out List<string> listOfNotCorrectVersions);

        /// <summary>
        /// Checks for the enough space on the drive before installing.
        /// </summary>
        /// <param name="selectedDestinationPath">The path to check for free space</param>
        /// <returns>True if the desired available space is available. False otherwise.</returns>
        bool IsEnoughDiskSpaceAvailable(string selectedDestinationPath);

        /// <summary>
        /// Returns the required space for offline medium.
        /// </summary>
        long GetRequiredSpaceOfflineMedium();

        /// <summary>
        /// The function checks whether the downloaded (external) productVersions.xml is present.
        /// </summary>
        /// <param name="productListFilePath">the path of productVersions.xml from the source folder.</param>
        /// <returns>true if the file is present.</returns>
        public bool IsProductListAndProductVersionListChecksumValid(string productListFilePath);

        /// <summary>
        /// Fetches the presence of ProductVersion.xml.md5 file.
        /// </summary>
        /// <param name="filePath">Path of the file to be fetched.</param>
        /// <returns>True when file exists.</returns>
        public bool ChecksumFileExists(string filePath);

        #endregion Public methods
    }
}
