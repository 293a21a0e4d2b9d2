/*
 * Builds a folder for one version that mirrors the source's catalogue layout, so the installer can
 * later install from it, and checks such folders. CreateOfflineMedium selects the version through
 * the version handler and writes the specification files. It then drops the secos whose SHA-256
 * already matches, and either downloads the setup, release notes and secos from the server or
 * copies them from a local source with the same layout. It adds the help last when asked to. The
 * checks read the product list and version lists back with the generic serializer and compare
 * files with their stored checksums. The space estimate sums the same seco list that creation
 * starts from. The only state is the injected services; the selection lives in the version
 * handler, so creating a medium changes that handler's selected version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Cryptography;
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Engine.DiskSpace;
using JaldeMex.Installer.Engine.Download;
using JaldeMex.Installer.Engine.OnlineHelp;
using JaldeMex.Installer.Engine.Product;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.Manifest;
using JaldeMex.Installer.Manifest.ProductList;
using JaldeMex.Installer.Manifest.ProductVersionList;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.OfflineMedium
{
    /// <summary>
    /// Creates an offline medium of a product version: a folder laid out like the download server (product list,
    /// version list, specification and add-on files with checksums, the version's secos and release notes, the
    /// installer's setup), from which the installer installs without the server.
    /// </summary>
    public class OfflineMediumService : IOfflineMediumService
    {
        /// <summary>
        /// Fetches the secos still missing when the selected source is the download server.
        /// </summary>
        private readonly IComponentService _componentService;
        private readonly IVersionHandler _versionHandler;
        /// <summary>
        /// Used only through the helper handlers that CreateOfflineMedium creates for the setup and
        /// the release notes.
        /// </summary>
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Asked only for the free space on the root of the destination path.
        /// </summary>
        private readonly DiskSpaceService _diskSpaceService;
        private readonly IOnlineHelpService _onlineHelpService;
        /// <summary>
        /// Creates the target folders, copies from a local source and answers the existence checks
        /// on specification and checksum files.
        /// </summary>
        private readonly IFileSystemManager _fileSystemManager;

        /// <summary>
        /// Only keeps the services; nothing is read, created or selected until a method is called.
        /// </summary>
        public OfflineMediumService(IComponentService componentService, IVersionHandler versionHandler, IDownloadService downloadService,
            DiskSpaceService diskSpaceService, IOnlineHelpService onlineHelpService, IFileSystemManager fileSystemManager)
        {
            _componentService = componentService;
            _versionHandler = versionHandler;
            _downloadService = downloadService;
            _diskSpaceService = diskSpaceService;
            _onlineHelpService = onlineHelpService;
            _fileSystemManager = fileSystemManager;
        }

        /// <summary>
        /// Writes the specification files first, so that an interrupted creation is found as a partially created medium,
        /// then fetches the secos it does not hold yet from the selected source.
        /// </summary>
        public void CreateOfflineMedium(string label, string destinationFolder, bool cleanUpDestinationFolder)
        {
            // Deleting comes before anything else, so the medium starts from nothing. When it is
            // false, secos already present with a matching checksum stay and are not fetched
            // again.
            if (cleanUpDestinationFolder)
            {
                Utility.DeleteDirectory(destinationFolder);
            }

            // The selection changes only when the label differs or nothing is selected, so an
            // existing selection keeps its install folders. SetSelectedVersion throws
            // ArgumentException for a label it cannot find.
            if (_versionHandler.SelectedVersion?.Label != label)
            {
                _versionHandler.SetSelectedVersion(label);
            }

            InstallerProductConfiguration version = _versionHandler.SelectedVersion;
            Source source = _versionHandler.SelectedSource;
            // Example: product folder ProductA and version folder V1 give
            // destinationFolder\ProductA\V1, where the secos are placed and checked.
            string versionFolder = Path.Combine(destinationFolder, version.SpecificationProductFolder, version.VersionSpecificationFolder);
            _fileSystemManager.CreateDirectory(versionFolder);
            Utility.CreateAndUpdateSpecificationFiles(destinationFolder, version);

            // Only secos whose file in the version folder fails the SHA-256 check against the
            // catalogue are kept. A run after an interruption therefore fetches just the missing
            // or mismatching ones.
            List<ComponentInfo> components = GetComponents(version)
                .Where(component => !Signing.ValidateComponentChecksum(Path.Combine(versionFolder, component.SecoFile), component.Sha256)).ToList();
            // A version without release information gives an empty list, so a local source copies
            // no release note files.
            List<ReleaseInformation> releaseInformation = version.VersionXmlData.Version.ReleaseInformation ?? new List<ReleaseInformation>();
            // Online fetches everything from the server. Every other source mode is treated as a
            // folder laid out like the medium and copied from.
            if (source.SourceModeType == SourceMode.Online)
            {
                // The handler is given the destination root and places the installer setup and
                // framework files there itself.
                new MeInstallerAndDotNetOfflineMediumHandler(_downloadService).DownloadMeInstallerAndDotNetFramework(destinationFolder);
                new ReleaseNotesHandler(_downloadService, _fileSystemManager).DownloadReleaseNotesToOfflineMedium(releaseInformation,
                    new Version(version.Version), version.Name, version.SpecificationProductFolder, destinationFolder);
                // Downloads into versionFolder, the same folder the checksum filter above looked
                // in.
                _componentService.DownloadComponents(components, versionFolder);
            }
            else
            {
                // The setup folder is copied whole, from the folder of the same name in the local
                // source.
                Utility.CopyFilesRecursively(Path.Combine(source.LocalPath, MeInstallerAndDotNetOfflineMediumHandler.OfflineMediumFolderName),
                    Path.Combine(destinationFolder, MeInstallerAndDotNetOfflineMediumHandler.OfflineMediumFolderName));
                // Release note paths are relative to the product folder and seco paths to the
                // version folder. Both are turned into source-relative paths so one loop copies
                // each to the same relative place, e.g. notes\en.pdf becomes
                // ProductA\notes\en.pdf.
                foreach (string file in releaseInformation.Select(information => Path.Combine(version.SpecificationProductFolder, information.File))
                    .Concat(components.Select(component => Path.Combine(version.SpecificationProductFolder, version.VersionSpecificationFolder, component.SecoFile))))
                {
                    // The parent folder may not exist yet, e.g. for release notes in subfolders;
                    // copies overwrite files already there.
                    _fileSystemManager.CreateDirectory(Path.GetDirectoryName(Path.Combine(destinationFolder, file)));
                    _fileSystemManager.CopyFile(Path.Combine(source.LocalPath, file), Path.Combine(destinationFolder, file), true);
                }
            }

            // GetRequiredSpaceOfflineMedium counts the help under the same flag, so the estimate
            // and the content agree.
            if (_onlineHelpService.IncludeHelpFilesOfflineMediumCreation)
            {
                _onlineHelpService.DownloadCompleteHelpToOfflineMedium(destinationFolder);
            }
        }

        /// <summary>
        /// Finds the label among the source's versions first, then the stored ones. It is true only
        /// when the product specification is already at the destination but at least one seco is
        /// missing, i.e. a creation began and did not finish. An unknown label gives false.
        /// </summary>
        public bool IsPartiallyCreatedOfflineMediumExisting(string destinationFolder, string selectedVersion)
        {
            InstallerProductConfiguration version = _versionHandler.AvailableVersions.Concat(_versionHandler.InstalledVersions)
                .FirstOrDefault(v => v.Label == selectedVersion);
            return version != null &&
                   _fileSystemManager.FileExists(Path.Combine(destinationFolder, version.SpecificationProductFolder, version.ProductSpecification)) &&
                   !Utility.IsDestinationPathContainsAllComponents(version.ProductSpecification, destinationFolder, version.SpecificationProductFolder);
        }

        /// <summary>
        /// Whether every version of the product list at the path holds its specification and all its secos.
        /// </summary>
        public bool IsProductListValid(string productListPath, out List<string> listOfNotCorrectVersions)
        {
            // Set first, so the out list exists even when the product list cannot be read.
            listOfNotCorrectVersions = new List<string>();
            // Version list paths inside the product list are relative to the product list's own
            // folder.
            string folder = Path.GetDirectoryName(productListPath);
            ProductManifest productList = GenericSerializer<ProductManifest>.ReadManifestFromFile(productListPath, typeof(ProductManifest));
            if (productList == null)
            {
                // An unreadable product list is invalid, with no label reported.
                return false;
            }

            foreach (Manifest.ProductList.Product product in productList.ProductList)
            {
                // The folder part of a version list path is the product folder that each
                // specification path is resolved against.
                string productFolder = Path.GetDirectoryName(product.ProductVersionList.File);
                ProductVersionListManifest versionList = GenericSerializer<ProductVersionListManifest>.ReadManifestFromFile(
                    Path.Combine(folder, product.ProductVersionList.File), typeof(ProductVersionListManifest));
                // A version list that cannot be read adds no versions and so no failures.
                foreach (ProductVersion version in versionList?.ProductVersionList ?? new List<ProductVersion>())
                {
                    if (!Utility.IsDestinationPathContainsAllComponents(version.ProductSpecification.File, folder, productFolder))
                    {
                        // The label built from the specification path is collected for the caller
                        // to report.
                        listOfNotCorrectVersions.Add(Converters.CreateProductLabel(version.ProductSpecification.File));
                    }
                }
            }

            // True only when each version checked holds all its secos; an empty product list
            // counts as valid.
            return listOfNotCorrectVersions.Count == 0;
        }

        /// <summary>
        /// Space is checked on the root of the destination, e.g. D:\ for D:\Media\Product, or
        /// \\server\share for a network path.
        /// </summary>
        public bool IsEnoughDiskSpaceAvailable(string selectedDestinationPath)
        {
            return _diskSpaceService.IsEnoughDiskSpaceAvailable(Path.GetPathRoot(selectedDestinationPath), GetRequiredSpaceOfflineMedium());
        }

        /// <summary>
        /// The size in bytes of the selected version's secos, and of the whole help if it is included.
        /// </summary>
        public long GetRequiredSpaceOfflineMedium()
        {
            // The help size is taken in megabytes and turned into bytes, e.g. 3 gives 3 × 1024 ×
            // 1024 = 3,145,728 bytes; without the help flag it adds nothing.
            long helpSize = _onlineHelpService.IncludeHelpFilesOfflineMediumCreation ? (long)(_onlineHelpService.GetHelpSizeForOfflineMedium() * 1024 * 1024) : 0;
            // Needs a selected version. It sums the uncompressed sizes of the same secos
            // CreateOfflineMedium starts from, before the checksum filter, so files already
            // present are counted too.
            return GetComponents(_versionHandler.SelectedVersion).Sum(component => component.UncompressedSize) + helpSize;
        }

        /// <summary>
        /// Compares the product list and the version lists it names with the SHA-256 checksums in their .checksum files.
        /// </summary>
        /// <exception cref="SignatureOrChecksumException">A version list has no checksum file.</exception>
        public bool IsProductListAndProductVersionListChecksumValid(string productListFilePath)
        {
            // An unreadable product list leaves only itself in the file list, so its checksum file
            // is still required and the result is false.
            ProductManifest productList = GenericSerializer<ProductManifest>.ReadManifestFromFile(productListFilePath, typeof(ProductManifest));
            var files = new List<string> { productListFilePath };
            files.AddRange((productList?.ProductList ?? new List<Manifest.ProductList.Product>())
                .Select(product => Path.Combine(Path.GetDirectoryName(productListFilePath), product.ProductVersionList.File)));
            // All checksum files are looked for before any hash is compared, so the exception
            // names the first file without one, the product list before its version lists.
            string fileWithoutChecksum = files.FirstOrDefault(file => !ChecksumFileExists(file));
            if (fileWithoutChecksum != null)
            {
                throw new SignatureOrChecksumException("No checksum file for " + fileWithoutChecksum);
            }

            // Each .checksum file holds the expected hash as text; whitespace and a trailing
            // newline are trimmed before the comparison, and All stops at the first mismatch.
            return productList != null && files.All(file => Signing.ValidateComponentChecksum(file, File.ReadAllText(file + ".checksum").Trim()));
        }

        public bool ChecksumFileExists(string filePath)
        {
            // The checksum sits beside the checked file with .checksum appended, e.g.
            // ProductList.sepl.checksum.
            return _fileSystemManager.FileExists(filePath + ".checksum");
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The secos of the version's folder: its components and add-on containers, without the components that a container holds.
        /// </summary>
        private static IEnumerable<ComponentInfo> GetComponents(InstallerProductConfiguration version)
        {
            // Labels of every component nested one level inside some component. These travel
            // inside their container's seco and are not fetched on their own; deeper nesting is
            // not looked at.
            List<string> containedLabels = version.Components.SelectMany(component => component.ContainedComponents).Select(component => component.Label).ToList();
            // Components without a seco file and external components have no file in the version
            // folder, so they are neither fetched nor counted.
            return version.Components.Where(component => !string.IsNullOrEmpty(component.SecoFile) && !component.IsExternalComponent &&
                                                         !containedLabels.Contains(component.Label));
        }
    }
}
