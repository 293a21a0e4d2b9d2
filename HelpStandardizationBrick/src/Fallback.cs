using System;
using static System.String;

namespace HelpStandardizationBrick
{
  /// <summary>
  /// Fallback class for internal use only.
  /// </summary>
  internal class Fallback
  {
    #region Private fields

    private readonly HelpStandardization _hsConfig;
    private readonly CheckIfHelpExist _checkIfHelpExist = new CheckIfHelpExist();
    private readonly ResolveHelpUri _resolveHelpUri = new ResolveHelpUri();

    #endregion

    #region Constant strings

    private const string English = "en";

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="Fallback"/> class.
    /// </summary>
    /// <param name="hsConfig">The hs configuration.</param>
    internal Fallback(HelpStandardization hsConfig)
    {
      _hsConfig = hsConfig;
    }

    /// <summary>
    /// Fallback function for OpenHelp
    /// </summary>
    /// <param name="completeUri"> Uri which failed to load help</param>
    /// <param name="helpBookUri"> Uri of help book</param>
    /// <returns></returns>
    internal Uri HelpBookFallback(Uri completeUri, Uri helpBookUri)
    {
      // No topic is passed, so the failed URI itself is retried. Level 3 is skipped, and the PDF
      // check still applies because the type is HelpId.
      return HelpIdFallback(completeUri, helpBookUri, null);
    }

    /// <summary>
    /// Fallback function for OpenHelpById
    /// </summary>
    /// <param name="completeUri">Uri which failed to load help</param>
    /// <param name="helpBookUri">Uri of help book</param>
    /// <param name="helpTopicId">help topic id which wasn't found</param>
    /// <returns></returns>
    internal Uri HelpIdFallback(Uri completeUri, Uri helpBookUri, string helpTopicId = null)
    {
      return GeneralFallback(completeUri, helpBookUri, helpTopicId, FallbackType.HelpId);
    }

    /// <summary>
    /// Fallback function for OpenHelpByIndex
    /// </summary>
    /// <param name="completeUri">Uri which failed to load help</param>
    /// <param name="helpBookUri">Uri of help book</param>
    /// <param name="helpIndex">help index which failed</param>
    /// <returns></returns>
    internal Uri HelpIndexFallback(Uri completeUri, Uri helpBookUri, string helpIndex)
    {
      return GeneralFallback(completeUri, helpBookUri, helpIndex, FallbackType.HelpIndex);
    }  

    /// <summary>
    /// GeneralFallback
    /// </summary>
    private Uri GeneralFallback(Uri completeUri, Uri helpBookUri, string helpIndexOrTopic, FallbackType ft)
    {
      // Levels run in order: 1 swaps online and offline, 2 switches to English, 3 opens the topic
      // without query or fragment, 4 opens the landing page. Each level assigns this only on
      // success.
      var absoluteHelpTopicUri = completeUri;
      var helpExists = false;  

      // Without a topic or index, the failed URI is the base. With one, the URI is rebuilt from
      // the help book.
      if (IsNullOrEmpty(helpIndexOrTopic))
      {
        helpExists = FallbackLevel1(null, completeUri, ft, ref absoluteHelpTopicUri);  
      }
      else
      {
        helpExists = FallbackLevel1(helpIndexOrTopic, helpBookUri, ft, ref absoluteHelpTopicUri);  
        
      }
      
      if (!helpExists)
      {
        if (IsNullOrEmpty(helpIndexOrTopic))
        {
          helpExists = FallbackLevel2(null, completeUri, ft, ref absoluteHelpTopicUri);
        }
        else
        {
          helpExists = FallbackLevel2(helpIndexOrTopic, helpBookUri, ft, ref absoluteHelpTopicUri);
        } 
      }  

      // Level 3 needs a topic or index, because without one the book URI has already been tried.
      if (!helpExists && !IsNullOrEmpty(helpIndexOrTopic))
      {
        helpExists = FallbackLevel3(completeUri, ref absoluteHelpTopicUri);  
      }  
              
      if (!helpExists)
      {
        helpExists = FallbackLevel4(ref absoluteHelpTopicUri);  
      }  

      if (!helpExists)
      {
        // When every level fails, the caller gets back exactly the URI it asked for.
        absoluteHelpTopicUri = completeUri;
        HelpBrickLogger.Info("No GeneralFallback was successful, returning to original Uri");
      }

      return absoluteHelpTopicUri;
    }

    /// <summary>
    /// Fallback Level 1 - OnlineOfflineFallback
    /// </summary>
    /// <param name="helpIndexOrTopic">Help topic Id or Index</param>
    /// <param name="helpBookUri">Uri to the help book</param>
    /// <param name="ft">Fallback type. Help ID or Help index</param>
    /// <param name="absoluteHelpTopicUri">Uri to the help topic</param>
    /// <returns></returns>
    private bool FallbackLevel1(string helpIndexOrTopic, Uri helpBookUri, FallbackType ft, ref Uri absoluteHelpTopicUri)
    {
      HelpBrickLogger.Info("Fallback Level 1:  Switch Online <--> Offline");

      var helpExists = false;
      // Only the local copy is switched; the caller's helpBookUri is unchanged.
      helpBookUri = OnlineOfflineFallback(helpBookUri);
      Uri uriForFallback;

      if (IsNullOrEmpty(helpIndexOrTopic))
      {
        uriForFallback = helpBookUri;
      }
      else
      {
        uriForFallback = ft == FallbackType.HelpId ? _resolveHelpUri.AssembleAbsoluteHelpTopicUri(helpBookUri, helpIndexOrTopic) : _resolveHelpUri.AssembleAbsoluteHelpIndexUri(helpBookUri, helpIndexOrTopic);
      }

      if (_checkIfHelpExist.DoesHelpExist(uriForFallback))
      {
        helpExists = true;
        absoluteHelpTopicUri = uriForFallback;
      }
      
      // A PDF of the whole book is only accepted as a substitute for a topic ID, never for an
      // index.
      if (ft == FallbackType.HelpId && !helpExists)
      {
        helpExists = _checkIfHelpExist.DoesHelpPdfExist(helpBookUri, ref absoluteHelpTopicUri);
      }      

      return helpExists;
    }

    /// <summary>
    /// Fallback Level 2 - Switch to English help if another language was tried.
    /// </summary>
    /// <param name="helpIndexOrTopic">Help topic Id or Index</param>
    /// <param name="helpBookUri">Uri to the help book</param>
    /// <param name="ft">Fallback type. Help ID or Help index</param>
    /// <param name="absoluteHelpTopicUri">Uri to the help topic</param>
    private bool FallbackLevel2(string helpIndexOrTopic, Uri helpBookUri, FallbackType ft, ref Uri absoluteHelpTopicUri)
    {
      var helpExists = false;

      if (!helpBookUri.AbsoluteUri.Contains("/" + English + "/"))
      {
        HelpBrickLogger.Info("Fallback Level 2:  Switch to English Help");
        helpBookUri = new Uri(FallbackToEnglish(helpBookUri.AbsoluteUri));

        Uri uriForFallback;
        if (IsNullOrEmpty(helpIndexOrTopic))
        {
          uriForFallback = helpBookUri;
        }
        else
        {
          uriForFallback = ft == FallbackType.HelpId ? _resolveHelpUri.AssembleAbsoluteHelpTopicUri(helpBookUri, helpIndexOrTopic) : _resolveHelpUri.AssembleAbsoluteHelpIndexUri(helpBookUri, helpIndexOrTopic);
        }       
          
        if (_checkIfHelpExist.DoesHelpExist(uriForFallback))
        {      
          helpExists = true;      
          absoluteHelpTopicUri = uriForFallback;      
        }

        if (ft == FallbackType.HelpId && !helpExists)
        {
          helpExists = _checkIfHelpExist.DoesHelpPdfExist(helpBookUri, ref absoluteHelpTopicUri);
        }

        if (!helpExists)
        {
          // Repeats level 1 on the English book, so the English help is also tried with online and
          // offline swapped.
          helpExists = FallbackLevel1(helpIndexOrTopic, helpBookUri, ft, ref absoluteHelpTopicUri);
        }        
      }
      else
      {
        HelpBrickLogger.Info("Fallback Level 2:  Switch to English Help skipped because Help is already in English");
      }

      return helpExists;
    }

    /// <summary>
    /// Fallback Level 3 which opens the help book instead of the topic page
    /// </summary>
    /// <param name="completeUri">Uri to the help book</param>
    /// <param name="absoluteHelpTopicUri">Uri to the help topic</param>
    private bool FallbackLevel3(Uri completeUri, ref Uri absoluteHelpTopicUri)
    {
      var helpExists = false;

      HelpBrickLogger.Info("Fallback Level 3: Try to open corresponding help book");

      // Skipped when the URI already ends in the English or current-language index.htm. These
      // suffixes carry no leading slash, so ".../xen/index.htm" also matches.
      if (!completeUri.AbsolutePath.EndsWith("en/index.htm") && !completeUri.AbsolutePath.EndsWith(HelpStandardization.Instance.HelpLanguage + "/index.htm") )
      {
        var uriForFallback = new Uri(completeUri.GetLeftPart(UriPartial.Path));

        if (_checkIfHelpExist.DoesHelpExist(uriForFallback))
        {
          helpExists = true;
          absoluteHelpTopicUri = uriForFallback;
        }

        if (!helpExists)
        {
          helpExists = CommonFallback3And4(uriForFallback, ref absoluteHelpTopicUri);          

        }       
      }
      else
      {
        HelpBrickLogger.Info("No suitable help book was found.");
      }

      return helpExists;
    }

    /// <summary>
    /// Fallback Level 4 which opens the landing page as a last resort
    /// </summary>
    /// <param name="absoluteHelpTopicUri">Uri to the help topic</param>
    private bool FallbackLevel4(ref Uri absoluteHelpTopicUri)
    {
      var helpExists = false;

      HelpBrickLogger.Info("Fallback Level 4: Try to open Landing page");

      var uriForFallback = _resolveHelpUri.AssembleLandingPageUri(null);

      if (_checkIfHelpExist.DoesHelpExist(uriForFallback))
      {
        helpExists = true;
        absoluteHelpTopicUri = uriForFallback;
      }

      if (!helpExists)
      {
        helpExists = CommonFallback3And4(uriForFallback, ref absoluteHelpTopicUri);
      }

      return helpExists;
    }

    /// <summary>
    /// Fallback decision for offline or online help
    /// </summary>
    /// <param name="helpBookUri">Uri to help book</param>
    /// <returns></returns>
    internal Uri OnlineOfflineFallback(Uri helpBookUri)
    {
      var fallback2OnlineFromLocalPath = false;

      // Uses Contains, not StartsWith, so the base may occur anywhere in the URI. The switched URI
      // is unescaped before parsing, e.g. "%20" becomes a space.
      if (helpBookUri.AbsoluteUri.Contains(_hsConfig.BaseFileUri.AbsoluteUri) && _hsConfig.Fallback2Online)
      {
        helpBookUri = new Uri(Uri.UnescapeDataString(helpBookUri.AbsoluteUri.Replace(_hsConfig.BaseFileUri.AbsoluteUri, _hsConfig.BaseWebUri.AbsoluteUri)));
        // When both switches are enabled, this flag stops the second branch from switching
        // straight back to local in the same call.
        fallback2OnlineFromLocalPath = true;
        HelpBrickLogger.Info("Switched to online help");
      }
      
      if (helpBookUri.AbsoluteUri.Contains(_hsConfig.BaseWebUri.AbsoluteUri) && _hsConfig.Fallback2Local && !fallback2OnlineFromLocalPath)
      {
        helpBookUri = new Uri(helpBookUri.AbsoluteUri.Replace(_hsConfig.BaseWebUri.AbsoluteUri, _hsConfig.BaseFileUri.AbsoluteUri.ToString()));
        HelpBrickLogger.Info("Switched to local help");
      }

      return helpBookUri;
    }

    /// <summary>
    /// Fallback decision for changing language to English
    /// </summary>
    /// <param name="helpBookPath">Help</param>
    /// <returns></returns>
    internal string FallbackToEnglish(string helpBookPath)
    {
      if (!helpBookPath.Contains("/en/"))
      {
        // Only the "/{HelpLanguage}/" segment is replaced. If it is absent, the path comes back
        // unchanged.
        helpBookPath = helpBookPath.Replace("/" + _hsConfig.HelpLanguage + "/", "/" + English + "/");
      }
 
      HelpBrickLogger.Info("Changed help language to English");

      return helpBookPath;
    }

    /// <summary>
    /// Commons the fallback.
    /// </summary>
    /// <param name="uriForFallback">The full help path.</param>
    /// <param name="absoluteHelpTopicUri">The out help path.</param>
    private bool CommonFallback3And4(Uri uriForFallback, ref Uri absoluteHelpTopicUri)
    {
      var fallback3Or4Succeded = false;
      // Tries the URI with online and offline swapped, then the English URI, then the English URI
      // with online and offline swapped.
      var switchedUriForFallback = OnlineOfflineFallback(uriForFallback);

      if (_checkIfHelpExist.DoesHelpExist(switchedUriForFallback))
      {
        fallback3Or4Succeded = true;
        absoluteHelpTopicUri = switchedUriForFallback;
      }

      if (!fallback3Or4Succeded)
      {
        if (!uriForFallback.AbsoluteUri.Contains("/" + English + "/"))
        {
          var englishUriForFallback = new Uri(FallbackToEnglish(uriForFallback.AbsoluteUri));
          // Drops the query and fragment from the English URI.
          englishUriForFallback = new Uri(englishUriForFallback.GetLeftPart(UriPartial.Path));

          if (_checkIfHelpExist.DoesHelpExist(englishUriForFallback))
          {
            fallback3Or4Succeded = true;
            absoluteHelpTopicUri = englishUriForFallback;
          }

          if (!fallback3Or4Succeded)
          {
            var humanForFallback = OnlineOfflineFallback(englishUriForFallback);

            if (_checkIfHelpExist.DoesHelpExist(humanForFallback))
            {
              fallback3Or4Succeded = true;
              absoluteHelpTopicUri = humanForFallback;
            }
          }
        }
      }

      return fallback3Or4Succeded;
    }
  }
}
