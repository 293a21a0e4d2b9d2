/*
 * Lists online help files under a directory as installation items. When one or more files named
 * artifacts.xml exist anywhere below it, only the files those manifests list become items, each
 * carrying the manifest's revision. Otherwise every file below the directory becomes an item with
 * revision "n/a". Manifests are read through ArtifactsXmlDocument, and a listed file that is
 * absent next to its manifest stops the search with an exception.
 */
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.RepositoryService.Client.OnlineHelpInstallation;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
     /// <summary>
    /// Provides an implementation for the installation item "DocExtension".
    /// </summary>
    [SecoExtension(ExtensionName = "OnlineHelp")]
    internal sealed class DocExtension : ISecoExtension
    {
        private IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocExtension"/> class.
        /// </summary>
        public DocExtension()
        {
            _fileSystemManager = new FileSystemManager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocExtension"/> class.
        /// </summary>
        /// <param name="fileSystemManager">The file system manager to be used.</param>
        public DocExtension(IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
        }

        #region Implementation of ISecoExtension
        /// <summary>
        /// Finds all online help artifacts.
        /// </summary>
        /// <param name="path">The directory to search.</param>
        public IEnumerable<InstallationItem> FindInstallationItems(string path)
        {
            if (!_fileSystemManager.DirectoryExists(path))
            {
                // Returns an empty result without touching the file system further when the
                // directory is absent.
                return Enumerable.Empty<InstallationItem>();
            }

            var installationItems = new List<InstallationItem>();

            var artifactsXmlFilePaths = _fileSystemManager.DirectoryGetFiles(path, "artifacts.xml", SearchOption.AllDirectories);
            // With any manifest present, files not listed in one are not reported, and that
            // includes the manifests themselves.
            if (artifactsXmlFilePaths.Length != 0)
            {
                foreach (var artifactsXmlFilePath in artifactsXmlFilePaths)
                {
                    var secoPackageOnlineHelpItems = AddOnlineHelpArtifactCandidatesForSingleArtifactsXml(path, artifactsXmlFilePath);
                    // AddRange enumerates the lazy sequence at once, so a FileNotFoundException
                    // for a listed but missing file is thrown from FindInstallationItems and no
                    // partial list is returned.
                    installationItems.AddRange(secoPackageOnlineHelpItems);                   
                }
            }
            else
            {
                var secoPackageOnlineHelpItems = AddOnlineHelpArtifactCandidateWithoutArtifactsXml(path);
                installationItems.AddRange(secoPackageOnlineHelpItems);
            }
            return installationItems;
        }

        internal IEnumerable<InstallationItem> AddOnlineHelpArtifactCandidatesForSingleArtifactsXml(string path, string artifactsXmlFilePath)
        {
            if (!_fileSystemManager.FileExists(artifactsXmlFilePath))
            {
                yield break;
            }
            var artifactsXml = ArtifactsXmlDocument.Load(artifactsXmlFilePath);
            var directoryPath = Path.GetDirectoryName(artifactsXmlFilePath);
            // The prefix is the manifest's folder relative to the search root, so listed names,
            // which are relative to the manifest, become relative to the root.
            var localPathPrefix = PathHelper.GetRelativePath(path, directoryPath);
            foreach (var artifactFilename in artifactsXml.ArtifactFilenames)
            {
                var artifactRevision = artifactsXml.GetArtifactRevision(artifactFilename);

                var fullOnlineHelpArtifactFilename = Path.Combine(localPathPrefix, artifactFilename);
                // Existence is checked beside the manifest, not under the root. For example, a
                // manifest in folder "en" listing "a.chm" with Revision 3 needs a.chm inside en
                // and yields DisplayName "a.chm (Revision: 3)".
                if(!_fileSystemManager.FileExists(Path.Combine(directoryPath, artifactFilename)))
                {
                    throw new FileNotFoundException("OnlineHelp file present in Artifacts.xml but not in Data", artifactFilename);
                }

                // UniqueId and LocalPath are the same root-relative path, so manifests in
                // different folders listing the same name still give distinct ids.
                yield return new InstallationItem
                {
                    ArtifactType = ArtifactType.OnlineHelpFile,
                    UniqueId = fullOnlineHelpArtifactFilename,
                    LocalPath = fullOnlineHelpArtifactFilename,
                    Revision = artifactRevision.ToString(),
                    DisplayName = $"{artifactFilename} (Revision: {artifactRevision})"
                };
            }
        }
        
        internal IEnumerable<InstallationItem> AddOnlineHelpArtifactCandidateWithoutArtifactsXml(string path)
        {
            // There is no filtering here: every file of any type under the root becomes an online
            // help item.
            var onlineHelpFilePaths = _fileSystemManager.DirectoryEnumerateFiles(path, "*", SearchOption.AllDirectories);
            foreach (var onlineHelpFilePath in onlineHelpFilePaths)
            {
                var fullOnlineHelpFilename = PathHelper.GetRelativePath(path, onlineHelpFilePath);

                yield return new InstallationItem
                {
                    ArtifactType = ArtifactType.OnlineHelpFile,
                    UniqueId = fullOnlineHelpFilename,
                    LocalPath = fullOnlineHelpFilename,
                    Revision = "n/a",
                    DisplayName = $"{Path.GetFileName(onlineHelpFilePath)} (Revision: n/a)"
                };
            }
        }
        #endregion
    }
}
