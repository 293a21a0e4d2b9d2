using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using JaldeMex.Platform.DigitalSignatures;
using JaldeMex.Platform.DigitalSignatures.Common;

namespace JaldeMex.DownloadBrick
{
    /// <summary>
    /// Downloads one file at a time from an http, https or file URI into a local folder, on a background thread.
    /// </summary>
    public class DownloadChannel
    {
        private const int BufferSize = 81920;

        private Thread _worker;
        private volatile bool _isBusy;
        private volatile bool _isLocalFileReadyToUse;
        private volatile bool _stopDownloadAsap;

        /// <summary>
        /// Raised on the download thread while the file is transferred, at most once per MinWaitTimeBetweenProgressEvents.
        /// </summary>
        public event EventHandler ProgressEvent;

        /// <summary>
        /// Raised on the download thread when a download has ended: done, failed or stopped.
        /// </summary>
        public event EventHandler FinishedEvent;

        /// <summary>
        /// The least time in milliseconds between two progress events.
        /// </summary>
        public int MinWaitTimeBetweenProgressEvents { get; set; } = 500;

        /// <summary>
        /// Checks the signature of each downloaded file.
        /// </summary>
        public bool MustCheckSignatureAfterDownload { get; set; }

        public ReactOnExistingFileMode HowToReactOnExistingFile { get; set; }

        public NetworkCredential NetworkCredentialToUse { get; set; }

        /// <summary>
        /// True from StartDownload until the download has ended and the finished event is raised.
        /// </summary>
        public bool IsBusy => _isBusy;

        /// <summary>
        /// True once the whole file is at DestinationFilePath.
        /// </summary>
        public bool IsLocalFileReadyToUse => _isLocalFileReadyToUse;

        public Exception ExceptionCaughtDuringLastDownload { get; private set; }

        public Uri DownloadUri { get; private set; }

        public string DestinationFilePath { get; private set; }

        public long DownloadedFileSizeInBytes { get; private set; }

        /// <summary>
        /// The size of the whole file; 0 while it is unknown.
        /// </summary>
        public long TotalFileSizeInBytes { get; private set; }

        /// <summary>
        /// The transfer rate of the running download in Mbit/s.
        /// </summary>
        public double DownloadRate { get; private set; }

        /// <summary>
        /// Starts downloading the file into the folder, under the last segment of its URI; returns at once.
        /// </summary>
        /// <param name="downloadUri">The file to download (http, https or file).</param>
        /// <param name="destinationFolderPath">The local folder; it is created if missing.</param>
        public void StartDownload(Uri downloadUri, string destinationFolderPath)
        {
            if (_worker != null && _worker != Thread.CurrentThread) _worker.Join();

            DownloadUri = downloadUri;
            DestinationFilePath = Path.Combine(destinationFolderPath, Path.GetFileName(downloadUri.LocalPath));
            ExceptionCaughtDuringLastDownload = null;
            DownloadedFileSizeInBytes = 0;
            TotalFileSizeInBytes = 0;
            DownloadRate = 0;
            _isLocalFileReadyToUse = false;
            _stopDownloadAsap = false;
            _isBusy = true;

            _worker = new Thread(Download) { IsBackground = true };
            _worker.Start();
        }

        /// <summary>
        /// Stops the running download; the part already transferred stays on disk so that TryToContinueTransfer can resume it.
        /// </summary>
        public void StopDownloadAsap()
        {
            _stopDownloadAsap = true;
        }

        private void Download()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DestinationFilePath));
                bool fileExists = File.Exists(DestinationFilePath);
                long existingLength = fileExists && HowToReactOnExistingFile == ReactOnExistingFileMode.TryToContinueTransfer ? new FileInfo(DestinationFilePath).Length : 0;

                if ((fileExists && HowToReactOnExistingFile == ReactOnExistingFileMode.DoNotStartNewDownload) || Transfer(existingLength))
                {
                    DownloadedFileSizeInBytes = TotalFileSizeInBytes = new FileInfo(DestinationFilePath).Length;
                    var trustResult = MustCheckSignatureAfterDownload ? VerifySignedFile.Verify(DestinationFilePath, false, new List<string>()) : VerificationTrustResults.Success;
                    if (trustResult == VerificationTrustResults.ProviderUnknown)
                    {
                        // No Authenticode verifier is at hand: the file is handed on as unverified, never as validly signed.
                        ExceptionCaughtDuringLastDownload = new NotSupportedException("The signature of " + DestinationFilePath + " cannot be verified on this system; the file is unverified.");
                    }
                    else if (trustResult != VerificationTrustResults.Success && trustResult != VerificationTrustResults.SubjectFormUnknown)
                    {
                        // a file of a kind that carries a signature (a program, a Windows Installer package) is used only validly signed
                        throw new DownloadedFileHasWrongSignatureException("The signature of " + DestinationFilePath + " is not valid: " + trustResult);
                    }

                    _isLocalFileReadyToUse = true;
                }
            }
            catch (Exception exception)
            {
                ExceptionCaughtDuringLastDownload = exception;
            }

            try
            {
                FinishedEvent?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                if (_worker == Thread.CurrentThread) _isBusy = false;
            }
        }

        /// <summary>
        /// Transfers the file, after the first existingLength bytes of the local file where the source allows it.
        /// </summary>
        /// <returns>True if the whole file was transferred; false if the download was stopped.</returns>
        private bool Transfer(long existingLength)
        {
            WebRequest request = WebRequest.Create(DownloadUri);
            request.Credentials = NetworkCredentialToUse;
            if (existingLength > 0 && request is HttpWebRequest httpRequest)
            {
                httpRequest.AddRange(existingLength);
            }

            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException exception) when ((exception.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // The local file is as long as the remote one or longer: it is complete if the sizes match, else it is loaded anew.
                string contentRange = exception.Response.Headers["Content-Range"];
                exception.Response.Close();
                return contentRange == "bytes */" + existingLength || Transfer(0);
            }

            using (response)
            using (Stream source = response.GetResponseStream())
            {
                long offset = 0;
                long length = response.ContentLength;
                if (response is HttpWebResponse httpResponse)
                {
                    offset = httpResponse.StatusCode == HttpStatusCode.PartialContent ? existingLength : 0;
                }
                else if (existingLength <= length)
                {
                    offset = source.Seek(existingLength, SeekOrigin.Begin);
                    length -= offset;
                }

                TotalFileSizeInBytes = length < 0 ? 0 : offset + length;
                DownloadedFileSizeInBytes = offset;

                using (FileStream destination = new FileStream(DestinationFilePath, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[BufferSize];
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    long lastProgressEvent = 0;
                    int read;
                    while (!_stopDownloadAsap && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        destination.Write(buffer, 0, read);
                        DownloadedFileSizeInBytes += read;

                        if (stopwatch.ElapsedMilliseconds - lastProgressEvent >= MinWaitTimeBetweenProgressEvents)
                        {
                            lastProgressEvent = stopwatch.ElapsedMilliseconds;
                            DownloadRate = (DownloadedFileSizeInBytes - offset) * 8 / 1000000.0 / Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001);
                            ProgressEvent?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }

                if (_stopDownloadAsap)
                {
                    request.Abort();
                    return false;
                }

                return true;
            }
        }
    }
}
