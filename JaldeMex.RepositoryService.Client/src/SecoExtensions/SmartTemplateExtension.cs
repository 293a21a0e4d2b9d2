/*
 * Collects smart template items from a directory by searching it recursively: plugins matching
 * "*.st-plugin.dll", common assemblies matching "*.st-common.dll" and module files matching
 * "*.st-module". The two assembly kinds take display name and revision from the file's version
 * resource, and plugins fall back to a composed name when ProductName is blank. Module files are
 * parsed for their ModuleIdentification element. The result lists plugins, then common assemblies,
 * then modules, each with a path relative to the searched directory.
 */
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
    /// <summary>
    /// Registers this class under the extension name "smarttemplate".
    /// </summary>
    [SecoExtension(ExtensionName = "smarttemplate")]
    internal sealed class SmartTemplateExtension : ISecoExtension
    {
        private IFileSystemManager _fileSystemManager;

        public SmartTemplateExtension()
        {
            _fileSystemManager = new FileSystemManager();
        }

        public SmartTemplateExtension(IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
        }

        public IEnumerable<InstallationItem> FindInstallationItems(string path)
        {
            if (!_fileSystemManager.DirectoryExists(path))
            {
                return Enumerable.Empty<InstallationItem>();
            }

            var installationItems = new List<InstallationItem>();

            // The order of these calls fixes the order of groups in the result, and AddRange
            // enumerates each lazy sequence immediately.
            installationItems.AddRange(GetAllPlugins(path));
            installationItems.AddRange(GetAllCommonPlugins(path));
            installationItems.AddRange(GetAllModuleDescriptions(path));

            return installationItems;
        }

        internal IEnumerable<InstallationItem> GetAllPlugins(string path)
        {
            var filePaths = _fileSystemManager.DirectoryEnumerateFiles(path, "*.st-plugin.dll", SearchOption.AllDirectories);

            foreach (var fileName in filePaths)
            {
                var item = new InstallationItem
                {
                    ArtifactType = ArtifactType.SmartTemplatePlugin,
                    LocalPath = PathHelper.GetRelativePath(path, fileName)
                };
                var fileVersionInfo = _fileSystemManager.GetFileVersionInfo(fileName);
                item.DisplayName = CreateDisplayName(fileVersionInfo, item);
                item.Revision = fileVersionInfo.ProductVersion;
                yield return item;
            }
        }

        /// <summary>
        /// For example, file "Foo.st-plugin.dll" with a blank ProductName, ProductVersion "2.0" and
        /// CompanyName "C" gives "Foo.st-plugin, 2.0 (C)", since only the last extension is
        /// removed.
        /// </summary>
        private string CreateDisplayName(FileVersionInfo fileVersionInfo, InstallationItem item)
        {
            if (!string.IsNullOrWhiteSpace(fileVersionInfo.ProductName))
            {
                return fileVersionInfo.ProductName;
            }

            return Path.GetFileNameWithoutExtension(fileVersionInfo.FileName) + ", " + fileVersionInfo.ProductVersion + " (" + fileVersionInfo.CompanyName + ")"; 
        }

        internal IEnumerable<InstallationItem> GetAllCommonPlugins(string path)
        {
            var filePaths = _fileSystemManager.DirectoryEnumerateFiles(path, "*.st-common.dll", SearchOption.AllDirectories);

            foreach (var fileName in filePaths)
            {
                var item = new InstallationItem
                {
                    ArtifactType = ArtifactType.SmartTemplateCommon,
                    LocalPath = PathHelper.GetRelativePath(path, fileName)
                };
                var fileVersionInfo = _fileSystemManager.GetFileVersionInfo(fileName);
                // Unlike plugins, common assemblies use ProductName as it is, with no fallback
                // when it is blank.
                item.DisplayName = fileVersionInfo.ProductName;
                item.Revision = fileVersionInfo.ProductVersion;
                yield return item;
            }
        }

        internal IEnumerable<InstallationItem> GetAllModuleDescriptions(string path)
        {
            // There is only one pattern, so Distinct only guards against the same path being
            // returned twice.
            var filePaths =
                new[] { "*.st-module" }
                .SelectMany(searchPattern => _fileSystemManager.DirectoryEnumerateFiles(path, searchPattern, System.IO.SearchOption.AllDirectories))
                .Distinct();

            foreach (var fileName in filePaths)
            {
                var item = new InstallationItem
                {
                    ArtifactType = ArtifactType.SmartTemplateModule,
                    LocalPath = PathHelper.GetRelativePath(path, fileName)
                };

                // Failure to read the identification leaves DisplayName and Revision unset, but
                // the item is still yielded.
                try
                {
                    var identification = ExtractModuleIdentification(fileName);
                    item.DisplayName = string.Format("{0}, {1} ({2})", identification.Item1, identification.Item2, identification.Item3);
                    item.Revision = identification.Item2;
                }
                catch(Exception)
                {
                    // do nothing if we can't extract any additional information
                }
                yield return item;
            }
        }

        internal Tuple<string, string, string> ExtractModuleIdentification(string path)
        {
            string name, version, vendor;
            using (var xr = XmlReader.Create(path))
            {
                xr.ReadToFollowing("ModuleIdentification");
                xr.ReadToDescendant("Title");
                name = xr.ReadElementContentAsString();
                // ReadElementContentAsString leaves the reader on the node after the end tag,
                // which may already be the Version start tag. Checking first keeps
                // ReadToNextSibling from skipping past it to a later Version or to the end.
                if (!xr.IsStartElement("Version")) xr.ReadToNextSibling("Version");
                version = xr.ReadElementContentAsString();
                // The same applies to Vendor. When it is not found, the read throws and the caller
                // keeps the item without identification.
                if (!xr.IsStartElement("Vendor")) xr.ReadToNextSibling("Vendor");
                vendor = xr.ReadElementContentAsString();
            }

            return Tuple.Create(name, version, vendor);
        }
    }
}
