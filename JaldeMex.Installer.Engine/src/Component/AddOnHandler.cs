/*
 * Imports add-on packages (files kept in a global repository folder), records them in the
 * database, decides whether an add-on may be deleted, deletes it, and fetches its release notes.
 * An import reads the manifest from the package and picks or checks the product version. It then
 * validates the manifest's XML signature against that version's public key, letting an event
 * subscriber overrule a failure. Only then does it copy the file and write the database rows.
 * Nearly every step reads `_versionHandler.SelectedVersion`, so an import that changes the
 * selection affects all later steps. Deletion updates the database, the repository files and that
 * version's in-memory component list.
 */
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Engine.Extractor;
using JaldeMex.Installer.Engine.Properties;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// Works only through the injected version handler, database, download and file-system
    /// services, plus static folder and logging helpers, so one instance can serve repeated imports
    /// and deletions.
    /// </summary>
    public class AddOnHandler
    {
        private readonly IDatabaseService _databaseService;
        private readonly IDownloadService _downloadManager;
        private readonly IVersionHandler _versionHandler;
        private readonly IFileSystemManager _fileSystemManager;
        public AddOnHandler(IVersionHandler versionHandler, IDatabaseService databaseService, IDownloadService downloadManager, IFileSystemManager fileSystemManager)
        {
            _versionHandler = versionHandler;
            _databaseService = databaseService;
            _downloadManager = downloadManager;
            _fileSystemManager = fileSystemManager;
        }

        public event EventHandler<WrongChecksumOrSignatureEventArgs> WrongChecksumOrSignatureEvent;
        /// <summary>
        /// Handlers report their choice by setting `IsSignatureIgnoredByUser` on the args object.
        /// The method returns that flag after they run; with no subscriber it stays as the args
        /// were constructed.
        /// </summary>
        public bool RaiseWrongChecksumOrSignatureEvent(object sender, WrongChecksumOrSignatureEventArgs wrongChecksumOrSignatureEventArgs)
        {
            WrongChecksumOrSignatureEvent?.Invoke(sender, wrongChecksumOrSignatureEventArgs);
            return wrongChecksumOrSignatureEventArgs.IsSignatureIgnoredByUser;
        }

        /// <summary>
        /// Import an Add On from external into the global repository
        /// </summary>
        public Result ImportExternalComponent(string componentPath, bool checkIfMinProductRequirementFullFilledOrNot)
        {
            UpdateLog.Info("Starting import of external component: " + componentPath);
            var fileInfo = new FileInfo(componentPath);
            // The repository copy keeps the source file name. `GetManifest` sets the label to that
            // name without extension, and `DeleteSecosFromGlobalRepository` later rebuilds the
            // path as label plus ".seco".
            var secoRepositoryPath = System.IO.Path.Combine(SpecialFolders.GlobalRepositoryPath.FullName, fileInfo.Name);

            if (!fileInfo.Exists)
            {
                UpdateLog.Error(Resources.ImportedFileNotFound + componentPath);
                return new Result(false, Resources.ImportedFileNotFound + fileInfo.Name);
            }

            //check Manifest requirements = product         
            var compInfo = GetManifest(componentPath);
            bool result = false;
            string errorResponse = string.Empty;
            string label = string.Empty;
            // There are two modes. With the flag set, the handler finds an installed version
            // meeting the manifest's minimum requirement and makes it the selected one. Without
            // the flag, the currently selected version must accept the component.
            if (checkIfMinProductRequirementFullFilledOrNot)
            {
                var res = _versionHandler.IsMinimumRequirementFullFilled(compInfo);
                result = res.Response;
                if (result)
                {
                    label = ((InstallerProductConfiguration)res.Output).Label;
                    _versionHandler.SetSelectedVersion(label);
                }
                else
                {
                    // Only the first required product and its minimum version appear in the error
                    // text, e.g. "…Prod V2.1".
                    var requirementProduct = compInfo.Requirements.RequiresProduct[0].Name;
                    errorResponse = Resources.NoSuitableVersionInstalled + requirementProduct + " V" + compInfo.Requirements.RequiresProduct[0].MinVersion;
                }
            }
            else
            {
                if (_versionHandler.IsSelectedProductValidForImportedComponent(compInfo))
                {
                    label = _versionHandler.SelectedVersion.Label;
                    result = true;
                }
                else
                {
                    errorResponse = Resources.SelectedProductNotSuitableForImportOfComponent;
                }
            }

            //Verify signature
            if (!Signing.ValidateXmlSignatureOfXmlString(compInfo.Manifest, _versionHandler.SelectedVersion.PublicKey))
            {
                bool isUserIgnoredWrongChecksumOrSignature = RaiseWrongChecksumOrSignatureEvent(this, new WrongChecksumOrSignatureEventArgs(compInfo.Name));
                if (!isUserIgnoredWrongChecksumOrSignature)
                {
                    return new Result(false, Resources.SignatureOfCmponentNotCorrect + compInfo.Name);
                }
                UpdateLog.Info("User ignored wrong signature of component " + compInfo.Label);
            }

            //update Database
            if (result)
            {
                // A duplicate is detected by label among the selected version's parent add-ons; it
                // returns a failure before any file is copied or row is written.
                if (IsAddOnImported(compInfo.Label))
                {
                    return new Result(false, Resources.ComponentIsAlreadyImported + compInfo.Label);
                }
                // An existing file at the target is removed first, and any error doing so is
                // ignored; the overwriting copy below still replaces it.
                DeleteFile(secoRepositoryPath);
                // Copy file to global repository
                UpdateLog.Info("Start copying Seco to: " + secoRepositoryPath);
                // Makes sure the repository folder exists before copying into it; if it is already
                // there, this changes nothing.
                SpecialFolders.GlobalRepositoryPath.Create();
                fileInfo.CopyTo(secoRepositoryPath, true);
                UpdateLog.Info("Finished copying Seco to: " + secoRepositoryPath);

                _databaseService.AddProductComponent(_databaseService.AddOnDatabaseText, compInfo);

                foreach (var childComponent in compInfo.ContainedComponents)
                {
                    //verify containedComponents
                    //All contained Components must consider as add-ons
                    if (_databaseService.GetAddOns(_versionHandler.SelectedVersion).Count(x => x.Label == childComponent.Label) <= 0)
                    {
                        _databaseService.AddChildContainerComponent(childComponent, compInfo.Label);
                    }
                }
            }
            else
            {
                return new Result(false, errorResponse);
            }

            UpdateLog.Info("Finished import of external component: " + componentPath);

            //reload the selected version
            _versionHandler.SetSelectedVersion(_versionHandler.SelectedVersion.Label);
            return new Result(true, string.Empty);
        }

        /// <summary>
        /// Returns true only when a parent add-on with exactly this label exists for the selected
        /// version; any exception is logged and reported as not imported.
        /// </summary>
        internal bool IsAddOnImported(string componentLabel)
        {
            try
            {
                if (_databaseService.GetParentAddOns(_versionHandler.SelectedVersion).Count(x => x.Label == componentLabel) > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Deletion is allowed only when the component is in the selected version and is neither
        /// installed nor marked for install. Each of its contained components must also be present
        /// and not marked for install. For example, add-on A containing B, where B has `IsInstall`
        /// set, gives false. Any exception gives false.
        /// </summary>
        public bool IsAddOnDeletionPossible(string componentLabel)
        {
            try
            {
                var selectedComponents = _versionHandler.SelectedVersion.Components;
                if (selectedComponents.Count(x => x.Label.Equals(componentLabel)) == 0)
                {
                    return false;
                }

                var selectedComponent = selectedComponents.First(x => x.Label.Equals(componentLabel));
                if (selectedComponent.IsInstalled)
                {
                    return false;
                }
                if (selectedComponent.IsInstall)
                {
                    return false;
                }
                foreach (var selectedComponentContainedComponent in selectedComponent.ContainedComponents)
                {
                    if (selectedComponents.Count(x => x.Label.Equals(selectedComponentContainedComponent.Label)) == 0)
                    {
                        return false;
                    }
                    if (selectedComponents.First(x => x.Label.Equals(selectedComponentContainedComponent.Label)).IsInstall)
                    {
                        return false;
                    }
                }           
                return true;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                return false;
            }
        }

        public void DeleteAddOn(string addOnLabel)
        {
            try
            {
                var selectedVersion = _versionHandler.SelectedVersion;
                // The database returns the labels of all entries it removed; a null result leaves
                // files and the in-memory list untouched.
                var deletedSecos = _databaseService.DeleteAddOn(addOnLabel);
                if (deletedSecos != null)
                {
                    DeleteSecosFromGlobalRepository(deletedSecos);

                    foreach (var deletedAddOn in deletedSecos)
                    {
                        // Keeps the selected version's component list in step with the database by
                        // removing every deleted label still present in it.
                        if (selectedVersion.Components.Count(c => c.Label == deletedAddOn) != 0)
                        {
                            var secoToBeDeleted = selectedVersion.Components.First(c => c.Label == deletedAddOn);
                            selectedVersion.Components.Remove(secoToBeDeleted);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + "\n" + ex.StackTrace);
                // Logs the failure, then rethrows it wrapped so callers receive a
                // `ComponentServiceException` with the original as inner exception.
                throw new ComponentServiceException(Resources.UnableToDeleteAddOnfile, ex);
            }
        }

        private ComponentInfo GetManifest(string secoPath)
        {
            // The manifest's own label is replaced by the file name without extension, e.g.
            // "Foo.seco" gives "Foo".
            var manifest = ComponentInfo.ReadManifestFromString(ZipHandler.GetManifest(new FileInfo(secoPath)));
            manifest.Label = System.IO.Path.GetFileNameWithoutExtension(secoPath);
            return manifest;
        }
        
        internal void DeleteFile(string secoRepositoryPath)
        {
            try
            {
                // Does nothing if the file manager reports no file; every exception from the
                // delete is swallowed, so callers cannot tell whether it worked.
                if (_fileSystemManager.FileExists(secoRepositoryPath))
                {
                    new FileInfo(secoRepositoryPath).ReadOnlyDelete();
                }
            }
            catch (Exception)
            {
            }
        }

        internal void DeleteSecosFromGlobalRepository(IEnumerable<string> list)
        {
            var globalRepoPath = SpecialFolders.GlobalRepositoryPath.FullName;
            foreach (var item in list)
            {
                // Each label maps to "<label>.seco" in the repository, matching the file name that
                // import kept.
                var filePath = System.IO.Path.Combine(globalRepoPath, item + ".seco");
                if (_fileSystemManager.FileExists(filePath))
                {
                    DeleteFile(filePath);
                }
            }
        }

        /// <summary>
        /// Get Add On release notes path
        /// </summary>
        /// <param name="version">Selected version</param>
        /// <param name="productName">Product Name of Selected Version</param>
        /// <param name="addOnName">Add On Name to get path</param>
        public string GetAddOnReleaseNoteOfflinePath(Version version, string productName, string addOnName)
        {
            // Returns an empty string when the version or product name is missing; the add-on name
            // is not checked.
            if (version == null || string.IsNullOrEmpty(productName))
            {
                return string.Empty;
            }
            // Only major and minor are used, e.g. version 2.3.1 gives "V2.3".
            var selectedVersion = "V" + version.Major.ToString() + "." + version.Minor.ToString();
            // Builds a path like CommonDocuments\Prod\V2.3\Documents\AddOn\Foo\ReleaseNotes. The
            // folder is created if missing, so a call has that side effect.
            var releaseNoteOfflinePath = new[] { SpecialFolders.Folder(System.Environment.SpecialFolder.CommonDocuments).FullName, productName, selectedVersion, "Documents", "AddOn", addOnName, "ReleaseNotes" };
            var addOnReleaseNoteOfflinePathStr = System.IO.Path.Combine(releaseNoteOfflinePath);
            if (!_fileSystemManager.DirectoryExists(addOnReleaseNoteOfflinePathStr))
            {
                _fileSystemManager.CreateDirectory(addOnReleaseNoteOfflinePathStr);
            }
            return addOnReleaseNoteOfflinePathStr;
        }

        /// <summary>
        /// Download Add On Release Notes
        /// </summary>
        public bool DownloadAddOnReleaseNotes(string addOnLabel)
        {
            // Starts true and turns false only when a server check fails. The loop goes on after a
            // failure, so the remaining notes are still attempted.
            bool result = true;
            try
            {
                if (_versionHandler.SelectedVersion.Components.Count(x => x.Label == addOnLabel) == 0)
                {
                    return false;
                }
                ComponentInfo downloadAddOn = _versionHandler.SelectedVersion.Components.First(x => x.Label == addOnLabel);
                // The local folder is created here, before any download is known to happen.
                var addOnReleaseNotePath = GetAddOnReleaseNoteOfflinePath(new Version(_versionHandler.SelectedVersion.Version), _versionHandler.SelectedVersion.Name, addOnLabel);
                if (string.IsNullOrEmpty(addOnLabel))
                {
                    return false;
                }

                var uri = _downloadManager.GetServerUri();
                foreach (ElementFileWithLang elementReleaseNote in downloadAddOn.ListAddOnReleaseNote)
                {
                    // Each note's location is the product id joined with the note's file entry,
                    // resolved against the server's base URI.
                    var RemoteUrlPath = new Uri(uri, System.IO.Path.Combine(_versionHandler.SelectedProduct.Id, elementReleaseNote.File));
                    // A download starts only when the server responds for that URI; otherwise the
                    // note is skipped and the overall result becomes false.
                    if (_downloadManager.GetServerResponse(RemoteUrlPath))
                    {
                        // The trailing backslash makes the destination URI point at the
                        // release-note folder itself.
                        _downloadManager.StartDownload(RemoteUrlPath, new Uri(addOnReleaseNotePath + @"\"), null);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + "\n" + e.StackTrace);
                // Any exception, including from the folder or URI building, is logged and reported
                // as false rather than rethrown.
                return false;
            }
            return result;
        }
    }
}
