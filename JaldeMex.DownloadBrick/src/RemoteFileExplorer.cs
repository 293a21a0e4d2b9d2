using System;
using System.Net;

namespace JaldeMex.DownloadBrick
{
    /// <summary>
    /// Checks whether remote files can be reached without transferring them.
    /// </summary>
    public static class RemoteFileExplorer
    {
        /// <summary>
        /// Asks the server (http, https) or the file system (file) for the file without downloading it.
        /// </summary>
        /// <param name="fileUri">The remote file.</param>
        /// <param name="timeoutInMilliseconds">How long to wait for the answer.</param>
        /// <param name="networkCredential">The credentials for the server; null for none.</param>
        /// <returns>The file's info; IsValid is false with the caught exception if the file cannot be reached.</returns>
        public static RemoteFileInfo GetRemoteFileInfo(Uri fileUri, int timeoutInMilliseconds, NetworkCredential networkCredential)
        {
            try
            {
                WebRequest request = WebRequest.Create(fileUri);
                // Bounds the wait in GetResponse; a timeout ends up in the returned info as its
                // exception.
                request.Timeout = timeoutInMilliseconds;
                request.Credentials = networkCredential;
                if (request is HttpWebRequest)
                {
                    // HEAD makes the server send only the headers. Non-http requests keep their
                    // default method.
                    request.Method = "HEAD";
                }

                // Nothing is read from the response; getting one at all counts as reachable.
                using (request.GetResponse())
                {
                    return new RemoteFileInfo(null);
                }
            }
            catch (Exception exception)
            {
                // Every failure is returned rather than thrown, including an unsupported scheme
                // from WebRequest.Create.
                return new RemoteFileInfo(exception);
            }
        }
    }
}
