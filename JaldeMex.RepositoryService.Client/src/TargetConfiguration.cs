/*
 * Builds installation and settings paths for a target product from its name and version. Most
 * paths hang off GetVersionDirectoryName, which picks either a caller-supplied custom folder name
 * or one derived from the version. Paths under LogicBuilder additionally share the root chosen by
 * GetLogicBuilderPath. The parameterless constructor leaves ProductName and ProductVersion null,
 * and the name and version checks call methods on them, so set both before requesting paths.
 */
using JaldeMex.Installer.Environment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JaldeMex.RepositoryService.Client
{
    public class TargetConfiguration
    {
        public string ProductName { get; set; }
        public Version ProductVersion { get; set; }
        public List<string> SupportedLanguageCodes { get; set; }
        private Version SoMachineMotionCustomFolderNameVersion = new Version(4, 4, 0, 0); //We had custom folder name from V4.4 of SoMachine Motion
        private Version SoMachineCustomFolderNameVersion = new Version(4, 3, 0, 0); //We had custom folder name from V4.3 of SoMachine 
        public TargetConfiguration(string productName, Version productVersion, List<string> supportedLanguageCodes)
        {
            ProductName = productName;
            ProductVersion = productVersion;
            SupportedLanguageCodes = supportedLanguageCodes;
        }

        public TargetConfiguration() { }

        /// <summary>
        /// Used only when non-empty and when isCustomInstallationFolderCompliantVersion returns
        /// true; otherwise the derived name applies.
        /// </summary>
        public string CustomInstallationFolderName { get; set; }
        /// <summary>
        /// Returns false only for the two listed product names whose version is below that
        /// product's threshold, and any other product name passes. A null ProductName throws here.
        /// </summary>
        internal bool isCustomInstallationFolderCompliantVersion() {
            if (ProductName.Equals("SoMachine Motion Software", StringComparison.OrdinalIgnoreCase))
            {
                if (ProductVersion < SoMachineMotionCustomFolderNameVersion && ProductVersion != new Version(4, 31, 0, 0))
                {
                    return false;
                }
            }
            else if (ProductName.Equals("EcoStruxure Machine Expert", StringComparison.OrdinalIgnoreCase))
            {
                if (ProductVersion < SoMachineCustomFolderNameVersion)
                {
                    return false;
                }
            }
                return true;
        }

        public string GetVersionDirectoryName()
        {
            // A custom name paired with a version under the threshold falls back to the derived
            // name, so setting CustomInstallationFolderName alone does not guarantee it is used.
            if ((!String.IsNullOrEmpty(CustomInstallationFolderName)) && (isCustomInstallationFolderCompliantVersion()) ) {
                return CustomInstallationFolderName;
            }
            else {
                return LegacyFolderNameCreation();
            }           
        }

        public string GetSoMachineInstallationVersionPath()
        {
            return Path.Combine(SpecialFolders.EcoStruxureMachineExpertInstallationPath.FullName, GetVersionDirectoryName());
        }

        public string GetAutomationExpertInstallationVersionPath()
        {
            return Path.Combine(SpecialFolders.EcoStruxureAutomationExpertInstallationPath.FullName, GetVersionDirectoryName());
        }

        /// <summary>
        /// With the default empty culture, Path.Combine drops the empty segment and returns the
        /// OnlineHelp folder itself.
        /// </summary>
        public string GetOnlineHelpPath(string culture = "")
        {
            return Path.Combine(GetSoMachineInstallationVersionPath(), "OnlineHelp", culture);
        }

        public string GetOnlineHelpAddOnsPath(string culture)
        {
            return Path.Combine(GetOnlineHelpPath(culture), "AddOns");
        }

        public string GetLogicBuilderPath()
        {
            // Only this product name uses the automation installation root; every other name,
            // unknown ones included, resolves under the root used by
            // GetSoMachineInstallationVersionPath.
            if (ProductName.Equals("EcoStruxure Automation Expert", StringComparison.OrdinalIgnoreCase)) { 
                return Path.Combine(GetAutomationExpertInstallationVersionPath(), "LogicBuilder");
            } else { 
                return Path.Combine(GetSoMachineInstallationVersionPath(), "LogicBuilder");
            }
        }

        public string GetLogicBuilderCommonPath()
        {
            return Path.Combine(GetLogicBuilderPath(), "Common");
        }

        public string GetLogicBuilderPlugInsPath()
        {
            return Path.Combine(GetLogicBuilderPath(), "PlugIns");
        }

        public string GetLogicBuilderProfilesPath()
        {
            return Path.Combine(GetLogicBuilderPath(), "Profiles");
        }



        public string GetLogicBuilderSettingsPath()
        {
            return Path.Combine(GetLogicBuilderPath(), "Settings");
        }
        /// <summary>
        /// A fixed absolute path, independent of product name, version and custom folder name.
        /// </summary>
        public string GetLogicBuilderCachePath()
        {
            return @"C:\ProgramData\AP\PlugInCaches";
        }

        public string GetSoMachineSharedSettingsPath()
        {
            // The shared-settings root is chosen from ProductName, and the version folder is then
            // appended.
            return Path.Combine(SpecialFolders.getProductSharedSettingsPath(ProductName).FullName, GetVersionDirectoryName());
        }

        public string GetSoMachineUserSettingsPath()
        {
			return Path.Combine(SpecialFolders.SoMachineUserSettingsPath.FullName, GetVersionDirectoryName());
        }

        internal string LegacyFolderNameCreation()
        {
            // Version.ToString lists only the components that were set, so a version built with
            // two or three parts fails the length check and throws.
            string[] versionParts = this.ProductVersion.ToString().Split('.');
            if (versionParts.Length != 4)
            {
                throw new InvalidOperationException("target configuration product version does not match expected format");
            }
            StringBuilder sbVersionDirectory = new StringBuilder();
            sbVersionDirectory.Append('V');
            sbVersionDirectory.Append(versionParts[0]);
            sbVersionDirectory.Append('.');
            sbVersionDirectory.Append(versionParts[1]);

            if (versionParts[2] != "0")
            {
				sbVersionDirectory.Append(" SP");
                sbVersionDirectory.Append(versionParts[2]);
            }

            // This is a case-insensitive substring test, so any product name containing motion
            // gets the suffix, for example V4.4 Motion.
            if (ProductName.ToLower().Contains("motion"))
				{
					sbVersionDirectory.Append(" Motion");
				}

            return sbVersionDirectory.ToString();
        }
    }
}
