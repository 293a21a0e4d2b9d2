/*
 * Builds lists of HelpItem entries, each pairing an identifier with a TopicUrl, from a
 * sitemap-style XML file read either from the local help folder or over HTTP. The two entry
 * methods differ only in which child element supplies the identifier, "IndexName" or "HelpID".
 * Each first asks CheckIfHelpExist whether the file is there, then GetListOfHelpItems chooses
 * local or online reading by comparing the Uri's path with HelpStandardization.Instance's
 * BaseFileUri and BaseWebUri. A read or parse exception is logged by the entry method, which then
 * returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace HelpStandardizationBrick
{
  /// <summary>
  /// Gets the lists of available help indexes and help topics
  /// </summary>
  class GetIndexAndTopicLists
  {
    private readonly CheckIfHelpExist _checkIfHelpExist = new CheckIfHelpExist();
    
    internal List<HelpItem> GetListOfHelpIndexAndUrls(Uri fileLocationOfHelpIndexAndUrlXml)
    {
      var listOfHelpIndexAndUrl = new List<HelpItem>();

      // For a web Uri, DoesHelpExist sends its own GET request, so the file is requested twice:
      // once for this check and once for the download.
      if (_checkIfHelpExist.DoesHelpExist(fileLocationOfHelpIndexAndUrlXml))
      {
        try
        {
          listOfHelpIndexAndUrl = GetListOfHelpItems(fileLocationOfHelpIndexAndUrlXml, "IndexName");

        }
        catch (Exception exception)
        {
          HelpBrickLogger.Error("HelpBrick was not able to find/read the list of Help Topic. Exception:" + exception);
        }
      }

      return listOfHelpIndexAndUrl;
    }

    internal List<HelpItem> GetListOfHelpTopicAndUrls(Uri fileLocationOfHelpTopicAndUrlXml)
    {
      var listOfHelpTopicAndUrl = new List<HelpItem>();

      if (_checkIfHelpExist.DoesHelpExist(fileLocationOfHelpTopicAndUrlXml))
      {   
        try
        {
          listOfHelpTopicAndUrl = GetListOfHelpItems(fileLocationOfHelpTopicAndUrlXml, "HelpID");         
        }
        catch (Exception exception)
        {      
          HelpBrickLogger.Error("HelpBrick was not able to find/read the list of Help Topic. Exception:" + exception);
        }            
      }

      return listOfHelpTopicAndUrl;
    }

    private List<HelpItem> GetListOfHelpItems(Uri fileLocationOfHelpXml, string helpItemType)
    {
      var listOfHelpIndexAndUrl = new List<HelpItem>();
      
      // Only the AbsolutePath is compared, not the scheme or host. A Uri under BaseFileUri whose
      // file does not exist falls through to the web-prefix test and, if that fails too, to the
      // log-only branch, which returns an empty list.
      if (fileLocationOfHelpXml.AbsolutePath.StartsWith(HelpStandardization.Instance.BaseFileUri.AbsolutePath) && File.Exists(fileLocationOfHelpXml.LocalPath))
      {
        listOfHelpIndexAndUrl = GetListOfHelpItemsOffline(fileLocationOfHelpXml, helpItemType);
      }
      else if (fileLocationOfHelpXml.AbsolutePath.StartsWith(HelpStandardization.Instance.BaseWebUri.AbsolutePath))
      {
        // Blocks the caller until the download finishes. Running the work on the thread pool keeps
        // it off the caller's synchronization context. Any exception surfaces from Result as an
        // AggregateException and is caught by the entry method.
        listOfHelpIndexAndUrl = Task.Run(async () => { return await GetListOfHelpItemsOnline(fileLocationOfHelpXml, helpItemType).ConfigureAwait(false); }).Result;
      }
      else
      {
        HelpBrickLogger.Info(fileLocationOfHelpXml.ToString() + " was not found.");
      }

      return listOfHelpIndexAndUrl;
    }
    
    private List<HelpItem> GetListOfHelpItemsOffline(Uri fileLocationOfHelpXml, string helpItemType)
    {
      var listOfHelpIndexAndUrl = new List<HelpItem>();
      HelpBrickLogger.Info("Read from local HelpBrick-sitemap.xml");

      using (var sr = new StreamReader(fileLocationOfHelpXml.LocalPath))
      {
        var document = XDocument.Load(sr);

        // Matches HelpItem elements at any depth, but only ones with no XML namespace. If a child
        // element is missing, the ?. operators store null in the corresponding field.
        foreach (var helpIndexElement in document.Descendants().Where(x => x.Name == "HelpItem"))
        {
          listOfHelpIndexAndUrl.Add(new HelpItem() { HelpId = helpIndexElement.Element(helpItemType)?.Value, TopicWebAddress = helpIndexElement.Element("TopicUrl")?.Value });
        }
      }   

      return listOfHelpIndexAndUrl;
    }

    private async Task<List<HelpItem>> GetListOfHelpItemsOnline(Uri fileLocationOfHelpXml, string helpItemType)
    {
      var listOfHelpIndexAndUrl = new List<HelpItem>();   
      
      using (var handler = new HttpClientHandler() { Credentials = HelpStandardization.Instance.NetworkCredentials })
      using (var client = new HttpClient(handler))
      {
        HelpBrickLogger.Info("Read from online HelpBrick-sitemap.xml");

        // The |= adds TLS 1.2 to the process-wide protocol set without removing any that are
        // already enabled.
        ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

        var response = await client.GetAsync(fileLocationOfHelpXml).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
          Stream stream = null;

          // The finally block disposes the stream even when XDocument.Load throws on malformed
          // XML. The exception still propagates to the entry method's catch.
          try
          {
            stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using (var sr = new StreamReader(stream))
            {
              var document = XDocument.Load(sr);

              foreach (var helpIndexElement in document.Descendants().Where(x => x.Name == "HelpItem"))
              {
                listOfHelpIndexAndUrl.Add(new HelpItem() { HelpId = helpIndexElement.Element(helpItemType)?.Value, TopicWebAddress = helpIndexElement.Element("TopicUrl")?.Value });
              }
            }
          }
          finally
          {
            stream?.Dispose();
          }
        }
        else
        {
          HelpBrickLogger.Info("No response from " + fileLocationOfHelpXml.ToString());
        }
      }    

      return listOfHelpIndexAndUrl;
    }
  }
}
