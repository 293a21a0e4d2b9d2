/*
 * Opens a given URI or file path in the browser that the current user's registry association for
 * http points to. The constructor resolves the browser executable once: GetProgId reads the ProgId
 * from the HKCU UserChoice key, and GetDefaultBrowserPath reads that ProgId's shell\open\command
 * under HKCR and trims the command line down to the .exe path. StartBrowser then launches that
 * cached executable, adding extra switches when its path contains "chrome". When no executable was
 * resolved, it hands the target straight to Process.Start.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace HelpStandardizationBrick
{
  /// <summary>
  /// DefaultBrowser is only for internal use
  /// </summary>
  internal class DefaultBrowser 
  {
    /// <summary>
    /// The default browser path.
    /// </summary>
    private readonly string _defaultBrowserPath;

      #region Constant strings

      private const string ExeSuffix = ".exe";
      private const string ShellOpenCommand = "\\shell\\open\\command";
      private const string UserChoice = "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";

      #endregion

      internal DefaultBrowser()
    {
      // Resolved only once per instance, so registry changes made later are not seen. An empty
      // string here means some registry step failed and selects the fallback branch in
      // StartBrowser.
      _defaultBrowserPath = GetDefaultBrowserPath();
    }

    /// <summary>
    /// Starts the browser.
    /// </summary>
    /// <param name="browserPath">The browser path.</param>
    internal void StartBrowser(string browserPath)
    {
      if (!string.IsNullOrEmpty(_defaultBrowserPath))
      {
        /*
         * Workaround for HTML help created with app runner. For security reasons Chrome denies the search if no server is specified. 
         * To avoid this error the function to allow file access must be activated.
          */ 
        if (_defaultBrowserPath.Contains("chrome"))
        {
          // The target is wrapped in quotes so a path containing spaces reaches the browser as a
          // single argument.
          string chromeArgument = "-disable-web-security --allow-file-access-from-files " + "\"" + browserPath + "\"";
          Process.Start(_defaultBrowserPath, chromeArgument);
        }
        else
        {
          Process.Start(_defaultBrowserPath, browserPath);
        }
        HelpBrickLogger.Info("Started default browser with following Uri: " + browserPath);
      }
      else
      {
        Process.Start(browserPath);
        HelpBrickLogger.Warn("The default browser was not found. The Uri was called by Process.Start(uri)");
      }
      
    }

    /// <summary>
    /// Gets the default browser path.
    /// </summary>
    /// <returns></returns>
    internal string GetDefaultBrowserPath()
    {
      // If GetProgId returned null, string concatenation treats it as empty, so the key looked up
      // is just "\shell\open\command".
      var browserPath = GetProgId() + ShellOpenCommand;
      var browserPathExe = string.Empty;

      using (var browserPathKey = Registry.ClassesRoot.OpenSubKey(browserPath))
      {
        if (browserPathKey != null)
        {
          try
          {
            // GetValue(null) reads the key's default value; if it is missing, ToString throws and
            // the catch below leaves the result empty. Lowercasing is what lets StartBrowser's
            // Contains("chrome") test match regardless of case. Example:
            // "\"C:\\Apps\\Browser.exe\" -- \"%1\"" becomes "c:\apps\browser.exe -- %1", which the
            // next step cuts to "c:\apps\browser.exe".
            browserPath = browserPathKey.GetValue(null).ToString().ToLower().Replace("\"", "");
            if (!browserPath.EndsWith(ExeSuffix))
            {
              browserPath = browserPath.Substring(0, browserPath.LastIndexOf(ExeSuffix, System.StringComparison.Ordinal) + ExeSuffix.Length);
            }
            // FileInfo's constructor throws on an invalid path, which also lands in the catch.
            // ToString returns the path as it was passed in.
            browserPathExe = new FileInfo(browserPath).ToString();
          }
          catch
          {
            HelpBrickLogger.Warn("The registry value was set incorrectly, or some unknown browser was used");
          }
        }
      }

      return browserPathExe;
    }

    /// <summary>
    /// Gets the prog identifier.
    /// </summary>
    /// <returns></returns>
    private static string GetProgId()
    {
      string progIdString = null;
      using (var userChoiceKey = Registry.CurrentUser.OpenSubKey(UserChoice))
      {
        if (userChoiceKey == null)
        {
          HelpBrickLogger.Warn("No User Choice Key was found in the Registry");
        }
        else
        {
          // The registry value name read here is "Progid".
          var progId = userChoiceKey.GetValue("Progid");
          if (progId == null)
          {
            HelpBrickLogger.Warn("The value of the User Choice Key was empty");
          }
          else
          {
            progIdString = progId.ToString();
          }
        }

        // The switch only writes a log line; the ProgId is returned unchanged, and null falls to
        // the default case.
        switch (progIdString)
        {
          case "IE.HTTP":
            HelpBrickLogger.Info("The default browser is Internet Explorer");
            break;
          case "FirefoxURL":
            HelpBrickLogger.Info("The default browser is FireFox");
            break;
          case "ChromeHTML":
            HelpBrickLogger.Info("The default browser is Chrome");
            break;
          case "AppXq0fevzme2pys62n3e0fbqa7peapykr8v":
            HelpBrickLogger.Info("The default browser is Edge");
            break;
          case "OperaStable":
            HelpBrickLogger.Info("The default browser is Opera");
            break;
          default:
            HelpBrickLogger.Info("The default browser is unknown");
            break;
        }
            
      }

      return progIdString;
    }
  }
}
