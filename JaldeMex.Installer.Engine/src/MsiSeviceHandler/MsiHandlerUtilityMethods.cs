using System;
using System.Collections.Generic;
using System.Diagnostics;
using JaldeMex.Installer.WindowsApi;

namespace JaldeMex.Installer.Engine.MsiSeviceHandler
{
    /// <summary>
    ///     Queries about installed Windows Installer products that the engine needs outside an installation.
    /// </summary>
    public static class MsiHandlerUtilityMethods
    {
        /// <summary>
        ///     The version of the installed installer (MEI): the file version of the engine, which its setup installs.
        /// </summary>
        public static string GetMeiInstalledVersion()
        {
            // This is the file version resource of the engine assembly on disk, which need not
            // equal its assembly version.
            return FileVersionInfo.GetVersionInfo(typeof(MsiHandlerUtilityMethods).Assembly.Location).FileVersion;
        }

        /// <summary>
        ///     The installation folder of the installed product with the given upgrade code.
        /// </summary>
        /// <exception cref="InvalidOperationException">No product with that upgrade code is installed.</exception>
        public static string GetInstallationLocation(string upgradeCode)
        {
            // new Guid throws FormatException for a malformed upgrade code before any installed
            // product is looked up.
            if (!MsiHandler.IsUpgradeCodeInstalled(new Guid(upgradeCode), out string productCode))
            {
                throw new InvalidOperationException("No product with the upgrade code " + upgradeCode + " is installed");
            }

            // The dictionary's keys name the properties to read; if the call sets no value, the
            // empty string is returned.
            var properties = new Dictionary<string, string> { { "InstallLocation", string.Empty } };
            MsiHandler.GetInstalledProductProperties(new Guid(productCode), properties);
            return properties["InstallLocation"];
        }
    }
}
