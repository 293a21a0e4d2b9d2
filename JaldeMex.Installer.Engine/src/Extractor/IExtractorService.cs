using System;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Extractor
{
    /// <summary>
    /// This interface defines the accessible members of the ExtractorService class.
    /// </summary>
    public interface IExtractorService
    {
        #region Events

        /// <summary>
        /// Triggered when a SECO is extracted and provides the information about the copying progress.
        /// </summary>
        event EventHandler<InstallerProgressEventArgs> ExtractionProgressEvent;

        #endregion Events

        /// <summary>
        /// Extracts the container component to the indicated folder.
        /// </summary>
        /// <param name="componentPath">The component to unpack.</param>
        /// <param name="extractionPath">The destination folder.</param>
        /// <returns>The folder where the component was extracted.</returns>
        string ExtractContainerSeco(string componentPath, string extractionPath);

        /// <summary>
        /// Progress is reported through ExtractionProgressEvent by default. Passing true for
        /// suppressExtractionNotifications silences it, as UnpackZip also allows.
        /// </summary>
        void StartExtraction(ComponentInfo component, string extractionPath, bool suppressExtractionNotifications = false);

        /// <summary>
        /// Extracts a component to a directory.
        /// </summary>
        /// <param name="componentPath">The full path of the component to be extract.</param>
        /// <param name="destinationPath">The full path for extraction.</param>
        /// <returns>Extracted file path or string.EMPTY if extraction is failed.</returns>
        public string ExtractAddOnReleaseNote(string componentPath, string destinationPath);

        /// <summary>
        ///Unzip a file to a directory.
        /// </summary>
        /// <param name="source">The full path which will be extract.</param>
        /// <param name="destination">The full path for extraction.</param>
        public void UnpackZip(string source, string destination, bool suppressExtractionNotifications = false);
    }
}
