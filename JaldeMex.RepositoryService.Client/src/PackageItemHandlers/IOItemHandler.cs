/*
 * Serves as the base class for the file system handlers: it holds the target configuration, which
 * must not be null, and expands %NAME% placeholders in paths. Names the configuration knows are
 * mapped to its installation and settings folders or to the desktop folders. Every other name is
 * left to the system's own expansion.
 */
using System;
using System.Text.RegularExpressions;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    /// <summary>
    ///     Helper class 
    /// </summary>
    internal class IOItemHandler
    {
        /// <summary>
        /// Shared with the derived handlers, which use it to look up help and installation paths.
        /// </summary>
        protected readonly TargetConfiguration targetConfiguration;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public IOItemHandler(TargetConfiguration targetConfiguration)
        {
            if (targetConfiguration == null) throw new ArgumentNullException("targetConfiguration", "targetConfiguration is null.");
            this.targetConfiguration = targetConfiguration;
        }

        /// <summary>Resolves environment variables in folders rather than in package.</summary>
        /// <param name="targetFolder">Target folder string that should be expanded.</param>
        /// <returns> The expanded string.</returns>
        internal string ExpandEnvironmentVariables(string targetFolder)
        {
            if (targetFolder == null) throw new ArgumentNullException("targetFolder", "targetFolder is null.");

            // Matches only names made of letters and underscores between percent signs, so
            // "%AP_ROOT%" matches but "%PATH2%" is left as it is; the name is upper-cased, so
            // matching ignores case.
            string expandedTargetFolder = Regex.Replace(targetFolder, "%([a-zA-Z_]*)%", delegate(Match m)
                                           {
                                               switch (m.Groups[1].Value.ToUpper())
                                               {
                                                   // For example, "%ap_root%\Help" becomes the path
                                                   // from GetLogicBuilderPath followed by "\Help".
                                                   case "AP_COMMON":
                                                       return targetConfiguration.GetLogicBuilderCommonPath();
                                                   case "AP_PLUGINS":
                                                       return targetConfiguration.GetLogicBuilderPlugInsPath();
                                                   case "AP_PROFILES":
                                                       return targetConfiguration.GetLogicBuilderProfilesPath();
                                                   case "AP_ROOT":
                                                       return targetConfiguration.GetLogicBuilderPath();
                                                   case "DESKTOP":
                                                       return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                                   case "DESKTOP_DIRECTORY":
                                                       return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                                                   case "APP_DATA_CODESYS":
                                                       return targetConfiguration.GetSoMachineUserSettingsPath();
                                                   case "COMMON_APP_DATA_CODESYS":
                                                       return targetConfiguration.GetSoMachineSharedSettingsPath();
                                                   default:
                                                       // Any other name is passed with its percent signs to
                                                       // the system expansion, which leaves the text
                                                       // unchanged when no such variable is set.
                                                       return System.Environment.ExpandEnvironmentVariables(m.Groups[0].Value);
                                               }
                                           });
            return expandedTargetFolder;
        }
    } // Class IOItemHandler
} // JaldeMex.RepositoryService.Client.PackageItemHandlers
