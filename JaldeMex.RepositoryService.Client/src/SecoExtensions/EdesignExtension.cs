/*
 * Collects edesign items from a directory by searching it recursively: rule assemblies matching
 * "*.rule.dll" and module descriptions matching "*.moduledesc.xml" or "*.coredesc.xml". Rule
 * assemblies take their display name and revision from the file's version resource. Module
 * descriptions take theirs from the ModuleIdentification element read by
 * ExtractModuleIdentification. The result lists all rule assemblies first, then all module
 * descriptions, each with a path relative to the searched directory.
 */
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
    /// <summary>
    /// Provides an implementation for the installation item "edesign".
    /// </summary>
    [SecoExtension(ExtensionName = "edesign")]
    internal sealed class EdesignExtension : ISecoExtension
    {
        private IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="EdesignExtension"/> class.
        /// </summary>
        public EdesignExtension()
        {
            _fileSystemManager = new FileSystemManager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdesignExtension"/> class.
        /// </summary>
        /// <param name="fileSystemManager">The file system manager to be used.</param>
        public EdesignExtension(IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
        }

        #region Implementation of ISecoExtension
        /// <summary>
        /// Finds all rule assemblies and module descriptions.
        /// </summary>
        /// <param name="path">The directory to search.</param>
        public IEnumerable<InstallationItem> FindInstallationItems(string path)
        {
            // validate input
            if (!_fileSystemManager.DirectoryExists(path))
            {
                // A missing directory yields an empty list rather than an exception.
                return Enumerable.Empty<InstallationItem>();
            }

            var installationItems = new List<InstallationItem>();

            // AddRange enumerates both lazy sequences here, so the file reads happen during this
            // call.
            installationItems.AddRange(GetAllRuleAssemblies(path));
            installationItems.AddRange(GetAllModuleDescriptions(path));

            return installationItems;
        }

        internal IEnumerable<InstallationItem> GetAllRuleAssemblies(string path)
        {
            var filePaths = _fileSystemManager.DirectoryEnumerateFiles(path, "*.rule.dll", System.IO.SearchOption.AllDirectories);

            foreach (var fileName in filePaths)
            {
                var item = new InstallationItem
                {
                    ArtifactType = ArtifactType.EdesignRuleAssembly,
                    LocalPath = PathHelper.GetRelativePath(path, fileName)
                };
                // Display name and revision come straight from the version resource's ProductName
                // and ProductVersion, whatever those fields hold.
                var fileVersionInfo = _fileSystemManager.GetFileVersionInfo(fileName);
                item.DisplayName = fileVersionInfo.ProductName;
                item.Revision = fileVersionInfo.ProductVersion;
                yield return item;
            }
        }

        internal IEnumerable<InstallationItem> GetAllModuleDescriptions(string path)
        {
            // Runs one recursive search per pattern and joins the results; Distinct keeps a path
            // found by both searches only once.
            var filePaths =
                new[] { "*.moduledesc.xml", "*.coredesc.xml" }
                .SelectMany(searchPattern => _fileSystemManager.DirectoryEnumerateFiles(path, searchPattern, System.IO.SearchOption.AllDirectories))
                .Distinct();

            foreach (var fileName in filePaths)
            {
                var item = new InstallationItem
                {
                    ArtifactType = ArtifactType.EdesignModuleDescription,
                    LocalPath = PathHelper.GetRelativePath(path, fileName)
                };

                // Identification is optional: if reading fails, the item is still returned, with
                // no display name or revision.
                try
                {
                    var identification = ExtractModuleIdentification(fileName);
                    // For Title "Pump", Version "1.2" and Vendor "V", the display name is "Pump,
                    // 1.2 (V)" and the revision is "1.2".
                    item.DisplayName = string.Format("{0}, {1} ({2})", identification.Item1, identification.Item2, identification.Item3);
                    item.Revision = identification.Item2;
                }
                catch (Exception)
                {
                    // do nothing if we can't extract any additional information
                }

                yield return item;
            }
        }

        internal Tuple<string, string, string> ExtractModuleIdentification(string path)
        {
            string name, version, vendor;
            // Reads forward only: the first ModuleIdentification anywhere in the file, its Title
            // descendant, then Version and Vendor elements after Title at the same level.
            // ReadElementContentAsString throws when the reader is not on an element, so a missing
            // element ends in an exception that the caller catches.
            using (var xr = XmlReader.Create(path))
            {
                xr.ReadToFollowing("ModuleIdentification");
                xr.ReadToDescendant("Title");
                name = xr.ReadElementContentAsString();
                xr.ReadToNextSibling("Version");
                version = xr.ReadElementContentAsString();
                xr.ReadToNextSibling("Vendor");
                vendor = xr.ReadElementContentAsString();
            }

            return Tuple.Create(name, version, vendor);
        }

        #endregion
    }
}
