using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static System.String;

namespace HelpStandardizationBrick
{
  /// <summary>
  /// Helper class to check if help exists
  /// </summary>
  class CheckIfHelpExist
  {
    /// <summary>
    /// Checks if help pdf exist
    /// </summary>
    /// <param name="completeUri">Help topic uri</param>
    /// <param name="helpPdfUri">Help pdf uri</param>
    /// <returns></returns>
    internal bool DoesHelpPdfExist(Uri completeUri, ref Uri helpPdfUri)
    {
      var returnValue = false;
      try
      {

        // A trailing "index.htm" is dropped so the URI ends in the book folder's slash, e.g.
        // ".../book/index.htm" becomes ".../book/".
        if (completeUri.ToString().EndsWith("index.htm"))
          {
              completeUri = new Uri(completeUri.ToString().Replace("index.htm", string.Empty));
          }

        // The last character is removed whatever it is, so the URI is expected to end with "/":
        // ".../book/" becomes ".../book.pdf".
        var pdfPath = new Uri(
          completeUri.AbsoluteUri.Remove(completeUri.AbsoluteUri.Length - 1, 1) + ".pdf");

        if (DoesHelpExist(pdfPath))
        {
          returnValue = true;
          // helpPdfUri is only overwritten when the PDF is found; otherwise the caller keeps the
          // value it passed in.
          helpPdfUri = pdfPath;
        }
      }
      catch (Exception e)
      {
        // Malformed URIs and other failures are logged and reported as false, so this method does
        // not throw.
        HelpBrickLogger.Warn("Failed to check if PdfPath: " + completeUri + " exists");
        HelpBrickLogger.Warn("Following Exception was raised: " + e);  
      }

      return returnValue;
    }

    /// <summary>
    /// Checks if help exist. Zip file locations are considered as available.
    /// </summary>
    /// <param name="completeUri">Absolute Uri to the help. Can be a file or web Uri</param>
    /// <returns>True if the help exist. False if not</returns>
    /// <exception cref="Exception">No Exception handled here.</exception>
    internal bool DoesHelpExist(Uri completeUri)
    {
      var helpExists = false;

      try
      {
        // File URIs are checked on disk. Every other scheme is checked with an HTTP GET.
        if (completeUri.IsFile)
        {
          helpExists = CheckOffline(completeUri);
        }
        else
        {
          // Blocks until the online check completes. Running it on the thread pool with
          // ConfigureAwait(false) keeps the wait from depending on the caller's synchronization
          // context.
          helpExists = Task.Run(async () => { return await CheckOnline(completeUri).ConfigureAwait(false); }).Result;
        }
      }
      catch (Exception e)
      {
        HelpBrickLogger.Warn("Failed to check if Path: " + completeUri + " exists");
        HelpBrickLogger.Warn("Following Exception was raised: " + e);
      }

      return helpExists;
    }

    /// <summary>
    /// Checks the offline
    /// </summary>
    /// <param name="completeUri">The complete URI.</param>
    private bool CheckOffline(Uri completeUri)
    {
      var helpExists = false;

      HelpBrickLogger.Info("Check that the file " + completeUri + " exists");

      try
      {
        var topicPath = completeUri.LocalPath;

        if (File.Exists(topicPath))
        {
          helpExists = true;
        }

        /* Workaround to open Help if the Modern UI help viewer was used
         */
        if (!helpExists && !completeUri.LocalPath.EndsWith(".htm") && !completeUri.LocalPath.EndsWith(".html"))
        {
          // If the marker is absent, IndexOf gives -1, so only the first 3 (or 4) characters are
          // tested. Paths too short for that throw, and the exception is caught below.
          if (File.Exists(topicPath.Substring(0, topicPath.IndexOf(".htm", StringComparison.Ordinal) + 4)))
          {
            helpExists = true;
          }

          if (File.Exists(topicPath.Substring(0, topicPath.IndexOf(".html", StringComparison.Ordinal) + 5)))
          {
            helpExists = true;
          }
        }

        HelpBrickLogger.Info("Result: " + helpExists);
      }
      catch (Exception e)
      {
       
        HelpBrickLogger.Warn("Failed to check if offline Help: " + completeUri + " exists");
        HelpBrickLogger.Warn("Following Exception was raised: " + e);
       
      }

      return helpExists;
    }
    
    /// <summary>
    /// Checks the online.
    /// </summary>
    /// <param name="completeUri">The complete URI.</param>
    /// <returns></returns>
    private async Task<bool> CheckOnline(Uri completeUri)
    {
      var helpExists = false;

      try
      {
        HelpBrickLogger.Info("Check if online Help: " + completeUri + " exists");

        using (var handler = new HttpClientHandler() {Credentials = HelpStandardization.Instance.NetworkCredentials } )
        using (var client = new HttpClient(handler))
        {
       
          // This ORs TLS 1.2 into the process-wide setting, so it affects every later connection
          // in the process, not only this client.
          ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
          using (var response = await client.GetAsync(completeUri).ConfigureAwait(false))
          {
            // Any 2xx status counts as existing. Other statuses give false, and network errors are
            // caught below and also give false.
            helpExists = response.IsSuccessStatusCode;
          }
         
        }

        HelpBrickLogger.Info("Result: " + helpExists);
      }
      catch (Exception e)
      {
        HelpBrickLogger.Warn("Failed to check if online Help: " + completeUri + " exists");
        HelpBrickLogger.Warn("Following Exception was raised: " + e);
      }

      return helpExists;
    }
  }
}
