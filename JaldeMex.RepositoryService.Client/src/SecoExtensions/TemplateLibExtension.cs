using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
    /// <summary>
    /// Provides an implementation for the installation item "TemplateLib".
    /// </summary>
    [SecoExtension(ExtensionName = "templatelib")]
    internal sealed class TemplateLibExtension : ISecoExtension
    {
        /// <summary>
        /// The manager is used only for the existence check below.
        /// </summary>
        private IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateLibExtension"/> class.
        /// </summary>
        public TemplateLibExtension()
        {
            _fileSystemManager = new FileSystemManager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateLibExtension"/> class.
        /// </summary>
        /// <param name="fileSystemManager">The file system manager to be used.</param>
        public TemplateLibExtension(IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
        }

        #region Implementation of ISecoExtension
        /// <summary>
        /// Finds all file names for the extension "TemplateLib".
        /// </summary>
        /// <param name="path">The directory to search.</param>
        public IEnumerable<InstallationItem> FindInstallationItems(string path)
        {
            // validate input
            if (!_fileSystemManager.DirectoryExists(path))
            {
                // Both branches return an empty sequence, so callers see the same result whether
                // or not the directory exists. TemplateLib files are reported by the content
                // extension through the .templatelib extension instead.
                return Enumerable.Empty<InstallationItem>();
            }
            // This is only provided for backward compatibility 
            // What is written here will be ignored because TemplateLibs are extracted from Installer Projects
            return new List<InstallationItem>();
        }
        #endregion
    }
}
