namespace JaldeMex.Installer.Engine.OnlineHelp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Win32;
    using JaldeMex.Installer.Data.Structures;
    using JaldeMex.Installer.Engine.Product;
    using JaldeMex.Installer.Engine.Properties;
    using JaldeMex.Installer.Engine.VersionAndProduct;
    using JaldeMex.Installer.Logging;
    using JaldeMex.Installer.Utilities;

    /// <summary>Class that contains methods to manage help.</summary>
    public class OnlineHelpService : IOnlineHelpService
    {
        #region Private Fields
        private bool _disposed;

        public readonly IVersionHandler _versionHandler;
        private string _selectedDownloadPath;
        /// <summary>
        /// Help instances are cached per product Label, one per version.
        /// GetHelpStandardizationInstance fills this cache and UpdateHelpDownloadPath removes
        /// entries from it.
        /// </summary>
        private Dictionary<String, IHelpStandardization> _hsbOfVersionDt;
        #endregion

        #region Public Properties
        /// <summary>Gets or sets a value indicating whether is help files for offline medium creation included.</summary>
        /// <value>Value that indicates if is help files for offline medium creation included.</value>
        public bool IncludeHelpFilesOfflineMediumCreation { get; set; }

        /// <summary>
        /// This is set when install, offline medium creation or deletion starts. It is cleared by
        /// CancelHelpAction and by the V3 finished handler.
        /// </summary>
        public bool IsHelpInstallationRunning { get; set; }

        public List<string> SelectedLanguagesForInstallation { get; set; }
        public List<string> SelectedLanguagesForUninstallation { get; set; }
        public double HelpFilesSizeForDownload { get; set; }
        public IHelpStandardization HsB { get; set; }
        #endregion

        #region Constructors

        public OnlineHelpService(IVersionHandler versionHandler)
        {
            _versionHandler = versionHandler;
            _hsbOfVersionDt = new Dictionary<string, IHelpStandardization>();
            IncludeHelpFilesOfflineMediumCreation = false;
            SelectedLanguagesForInstallation = new List<string>();
            // HsB stays null until the first GetHelpStandardizationInstance call; CancelHelpAction
            // allows for that.
            HsB = null;
        }
        #endregion

        #region Public Methods

        /// <summary>Updates the Windows Registry Key with the path where the HelpFiles are to be downloaded.</summary>
        /// <param name="productLabel">The version of which the help's registry key is beeing updated.</param>
        /// <param name="delete">Value that indicates if the current windows registry value shall be deleted.</param>
        /// <returns>True if the registry value was updated or deleted.</returns>
        public bool UpdateRegistryKey(string productLabel, bool delete = false)
        {
            try
            {
                InstallerProductConfiguration currentVersion = _versionHandler.SelectedVersion;
                // The version's configured path is used only when this service has no chosen path
                // yet. A path set through UpdateHelpDownloadPath or GetHelpDownloadPath takes
                // precedence.
                if(string.IsNullOrEmpty(_selectedDownloadPath))
                {
                    _selectedDownloadPath = currentVersion.OnlineHelpDownloadPath;
                }

                // With no key configured there is nothing to write, so this returns false instead
                // of throwing.
                if(string.IsNullOrEmpty(currentVersion.HelpDownloadPathRegistryKey))
                {
                    return false;
                }

                // This uses the 32-bit registry view under HKLM, so on 64-bit Windows the value
                // lands in the WOW6432Node view. GetHelpDownloadPath reads the same view, so both
                // must stay on Registry32.
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                // The configured key is split like a file path: everything before the last
                // separator is the subkey, and the last segment is the value name. Example:
                // "A\B\C" gives subkey "A\B" and value "C".
                var directoryPath = Path.GetDirectoryName(currentVersion.HelpDownloadPathRegistryKey);
                var name = Path.GetFileName(currentVersion.HelpDownloadPathRegistryKey);

                if (delete == true)
                {
                    // OpenSubKey returns null when the subkey is missing. The resulting exception
                    // is caught below and reported as false.
                    using (RegistryKey key = localKey.OpenSubKey(directoryPath, true))
                    {
                        key.DeleteValue(name);
                    }

                    return true;
                }

                // CreateSubKey opens the subkey or creates it, so the first write works as well.
                // Any failure, such as missing write rights on HKLM, is logged and returns false.
                using (RegistryKey key = localKey.CreateSubKey(directoryPath, true))
                {
                    key.SetValue(name, _selectedDownloadPath);
                }

                return true;
            }
            catch(Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Create a help standardization instance for the activated version.
        /// </summary>
        /// <returns>The Help Standardization instance which is active.</returns>
        public IHelpStandardization GetHelpStandardizationInstance()
        {
            // Calling this first means a missing version selection or unavailable help throws from
            // GetSourceMode before any instance is created or cached.
            string sourcePath = GetHelpSourcePath();

            InstallerProductConfiguration currentProduct = _versionHandler.SelectedVersion;
            if (String.IsNullOrEmpty(currentProduct.OnlineHelpProduct) || String.IsNullOrEmpty(currentProduct.OnlineHelpVersion))
            {
                throw new ArgumentException("wrong help configuration");
            }
            
            _selectedDownloadPath = currentProduct.OnlineHelpDownloadPath;
            string productLabel = currentProduct.Label;
            // Instances are cached per product Label, and the download path and server are fixed
            // when one is created. A cached instance is reused even if the configuration changes
            // later; only UpdateHelpDownloadPath evicts it.
            if(_hsbOfVersionDt.ContainsKey(productLabel))
            {
                HsB = _hsbOfVersionDt[productLabel];
            }
            else
            {
                // A server string starting with "https:" selects HelpStandardizationV2, which gets
                // the source path. Any other server string goes to HelpStandardizationV3 as its
                // platform argument. StartsWith is case-sensitive, so "HTTPS:" takes the V3
                // branch.
                if(currentProduct.OnlineHelpServer.StartsWith("https:"))
                {
                    // _selectedDownloadPath must be an absolute path, or new Uri throws.
                    HsB = new HelpStandardizationV2(this,
                                                    new Uri(_selectedDownloadPath),
                                                    currentProduct.OnlineHelpProduct,
                                                    currentProduct.OnlineHelpVersion,
                                                    false,
                                                    "en-US",
                                                    sourcePath );
                }
                else
                {
                    HsB = new HelpStandardizationV3(this,
                                                    new Uri(_selectedDownloadPath),
                                                    currentProduct.OnlineHelpProduct,
                                                    currentProduct.OnlineHelpVersion,
                                                    false,
                                                    "en-US",	
                                                    currentProduct.OnlineHelpServer );
                }

                _hsbOfVersionDt[productLabel] = HsB;
            }

        
            if (String.IsNullOrEmpty(currentProduct.OnlineHelpProduct) || String.IsNullOrEmpty(currentProduct.OnlineHelpVersion))
            {
                throw new ArgumentException("wrong help configuration");
            }
           
            return HsB;
        }

        /// <summary>Gets the source mode of the online help.</summary>
        /// <returns>The source mode of the selected source.</returns>
        public SourceMode GetSourceMode()
        {
            //get source of specified version (the specified version is a full version that contains also the help)
            var selectedVersion = _versionHandler.SelectedVersion;
            // Both a missing selection and unavailable help raise ArgumentException. The size and
            // language queries catch it and log it.
            if(selectedVersion == null)
            {
                throw new ArgumentException("no version selected");
            }

            if(!selectedVersion.OnlineHelpAvailable)
            {
                throw new ArgumentException("no help available for this software");
            }

            return _versionHandler.SelectedSource.SourceModeType;
        }

        /// <summary>Gets the source path of the online help.</summary>
        /// <returns>The help server for online sources, otherwise the local documentation path.</returns>
        public string GetHelpSourcePath()
        {
            InstallerProductConfiguration product = _versionHandler.SelectedVersion;

            if (GetSourceMode() == SourceMode.Online)
            {
                return product.OnlineHelpServer;
            }

            // Without an installation path, the documentation is looked up under the version
            // specification folder. Both forms build <base>\<Id>\<DocumentationPath>. Path.Combine
            // drops earlier parts when a later part is rooted.
            if (string.IsNullOrEmpty(product.InstallationPath))
            {
                string defaultPath = Path.Combine(_versionHandler.SelectedVersion.VersionSpecificationFolder, product.Id, product.DocumentationPath);
                return defaultPath;
            }

            string path = Path.Combine(product.InstallationPath, product.Id, product.DocumentationPath);
            return path;
        }


        /// <summary>Updates the Online help download path, if valid.</summary>
        /// <param name="newPath">The new path the online help shall update to.</param>
        /// <param name="productLabel">The label of the product.</param>
        public void UpdateHelpDownloadPath(string newPath, string productLabel)
        {
            InstallerProductConfiguration product = _versionHandler.SelectedVersion;
            // Validation runs before any state changes, so an invalid path leaves everything
            // untouched.
            InstallationPathHandler.ValidateInstallationPath(newPath, product.MaxHelpDownloadPathLength);

            // For an installed version, the path can only be set to its current value.
            if (product.IsInstalled && product.OnlineHelpDownloadPath != newPath)
            {
                throw new ArgumentException(Resources.VersionIsInstalledInstallationPathCannotBeAdapted);
            }

            // Without online help, only re-setting the already selected path is accepted.
            if (!product.OnlineHelpAvailable && _selectedDownloadPath != newPath)
            {
                throw new ArgumentException("no help available");
            }

            _selectedDownloadPath = newPath;
            product.OnlineHelpDownloadPath = newPath;
            _hsbOfVersionDt.Remove(product.Label);  // a help instance keeps the path it was created with
        }

        /// <summary>Gets the Help download path.</summary>
        /// <returns>The Help download path.</returns>
        public string GetHelpDownloadPath(string productLabel)
        {
            InstallerProductConfiguration product = _versionHandler.SelectedVersion;

            // A version that is not installed has no registry value to consult, so the configured
            // path is returned.
            if (!product.IsInstalled)
            {
                return product.OnlineHelpDownloadPath;
            }

            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                var directoryPath = Path.GetDirectoryName(product.HelpDownloadPathRegistryKey);
                var name = Path.GetFileName(product.HelpDownloadPathRegistryKey);

                using (RegistryKey key = localKey.OpenSubKey(directoryPath, true))
                {
                    if (key == null)
                    {
                        return product.OnlineHelpDownloadPath;
                    }

                    // The configured path is the fallback when the value is missing. The registry
                    // value is written back to the product, so later instance creation uses the
                    // stored path.
                    _selectedDownloadPath = key.GetValue(name, product.OnlineHelpDownloadPath).ToString();
                }

                product.OnlineHelpDownloadPath = _selectedDownloadPath;
                return _selectedDownloadPath;
            }
            catch (Exception)
            {
                // Any failure, including a missing key configuration, falls back to the configured
                // path.
                return product.OnlineHelpDownloadPath;
            }
        }

        /// <summary>Gets help progress update in case of an handler.</summary>
        public event EventHandler<HelpProgressEventArgs> HelpProgressEvent;

        public void HManagementOnHelpProgressingEventHandler(object sender, HelpProgressEventArgs e)
        {
            HelpProgressEvent?.Invoke(this, e);
        }

        /// <summary>Starts download of help files of given languages (install or update).</summary>
        /// <param name="languages">Abbreviations of languages that shall be installed (e.g. en-US for US-English).</param>
        public void InstallLanguageSpecificHelp(List<string> languages)
        {
            // Null or empty input does nothing and leaves the running flag unchanged.
            if (languages == null || languages.Count < 1)
            {
                return; //no help files shall be installed
            }

            // Called for its side effect of setting HsB; the return value is not needed here.
            GetHelpStandardizationInstance();

            IsHelpInstallationRunning = true;
            // The size is computed before the download starts, so it counts only what is not yet
            // installed.
            HelpFilesSizeForDownload = GetHelpSize(languages);

            HsB.InstallLanguageSpecificHelp(this, languages);
        }

        /// <summary>
        /// Start creating offline medium by downloading help partly, too.
        /// </summary>
        /// <param name="pathOfflineMedium"> Path of offline medium folder. </param>
        public void DownloadCompleteHelpToOfflineMedium(string pathOfflineMedium)
        {
            GetHelpStandardizationInstance();

            IsHelpInstallationRunning = true;
            GetHelpSourcePath();

            HsB.DownloadCompleteHelpToOfflineMedium(this, pathOfflineMedium);
        }

        /// <summary>Deletes help files from hard disk.</summary>
        /// <param name="languages">List of help languages (e.g. "de-DE"), that shall be deleted.</param>
        public void DeleteHelpFiles(List<string> languages)
        {
            if (languages == null || languages.Count < 1)
            {
                return; //no help files shall be deleted
            }

            GetHelpStandardizationInstance();

            IsHelpInstallationRunning = true;
            HsB.DeleteHelpFiles(languages);
        }

        /// <summary>Gets all languages of installed help.</summary>
        /// <returns>Returns list of installed help languages.</returns>
        public List<string> GetInstalledHelpLanguages()
        {
            List<string> installedHelpLanguages = new List<string>();

            try
            {
                GetHelpStandardizationInstance();

                // Failures, including configuration errors, are logged and the caller gets an
                // empty list. An empty result therefore also covers the case where nothing is
                // installed.
                installedHelpLanguages = HsB.getInstalledHelpLanguages();
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return installedHelpLanguages;
        }

        /// <summary>Gets the compressed size of the help for the offline medium.</summary>
        /// <returns>The help file size.</returns>
        public double GetHelpSizeForOfflineMedium()
        {
            double helpSize = 0;

            try
            {
                GetHelpStandardizationInstance();

                // Returns 0 when the size cannot be determined.
                helpSize = HsB.GetCompressedHelpSize();
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return helpSize;
        }

        /// <summary>Gets the help to be downloaded size for the list of languages.</summary>
        /// <param name="languages">Languages for of which to obtain the size for expected help download.</param>
        /// <returns>The sizes of help files to be downloaded.</returns>
        public double GetHelpSize(List<string> languages)
        {
            double toBeDownloadedHelpSize = 0;

            try
            {
                if (languages == null || languages.Count < 1)
                {
                    return 0;
                }

                GetHelpStandardizationInstance();

                List<string> installedHelpLanguages = GetInstalledHelpLanguages();
                double expectedHelpSize = HsB.GetExpectedHelpSize(languages);
                // Only languages that are both requested and already installed are subtracted.
                // Example: requesting en-US and de-DE totals 300 MB and en-US is installed at 120
                // MB, so 180 MB remains to download.
                double installedHelpSize = HsB.GetExpectedHelpSize(installedHelpLanguages.FindAll(languages.Contains));

                toBeDownloadedHelpSize = expectedHelpSize - installedHelpSize;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return toBeDownloadedHelpSize;
        }

        /// <summary>Gets the list of available languages.</summary>
        public List<string> GetAvailableLanguages()
        {
            List<string> availableHelpLanguages = new List<string>();

            try
            {
                // When no help is available, this returns an empty list without creating an
                // instance, so GetSourceMode is never reached.
                if (!_versionHandler.SelectedVersion.OnlineHelpAvailable)
                {
                    return new List<string>();
                }

                GetHelpStandardizationInstance();

                //get available languages for online help from help standardization
                availableHelpLanguages = HsB.GetAvailableHelpLanguages();
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + Environment.NewLine + e.StackTrace);
            }

            return availableHelpLanguages;
        }

        /// <summary>Aborts the currently part of the help service running progress.</summary>
        public void CancelHelpAction()
        {
            // The flag is cleared at once, without waiting for the brick to stop. When HsB is
            // still null, only the flag changes.
            IsHelpInstallationRunning = false;
            HsB?.StopProgressAsap();
        }
        #endregion

        #region Dispose methods

        /// <summary>
        /// Dispose managed and unmanaged ressources.
        /// </summary>
        /// <param name="disposing">Value that indicates if managed ressources shall be released.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release all managed ressources
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first one.
            if (!_disposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        #endregion
    }
}
