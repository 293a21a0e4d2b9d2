using System;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Download
{
    /// <summary>
    /// This interface defines the accessible members of the DownloadService class.
    /// </summary>
    public interface IDownloadService : IDisposable
    {
        #region Events

        /// <summary>
        /// Triggered when there is an change to the downloaded file size.
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> DownloadProgressValueChangedEvent;

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Stops the current process of downloading and resets the cancellation status.
        /// </summary>
        void CancelCurrentProcess();

        /// <summary>
        /// Gets a response from the server  and validates the availability of the source.
        /// Additionally, setting installPath and registry should happen here.
        /// </summary>
        /// <returns>Response creation in response to the server availability and the results is returned.</returns>
        bool GetServerResponse();

        /// <summary>
        /// Gets a response from the server at the selected location and validates the availability.
        /// </summary>
        /// <param name="fileUri">The URI to verify if it exists on the server.</param>
        /// <returns>Returns true if there is a response from the server false if there is no response from server</returns>
        bool GetServerResponse(Uri fileUri);

        /// <summary>
        /// Gets the source of the server URI
        /// </summary>
        /// <returns>Returns the source of the server</returns>
        Uri GetServerUri();

        /// <summary>
        /// Pauses the current downloading process
        /// </summary>
        void Pause();

        /// <summary>
        /// Resets the cancellation status and downloads the required manifests again
        /// IMPORTANT: Does not erase the "Repository" and "packages" directories.
        /// </summary>
        void ResetCancellationStatus();

        /// <summary>
        /// Resumes the download that may have been previously paused.
        /// </summary>
        void Resume();

        /// <summary>
        /// Starts the download of the component from the specified location.
        /// </summary>
        /// <param name="serverUri">The URI to download from.</param>
        /// <param name="localRepositoryUri">The URI to download to.</param>
        /// <param name="fileName">Optional: If not provided the file name will be the same as in the URI.</param>
        /// <returns>An DownloadFileResponse object</returns>
        DownloadFileResponseEventArgs StartDownload(Uri serverUri, Uri localRepositoryUri, string fileName = null);

        #endregion Public Methods
    }
}
