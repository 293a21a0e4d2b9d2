/*
 * Downloads files from an update server through a DownloadChannel, with retries, pause, resume and
 * cancellation, and reports download percentages to subscribers. The constructor takes the server
 * address from an optional text file, or else from a built-in address, and derives the product
 * list URI that the parameterless GetServerResponse probes. StartDownload calls DownloadFile
 * repeatedly. Each DownloadFile call builds a fresh channel, polls it until it stops or the file
 * is usable, and turns a bad signature into an exception that StartDownload catches and retries.
 * Pause, Resume and CancelCurrentProcess only set flags and stop the channel; the loops in
 * StartDownload and DownloadFile act on those flags.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using JaldeMex.DownloadBrick;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Download
{
    public class DownloadService : IBaseService, IDisposable, IDownloadService
    {
        /// <summary>
        /// Optional override file in the path root of SystemPath; when it exists, its trimmed text
        /// replaces the built-in server address.
        /// </summary>
        private readonly string _oldServerConfigurationFilePath = Path.Combine(Path.GetPathRoot(Environment.SpecialFolders.SystemPath.FullName), "MachineExpertInstallerServerConfigurationSettings.txt");

        /// <summary>
        /// Channel of the latest attempt, replaced by every DownloadFile call; Pause uses it to
        /// stop the transfer.
        /// </summary>
        private DownloadChannel _channel;
        private Uri _serverUri;
        private Uri _defaultFileOnServerUri;
        /// <summary>
        /// Set on every attempt, and StartDownload's result reports whatever the last attempt
        /// stored here.
        /// </summary>
        private string _fileName;
        private bool _isDownloadPaused;
        /// <summary>
        /// Stays set until ResetCancellationStatus, so later StartDownload calls return at once as
        /// cancelled.
        /// </summary>
        private bool _cancelCurrentAction;
        /// <summary>
        /// Counts exception restarts of StartDownload across its recursive calls; reset to 0 on
        /// every return.
        /// </summary>
        private int _retryDownloadCount;
        /// <summary>
        /// Last percentage sent to subscribers, which keeps reported progress from going down
        /// within one attempt.
        /// </summary>
        private int _oldDownloadValue;
        private bool _disposed;

        #region Constructor

        public DownloadService()
        {
            // Runs during construction, so an override file whose text is not a valid URI makes
            // the constructor throw.
            CreateServerConfigurationFile();
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressValueChangedEvent;

        #endregion

        public bool GetServerResponse()
        {
            return GetServerResponse(_defaultFileOnServerUri);
        }

        public bool GetServerResponse(Uri fileUri)
        {
            try
            {
                if (fileUri == null)
                {
                    return false;
                }

                // Asks only for the remote file's metadata, with a 15000 timeout and no
                // credentials; any exception becomes false in the catch below.
                RemoteFileInfo remoteFileInfo = RemoteFileExplorer.GetRemoteFileInfo(fileUri, 15000, (NetworkCredential)null);
                if (remoteFileInfo.IsValid)
                {
                    return true;
                }

                UpdateLog.Error("Server Response is Invalid " + Path.GetFileNameWithoutExtension(fileUri.LocalPath) + " : " + remoteFileInfo.ExceptionCaughtDuringLastRetrieval);
                return false;
            }
            catch (Exception exception)
            {
                UpdateLog.Error("Unable to get response from server " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Downloads the file, retrying until it is ready to use
        /// </summary>
        public DownloadFileResponseEventArgs StartDownload(Uri serverUri, Uri localRepositoryUri, string fileName = null)
        {
            var count = 0;
            DownloadFileResponseEventArgs lastResponse = null;
            try
            {
                // Trace: each attempt that is not ready sleeps one second and increments count, so
                // the loop stops after 30 failed attempts; a set cancel flag stops it before the
                // next attempt, and lastResponse stays null if no attempt ran.
                while (!_cancelCurrentAction && !(lastResponse = DownloadFile(serverUri, localRepositoryUri, fileName)).IsFileReadyToUse)
                {
                    Thread.Sleep(1000);
                    count++;
                    if (count >= 30)
                    {
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception, such as the wrong-signature DownloadServiceException, restarts the
                // whole loop with a fresh count; the third exception in a row ends with a result
                // that is neither ready nor cancelled.
                UpdateLog.Error(exception.Message + "\n" + exception.StackTrace);
                _retryDownloadCount++;
                if (_retryDownloadCount <= 2)
                {
                    return StartDownload(serverUri, localRepositoryUri, fileName);
                }
                else
                {
                    _retryDownloadCount = 0;
                    return new DownloadFileResponseEventArgs(_fileName, false, false);
                }
            }

            // Also reached inside a recursive retry, so the next StartDownload call gets its full
            // two restarts again.
            _retryDownloadCount = 0;
            return new DownloadFileResponseEventArgs(_fileName, lastResponse != null && lastResponse.IsFileReadyToUse, _cancelCurrentAction);
        }

        private DownloadFileResponseEventArgs DownloadFile(Uri serverUri, Uri localRepositoryUri, string fileName = null)
        {
            _fileName = fileName ?? Path.GetFileNameWithoutExtension(serverUri.AbsolutePath);
            // Lets the new attempt report progress starting from 0.
            _oldDownloadValue = 0;
            // Only the directory of the local URI is used, and the channel is started on that
            // directory alone.
            var localDirectorPath = Path.GetDirectoryName(localRepositoryUri.LocalPath);
            if (localDirectorPath != null && !Directory.Exists(localDirectorPath))
            {
                Directory.CreateDirectory(localDirectorPath);
            }

            // Blocks here, without sleeping, while the service is paused; Resume or
            // CancelCurrentProcess clears the flag.
            do
            {
            }
            while (_isDownloadPaused);

            // Checked after the pause wait, so cancelling during a pause returns a cancelled
            // result instead of starting a transfer.
            if (_cancelCurrentAction)
            {
                return new DownloadFileResponseEventArgs(_fileName, false, true);
            }

            _channel = new DownloadChannel { MinWaitTimeBetweenProgressEvents = 1000, MustCheckSignatureAfterDownload = true };
            if (File.Exists(localRepositoryUri.LocalPath))
            {
                // A partial file left by an earlier attempt or a pause is continued rather than
                // downloaded again.
                _channel.HowToReactOnExistingFile = ReactOnExistingFileMode.TryToContinueTransfer;
            }

            _channel.ProgressEvent += Channel_ProgressEvent;
            _channel.FinishedEvent += Channel_FinishedEvent;

            _channel.StartDownload(serverUri, localDirectorPath);

            // Polls every 100 ms until the channel stops or reports the file usable.
            while (_channel.IsBusy && !_channel.IsLocalFileReadyToUse)
            {
                Thread.Sleep(100);
            }

            if (_channel.ExceptionCaughtDuringLastDownload != null)
            {
                // Compares exact types, so subclasses of these exceptions only reach the generic
                // log line.
                if (_channel.ExceptionCaughtDuringLastDownload.GetType() == typeof(DownloadedFileHasWrongSignatureException))
                {
                    UpdateLog.Error("Exception from Download Brick (wrong signature): " + _channel.ExceptionCaughtDuringLastDownload);
                    throw new DownloadServiceException(Properties.Resources.UnableToDownloadTheFileDueToNetworkIssues);
                }
                else if (_channel.ExceptionCaughtDuringLastDownload.GetType() == typeof(UnauthorizedAccessException))
                {
                    UpdateLog.Error("Exception from Download Brick (UnauthorizedAccessException): " + _channel.ExceptionCaughtDuringLastDownload);
                    try
                    {
                        if (localDirectorPath != null)
                        {
                            // Deletes the local file named after the server path; failures are
                            // swallowed so the attempt still returns a result.
                            File.Delete(Path.Combine(localDirectorPath, Path.GetFileName(serverUri.LocalPath)));
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                // Reached for every exception except the wrong signature, including the
                // unauthorized case.
                UpdateLog.Error("Unknown exception from Download Brick: " + _channel.ExceptionCaughtDuringLastDownload);
            }

            // Readiness comes from the channel even after a logged exception, so StartDownload
            // retries such attempts.
            return new DownloadFileResponseEventArgs(_fileName, _channel.IsLocalFileReadyToUse, false);
        }

        private void Channel_FinishedEvent(object sender, EventArgs e)
        {
            // Only a successful finish raises an event.
            if (sender is DownloadChannel channel && channel.IsLocalFileReadyToUse)
            {
                RaiseProgressChangedEvent(channel, DownloadStatus.Downloaded);
            }
        }

        private void RaiseProgressChangedEvent(DownloadChannel channel, DownloadStatus downloadStatus)
        {
            var newDownloadPercentageValue = GetDownloadPercentageValue(channel);
            // Example: after 40 has been reported, 35 is dropped, while another 40 is raised
            // again.
            if (newDownloadPercentageValue < _oldDownloadValue)
            {
                return;
            }

            _oldDownloadValue = newDownloadPercentageValue;
            // Only downloads whose URI ends in .seco reach subscribers, although other files still
            // update _oldDownloadValue.
            if (Path.GetExtension(channel.DownloadUri.AbsoluteUri) == ".seco")
            {
                DownloadProgressValueChangedEvent?.Invoke(this, new DownloadProgressEventArgs(newDownloadPercentageValue, _fileName ?? Path.GetFileNameWithoutExtension(channel.DownloadUri.AbsoluteUri), channel.DownloadRate, downloadStatus));
            }
        }

        private static int GetDownloadPercentageValue(DownloadChannel channel)
        {
            // An unknown or zero total reports 0 and avoids dividing by zero.
            if (channel.TotalFileSizeInBytes <= 0)
            {
                return 0;
            }

            // Multiplies before the truncating division: 1500 of 4000 bytes gives 150000 / 4000 =
            // 37.
            return int.Parse((100L * channel.DownloadedFileSizeInBytes / channel.TotalFileSizeInBytes).ToString(), CultureInfo.CurrentCulture);
        }

        public void Pause()
        {
            if (_channel == null)
            {
                return;
            }

            // The next DownloadFile attempt then waits in its pause loop until Resume or
            // cancellation.
            _channel.StopDownloadAsap();
            _isDownloadPaused = true;
            RaiseProgressChangedEvent(_channel, DownloadStatus.Paused);
        }

        public void Resume()
        {
            if (!_isDownloadPaused)
            {
                return;
            }

            // Only clears the flag; the waiting DownloadFile attempt then starts a new channel
            // that continues the existing file.
            _isDownloadPaused = false;
        }

        private void Channel_ProgressEvent(object sender, EventArgs e)
        {
            if (!(sender is DownloadChannel channel))
            {
                return;
            }

            RaiseProgressChangedEvent(channel, DownloadStatus.Downloading);
        }

        private void ConfigureServerUri(string serverPath)
        {
            _serverUri = new Uri(serverPath);
            // Path.Combine appends the product list file name to the server address string.
            _defaultFileOnServerUri = new Uri(Path.Combine(serverPath, "ProductList.sepl"));
        }

        public Uri GetServerUri()
        {
            return _serverUri;
        }

        public void CancelCurrentProcess()
        {
            // Clearing the pause flag lets a waiting DownloadFile exit and return a cancelled
            // result.
            _isDownloadPaused = false;
            _cancelCurrentAction = true;
        }

        public void ResetCancellationStatus()
        {
            _isDownloadPaused = false;
            _cancelCurrentAction = false;
        }

        private void CreateServerConfigurationFile()
        {
            ConfigureServerUri(File.Exists(_oldServerConfigurationFilePath)
                ? File.ReadAllText(_oldServerConfigurationFilePath).Trim()
                : @"https://updates.vendor.example/download/SoMachine%20IIoT/Release/");
        }

        #region Disposable

        private void UnSubscribeEvents()
        {
            if (_channel != null)
            {
                _channel.ProgressEvent -= Channel_ProgressEvent;
                _channel.FinishedEvent -= Channel_FinishedEvent;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guarded by _disposed, so repeated calls unsubscribe only once.
            if (disposing && !_disposed)
            {
                UnSubscribeEvents();

                _disposed = true;
            }
        }

        public void Dispose() // NOSONAR
        {
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
