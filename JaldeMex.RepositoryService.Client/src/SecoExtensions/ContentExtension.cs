/*
 * Classifies the files under a directory into "content" installation items by file extension:
 * libraries, device descriptions, firmware and template libraries, each with a path relative to
 * the searched directory. XML files count only when IsValidDeviceDescription recognises their root
 * element. EDS, GSD and GSE files are skipped when a recognised XML description under the same
 * root already names them in a LocalFile element. All other files are left out, and directory
 * listings go through the file system manager while IsImportNecessary reads XML text with
 * File.ReadAllText.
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
    /// Provides an implementation for the installation item "content".
    /// </summary>
    [SecoExtension(ExtensionName = "content")]
    internal sealed class ContentExtension : ISecoExtension
    {
        /// <summary>
        /// Set by the constructors; the second one lets callers supply their own implementation for
        /// directory listings.
        /// </summary>
        private IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Checked only in the default branch after the extension is lowercased; any extension
        /// listed here makes the file a firmware item.
        /// </summary>
        internal static readonly string[] FirmwareArtifactExtensions = new[] { ".fw", ".dat", ".zip",
            ".bpd", ".cmds", ".blh", ".tar", ".json" };

        private const string SDDML_ROOT_NAME = "Device";
        private const string SDDML_FIRST_CHILD_NAME = "SDDML_Version";

        private const string GSDML_NAMESPACE_URI = "http://www.profibus.com/GSDML/2003/11/DeviceProfile";
        private const string GSDML_ROOT_NAME = "ISO15745Profile";

        private const string NATIVE_DEVDESC_NAMESPACE_URI = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd";
        private const string NATIVE_DEVDESC_ROOT_NAME = "DeviceDescription";

        private const string ETHERCATINFO_ROOT_NAME = "EtherCATInfo";


        /// <summary>
        /// Initializes a new instance of the <see cref="ContentExtension"/> class.
        /// </summary>
        public ContentExtension()
        {
            _fileSystemManager = new FileSystemManager();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentExtension"/> class.
        /// </summary>
        /// <param name="fileSystemManager">The file system manager to be used.</param>
        public ContentExtension(IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
        }

        #region Implementation of ISecoExtension
        /// <summary>
        /// Finds all file names for the extension "content".
        /// </summary>
        /// <param name="path">The directory to search.</param>
        public IEnumerable<InstallationItem> FindInstallationItems(string path)
        {
            // validate input
            if (!_fileSystemManager.DirectoryExists(path))
            {
                // Because the method is an iterator, this check runs on first enumeration rather
                // than at the call, and a missing directory gives an empty sequence.
                yield break;
            }

            foreach (var file in _fileSystemManager.DirectoryEnumerateFiles(path, "*", System.IO.SearchOption.AllDirectories))
            {
                // check extension
                var ext = Path.GetExtension(file).ToLower();
                var item = new InstallationItem();

                // Path.GetExtension takes only the last extension, so "a.tar.gz" gives ".gz" and
                // is skipped, while "x.LIBRARY" lowercases to ".library" and becomes a library
                // item.
                switch (ext)
                {
                    case ".compiled-library":
                    case ".compiled-library-ge33":
                    case ".compiled-library-v3":
                    case ".library":
                        item.ArtifactType = ArtifactType.Library;
                        break;

                    case ".xml":
                        if (IsValidDeviceDescription(file))
                        {
                            // we do not use this as a file, but we import the device description here
                            item.ArtifactType = ArtifactType.DeviceDescription;
                            break;
                        }
                            // Drops the XML file without an item when it is not a recognised
                            // device description.
                            continue;

                    case ".eds":
                    case ".gsd":
                    case ".gse":
                        // Each such file triggers a scan and parse of every XML file under the
                        // root, so cost grows with both counts.
                        if (!IsImportNecessary(file, path))
                        {
                            // do not add files that will be imported from a shipped device description
                            continue;
                        }
                        // we do not use this as a file, but we import the device description here
                        item.ArtifactType = ArtifactType.DeviceDescription;
                        break;

                    default:
                        if (FirmwareArtifactExtensions.Contains(ext, StringComparer.OrdinalIgnoreCase))
                        {
                            item.ArtifactType = ArtifactType.Firmware;
                        }
                        else if (ext == ".templatelib")
                        {
                            item.ArtifactType = ArtifactType.TemplateLib;
                        }
                        else
                        {
                            continue;
                        }
                        break;
                }
                
                // Reached only through break; every continue above skips item creation.
                var relativePath = PathHelper.GetRelativePath(path, file);
                item.LocalPath = relativePath;
                yield return item;
            }
        }

        private bool IsImportNecessary(string filePath, string rootPath)
        {
            // A file named "dev.eds" is suppressed when a recognised description's text contains
            // exactly "<LocalFile>dev.eds</LocalFile>". The match uses only the bare file name, is
            // case-sensitive and ignores the folder.
            foreach (var xml in _fileSystemManager.DirectoryEnumerateFiles(rootPath, "*.xml", System.IO.SearchOption.AllDirectories))
            {
                if (IsValidDeviceDescription(xml)
                    && File.ReadAllText(xml).Contains("<LocalFile>" + Path.GetFileName(filePath) + "</LocalFile>"))
                {
                    return false;
                }
            }
            return true;
        }

        internal bool IsValidDeviceDescription(string devDescPath)
        {
            try
            {
                // DTDs are parsed, but entity expansion is capped at 1024 characters, and the null
                // resolver means no external resources are fetched.
                var settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.MaxCharactersFromEntities = 1024;
                settings.XmlResolver = null;
                using (var reader = XmlReader.Create(devDescPath, settings))
                {
                    var doc = new XmlDocument();
                    doc.Load(reader);

                    var root = doc.DocumentElement;
                    // Checks in order: an SDDML root named Device whose first child is
                    // SDDML_Version, then a GSDML root in its namespace, then a native device
                    // description root in its namespace. A Device root with no child makes
                    // FirstChild null and throws, which lands in the catch.
                    if (root.LocalName == SDDML_ROOT_NAME && root.FirstChild.LocalName == SDDML_FIRST_CHILD_NAME)
                    {
                        return true;
                    }

                    if (root.LocalName == GSDML_ROOT_NAME && root.NamespaceURI == GSDML_NAMESPACE_URI)
                    {
                        return true;
                    }

                    if (root.LocalName == NATIVE_DEVDESC_ROOT_NAME && root.NamespaceURI == NATIVE_DEVDESC_NAMESPACE_URI)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as an unreadable file, malformed XML or a null node, is
                // logged to the console and the file is treated as not a device description.
                Console.WriteLine("Warning: XML {0} will not be used the seco becouse it is not a valid xml", devDescPath);
                Console.WriteLine(ex.ToString());
                // in case the file could not be read
                // it will not be considered for device description
            }
            return false;
        }
        #endregion

    }
}
