/*
 * Tests DownloadChannel and RemoteFileExplorer against FileServer, a small HTTP server on the
 * loopback address built on HttpListener. The server sends a 1 MiB random array in 16 KiB chunks
 * with a 10 ms pause after each, so a full download takes at least about 640 ms (64 chunks × 10
 * ms). That leaves time for spaced progress events and for stopping a download partway. Each test
 * instance has its own server and download folder; Dispose closes the listener and deletes the
 * folder if a download created it. WaitWhileBusy polls with a 20 s limit, so a hung download ends
 * in failed assertions rather than a hung run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JaldeMex.DownloadBrick;
using Xunit;

namespace JaldeMex.Installer.Data.Tests
{
    public class DownloadBrickTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DownloadBrickTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 1 &lt;&lt; 20 = 1,048,576 bytes, which the server sends as 64 chunks of 16,384.
        /// </summary>
        private readonly byte[] _content = new byte[1 << 20];
        private readonly FileServer _server;

        public DownloadBrickTests()
        {
            // Fixed seed, so the content is the same on every run; random bytes make any offset
            // error in a resumed file show up as a mismatch.
            new Random(4).NextBytes(_content);
            _server = new FileServer(_content);
        }

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void DownloadsFileWithSpacedProgressAndNeverCallsItSigned()
        {
            // as DownloadService does it
            var channel = new DownloadChannel { MinWaitTimeBetweenProgressEvents = 100, MustCheckSignatureAfterDownload = true };
            var clock = Stopwatch.StartNew();
            var progressTimes = new List<long>();
            var finished = 0;
            channel.ProgressEvent += (s, e) => progressTimes.Add(clock.ElapsedMilliseconds);
            channel.FinishedEvent += (s, e) => finished++;

            // The URI's "%20" becomes a space in the saved name "Component 1.seco", which the
            // assertions read.
            channel.StartDownload(_server.FileUri, _folder);
            WaitWhileBusy(channel);

            Assert.True(channel.IsLocalFileReadyToUse);
            Assert.Equal(_content, File.ReadAllBytes(Path.Combine(_folder, "Component 1.seco")));
            Assert.Equal(_content.Length, channel.TotalFileSizeInBytes);
            Assert.Equal(1, finished);
            Assert.NotEmpty(progressTimes);
            for (var i = 1; i < progressTimes.Count; i++)
            {
                // 90 rather than 100 leaves 10 ms of slack for timer resolution.
                Assert.True(progressTimes[i] - progressTimes[i - 1] >= 90, "progress events closer than MinWaitTimeBetweenProgressEvents");
            }

            // the signature cannot be verified here: the file is handed on as unverified, neither signed nor wrongly signed
            Assert.IsType<NotSupportedException>(channel.ExceptionCaughtDuringLastDownload);
        }

        [Fact]
        public void StoppedDownloadKeepsPartAndContinuesWithRangeRequest()
        {
            var channel = new DownloadChannel();
            channel.StartDownload(_server.FileUri, _folder);
            // Waits until some bytes have arrived so the stop leaves a partial file; the loop also
            // ends if the channel stops being busy first.
            while (channel.IsBusy && channel.DownloadedFileSizeInBytes == 0)
            {
                Thread.Sleep(5);
            }

            channel.StopDownloadAsap();
            WaitWhileBusy(channel);

            string file = Path.Combine(_folder, "Component 1.seco");
            Assert.False(channel.IsLocalFileReadyToUse);
            Assert.Null(channel.ExceptionCaughtDuringLastDownload);
            long partLength = new FileInfo(file).Length;
            // The part is at least one byte and at least one byte short of the whole file.
            Assert.InRange(partLength, 1, _content.Length - 1);

            // With TryToContinueTransfer the new channel asks for the rest. For example, a
            // 180,224-byte part leads to the request "bytes=180224-", which the server answers
            // with 206 from that offset.
            var resumed = new DownloadChannel { HowToReactOnExistingFile = ReactOnExistingFileMode.TryToContinueTransfer };
            resumed.StartDownload(_server.FileUri, _folder);
            WaitWhileBusy(resumed);

            Assert.True(resumed.IsLocalFileReadyToUse);
            Assert.Null(resumed.ExceptionCaughtDuringLastDownload);
            Assert.Equal("bytes=" + partLength + "-", _server.LastRange);
            Assert.Equal(_content, File.ReadAllBytes(file));
        }

        [Fact]
        public void RemoteFileIsValidOnlyWhenReachable()
        {
            Assert.True(RemoteFileExplorer.GetRemoteFileInfo(_server.FileUri, 15000, null).IsValid);

            // No listener exists on a port FreePort just released, so the request fails and the
            // info reports a WebException.
            var unreachable = RemoteFileExplorer.GetRemoteFileInfo(new Uri("http://127.0.0.1:" + FreePort() + "/ProductList.sepl"), 15000, null);
            Assert.False(unreachable.IsValid);
            Assert.IsType<WebException>(unreachable.ExceptionCaughtDuringLastRetrieval);
        }

        private static void WaitWhileBusy(DownloadChannel channel)
        {
            var clock = Stopwatch.StartNew();
            // Returns after 20 s even if still busy; the caller's assertions then fail.
            while (channel.IsBusy && clock.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(10);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released at once
            // for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Serves one file slowly over http on 127.0.0.1, honouring "Range: bytes=N-".
        /// </summary>
        private sealed class FileServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly byte[] _content;

            public FileServer(byte[] content)
            {
                _content = content;
                string prefix = "http://127.0.0.1:" + FreePort() + "/";
                FileUri = new Uri(prefix + "download/Component%201.seco");
                _listener.Prefixes.Add(prefix);
                _listener.Start();
                // A background thread does not keep the test process alive after the tests end.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public Uri FileUri { get; }

            public string LastRange { get; private set; }

            private void Serve()
            {
                // After Dispose closes the listener, GetContext throws and the catch ends the
                // loop.
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = _listener.GetContext();
                        // Each request is answered on the thread pool, so a slow body does not
                        // hold up accepting the next request.
                        ThreadPool.QueueUserWorkItem(_ => Answer(context));
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            }

            private void Answer(HttpListenerContext context)
            {
                try
                {
                    string range = context.Request.Headers["Range"];
                    // A request without Range keeps the earlier value, so LastRange reports the
                    // last ranged request.
                    LastRange = range ?? LastRange;
                    // Only the open-ended form is read. For example, "bytes=180224-" gives 180224,
                    // and a missing header gives 0.
                    int from = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                    HttpListenerResponse response = context.Response;
                    // An offset of 0 keeps the default status 200 with the whole body.
                    if (from > 0)
                    {
                        response.StatusCode = 206;
                        // For 180224 this reads "bytes 180224-1048575/1048576".
                        response.AddHeader("Content-Range", "bytes " + from + "-" + (_content.Length - 1) + "/" + _content.Length);
                    }

                    // The length is set for HEAD too, but the loop below sends no body for HEAD,
                    // so such a request only gets headers.
                    response.ContentLength64 = _content.Length - from;
                    for (int i = from; i < _content.Length && context.Request.HttpMethod != "HEAD"; i += 16384)
                    {
                        response.OutputStream.Write(_content, i, Math.Min(16384, _content.Length - i));
                        // The pause slows the transfer enough for progress spacing and a
                        // mid-download stop to be observed.
                        Thread.Sleep(10);
                    }

                    response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }

            public void Dispose()
            {
                // Closing stops the listener, which makes the Serve loop end.
                _listener.Close();
            }
        }
    }
}
