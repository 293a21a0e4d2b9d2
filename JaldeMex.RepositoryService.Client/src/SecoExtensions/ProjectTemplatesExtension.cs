using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using JaldeMex.Installer.Manifest.SecoPackage;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
    /// <summary>
    /// Provides an implementation for the installation item "ProjectTemplates".
    /// </summary>
    [SecoExtension(ExtensionName = "project-templates")]
    internal sealed class ProjectTemplatesExtension : ISecoExtension
    {
        private IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectTemplatesExtension"/> class.
        /// </summary>
        public ProjectTemplatesExtension()
        {
            _fileSystemManager = new FileSystemManager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectTemplatesExtension"/> class.
        /// </summary>
        /// <param name="fileSystemManager">The file system manager to be used.</param>
        public ProjectTemplatesExtension(IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
        }

        #region Private Members
        private static readonly Regex VersionRegex = new Regex("(V[0-9]+.[0-9]+.[0-9]+.[0-9]+)", RegexOptions.Compiled);
        #endregion

        #region Implementation of ISecoExtension
        /// <summary>
        /// Finds all file names for the extension "ProjectTemplates".
        /// </summary>
        /// <param name="path">The directory to search.</param>
        /// <returns>An <see cref="IEnumerable{InstallationItem}"/> with an <see cref="InstallationItem"/> for each project template</returns>
        public IEnumerable<InstallationItem> FindInstallationItems(string path)
        {
            // validate input
            if (!_fileSystemManager.DirectoryExists(path))
            {
                yield break;
            }

            // All files in the tree are reported as project templates, whatever their extension.
            var files = _fileSystemManager.DirectoryEnumerateFiles(path, "*.*", System.IO.SearchOption.AllDirectories);
            foreach (var fileName in files)
            {
                string displayName = Path.GetFileName(fileName);
                string localPath = PathHelper.GetRelativePath(path, fileName);

                var match = VersionRegex.Match(displayName);
                // A file name without a version string gets "n/a" as its revision.
                string artifactVersion = match.Success ? match.Groups[0].Value : "n/a";

                // UniqueId comes from the file name alone, so equal names in separate folders
                // produce duplicate ids.
                var installationItem = new InstallationItem
                {
                    ArtifactType = ArtifactType.ProjectTemplate,
                    DisplayName = displayName,
                    UniqueId = displayName,
                    LocalPath = localPath,
                    Revision = artifactVersion
                };

                yield return installationItem;
            }
        }
        #endregion
    }
}
