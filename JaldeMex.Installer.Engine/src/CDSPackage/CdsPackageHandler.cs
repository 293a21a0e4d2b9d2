/*
 * Imports CDS packages (zip archives with a "package.manifest" entry) into a per-product
 * repository, and installs or uninstalls their items for a product. ImportPackage reads and checks
 * the manifest, copies the archive to the repository as "<NameNeutral>_<Version>.package",
 * publishes any Html license pages, and records the package in the database. Installing looks up
 * that record, extracts the stored archive into a temp folder and passes the first component's
 * items to the ICdsPackageInstaller. Uninstalling skips extraction and works from the database
 * records. The install and uninstall entry points report failure as false rather than throwing,
 * except for the batch uninstall.
 */
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Component;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Engine.Extractor;
using JaldeMex.Installer.Engine.VersionAndProduct;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Manifest.PackageCompatibilty;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Engine.Properties;
using JaldeMex.Installer.Compression.Zip;
using Environment = System.Environment;

namespace JaldeMex.Installer.Engine.CDSPackage
{
    public class CdsPackageHandler : IDisposable
    {
        private readonly IDatabaseService _databaseService;
        private readonly IVersionHandler _versionHandler;
        private readonly ICdsPackageInstaller _cdsPackageInstaller;

        /// <summary>
        /// The basicComponentHandler argument is not kept; only the database, version handler and
        /// package installer are stored for later calls.
        /// </summary>
        public CdsPackageHandler(IDatabaseService databaseService, IVersionHandler versionHandler, IBasicComponentHandler basicComponentHandler, ICdsPackageInstaller cdsPackageInstaller)
        {
            _databaseService = databaseService;
            _versionHandler = versionHandler;
            _cdsPackageInstaller = cdsPackageInstaller;
        }

        public bool IsCdsPackageForProductImported(string cdsPackageLabel, string productLabel)
        {
            return _databaseService.IsCdsPackageForProductImported(cdsPackageLabel, productLabel);
        }

        public bool IsCdsPackageForProductInstalled(string cdsPackageLabel, string productLabel)
        {
            return _databaseService.IsCdsPackageForProductInstalled(cdsPackageLabel, productLabel);
        }
        public CDSPackageManifest GetCdsPackageManifest(string cdsPackageLabel, string productLabel)
        {
            return _databaseService.GetCdsPackage(cdsPackageLabel, productLabel);
        }

        public List<CDSPackageManifest> GetAllCdsPackagesForProduct(string productLabel)
        {
            return _databaseService.GetAllCdsPackagesForProduct(productLabel);
        }

        /// <summary>
        /// Returns the manifest newly stored for the product. It throws if the file is missing, the
        /// manifest cannot be read, the package does not fit the product, or the package is already
        /// imported for this product.
        /// </summary>
        public CDSPackageManifest ImportPackage(string packagePath, string productName, Version productVersion, string productLabel)
        {
            var packageFileInfo = new FileInfo(packagePath);

            if (!packageFileInfo.Exists)
                throw new FileNotFoundException(Resources.SpecifiedCoDeSysPackageDoesNotExists + packageFileInfo.FullName);

            var package = ReadPackageManifest(packageFileInfo);
            CheckPackageCompatibilityWithProduct(productName, productVersion, productLabel, package);

            // The label joins the manifest's neutral name and version with an underscore, e.g.
            // "Foo" and "1.2.0" give "Foo_1.2.0", which is also the repository file name stem.
            var packageLabel = string.Join("_", package.General.NameNeutral, package.General.Version);

            var packageFileName = Path.Combine(SpecialFolders.CDSPackageRepositoryPath.FullName, packageLabel + ".package");
            // A label already recorded for this product falls through to the exception at the end,
            // so a package cannot be imported twice for the same product.
            if (!_databaseService.IsCdsPackageForProductImported(packageLabel, productLabel))
            {
                // A repository file with no database record is left over from an earlier attempt,
                // so it is removed before the fresh copy.
                if (File.Exists(packageFileName))
                    File.Delete(packageFileName);

                package.Validate();

                // The uncompressed size is measured on the source archive before copying. The
                // repository folder is created first so CopyTo has a target.
                var coDeSysPackageManifest = new CDSPackageManifest(package, ZipHandler.GetUncompressedSize(packageFileInfo.FullName), packageLabel);
                SpecialFolders.CDSPackageRepositoryPath.Create();
                packageFileInfo.CopyTo(packageFileName, true);

                // Only the temp path is computed and any old folder there cleared; the EULA step
                // then extracts into it.
                SetUpTemporaryDirectory(packageFileInfo, out var temporaryPath, out var temporaryDirectory);

                // The database record is added last, so a failure while copying or publishing the
                // EULA leaves the package unrecorded and a later import can retry.
                CheckReleaseInformationAndEula(packagePath, packageLabel, temporaryPath, temporaryDirectory);
                _databaseService.AddCdsPackage(coDeSysPackageManifest, productLabel);

                return coDeSysPackageManifest;
            }

            throw new Exception(Resources.CoDeSysPackageNotImportedOrSourcePathNotValid + Resources.Package +
                                package.General.NameNeutral + " " + package.General.Version + Resources.Path +
                                packageFileName);
        }

        /// <summary>
        /// Only the database record is removed here; a package that is not recorded for the product
        /// is ignored.
        /// </summary>
        public void RemovePackage(string cdsPackageLabel, string productLabel)
        {
            if (_databaseService.IsCdsPackageForProductImported(cdsPackageLabel, productLabel))
            {
                _databaseService.RemoveCdsPackage(cdsPackageLabel, productLabel);
            }
        }

        /// <summary>
        /// The temp path is "&lt;all-users temp&gt;/&lt;package file name&gt;", e.g. "Foo.package"
        /// becomes a folder of that name. Delete errors are swallowed, so a locked leftover folder
        /// does not stop the import.
        /// </summary>
        internal void SetUpTemporaryDirectory(FileInfo packageFileInfo, out string temporaryPath,
            out DirectoryInfo temporaryDirectory)
        {
            temporaryPath = Path.Combine(SpecialFolders.TempPathAllUsers.FullName, packageFileInfo.Name);
            temporaryDirectory = new DirectoryInfo(temporaryPath);

            try
            {
                temporaryDirectory.SafeDelete(true);
            }
            catch
            {
                //Discard delete exceptions
            }
        }

        /// <summary>
        /// The manifest is read with the system default encoding. Any failure, whether the entry is
        /// missing or the text is invalid, is rethrown as an "incompatible package" exception
        /// carrying the file name and the original as inner exception.
        /// </summary>
        internal Package ReadPackageManifest(FileInfo packageFileInfo)
        {
            try
            {
                var manifestInfo = ZipHandler.GetSingleFile(packageFileInfo, "package.manifest", System.Text.Encoding.Default);
                return Package.ReadManifestFromString(manifestInfo);
            }
            catch (Exception e)
            {
                throw new Exception(Resources.CoDeSysPackageIsNotCompatible + packageFileInfo.Name, e);
            }
        }

        internal void CheckPackageCompatibilityWithProduct(string productName, Version productVersion, string productLabel, Package package)
        {
            // When no installed version has this label, the null-conditional passes null rules to
            // PackageCompatibility, and its verdict decides the outcome.
            var productConfiguration = _versionHandler.InstalledVersions.Find(p => p.Label == productLabel);
            var packageCompatibility = new PackageCompatibility(productConfiguration?.CodesysPackages);
            if (!packageCompatibility.IsPackageCompatible(package, productName, productVersion))
                throw new Exception(Resources.CoDeSysPackageIsNotCompatible + package.General.NameNeutral + " " + package.General.Version);
        }

        /// <summary>
        /// Only archives with entries under "Html/" do anything; others return without touching the
        /// EULA or temp folders.
        /// </summary>
        internal void CheckReleaseInformationAndEula(string packagePath, string packageLabel, string temporaryPath,
            DirectoryInfo temporaryDirectory)
        {
            using (var zipForEula = ZipFile.Read(packagePath))
            {
                var result = zipForEula.SelectEntries("Html/*");
                if (result.Count > 0)
                {
                    // The target is "<release documentation>/<package label>/EULA". Any old
                    // content is deleted so pages from an earlier import of the same label do not
                    // linger.
                    var destinationFolderInfo = new DirectoryInfo(Path.Combine(SpecialFolders.ReleaseDocumentationCDSPackagePath.FullName, packageLabel, "EULA"));
                    if (destinationFolderInfo.Exists)
                    {
                        try
                        {
                            destinationFolderInfo.SafeDelete(true);
                        }
                        catch
                        {
                            //Discard delete exceptions
                        }
                        // DirectoryInfo caches its state, so it is refreshed after the delete
                        // before Create is called.
                        destinationFolderInfo.Refresh();
                    }

                    destinationFolderInfo.Create();


                    // Extraction keeps the "Html" prefix, so files land under
                    // "<temporaryPath>/Html".
                    zipForEula.ExtractSelectedEntries("Html/*", null, temporaryPath);

                    var htmlFilesPath = Path.Combine(temporaryPath, "Html");

                    //Copy files from package Html folder
                    var directoryArray = Directory.GetDirectories(htmlFilesPath, "*", SearchOption.AllDirectories);
                    // Each path is mapped by swapping the temp Html prefix for the EULA folder,
                    // e.g. "<temp>/Html/img/a.png" becomes "<EULA>/img/a.png". Directories are
                    // created first so the file copies below have existing targets.
                    foreach (var dir in directoryArray)
                        Directory.CreateDirectory(dir.Replace(htmlFilesPath, destinationFolderInfo.FullName));

                    var fileArray = Directory.GetFiles(htmlFilesPath, "*.*", SearchOption.AllDirectories);
                    foreach (var file in fileArray)
                    {
                        File.Copy(file, file.Replace(htmlFilesPath, destinationFolderInfo.FullName), true);
                        // The attribute reset applies to the extracted temp file, not the copy, so
                        // the temp folder delete below is not blocked by read-only files.
                        File.SetAttributes(file, FileAttributes.Normal);
                    }

                    try
                    {
                        temporaryDirectory.SafeDelete(true);
                    }
                    catch
                    {
                        //Discard delete exceptions
                    }
                }
            }
        }

        /// <summary>
        /// A missing record and extraction failures throw. Anything thrown after extraction, from
        /// the installer or from building the target configuration, is turned into false.
        /// </summary>
        public bool InstallPackage(string cdsPackageLabel, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes)
        {
            var package = GetCdsPackageManifest(cdsPackageLabel, productLabel);
            if (package == null)
                throw new ComponentServiceException($"{cdsPackageLabel} could not be found.");

            var pathToCdsPackageForProduct = ExtractCdsPackageFromPackageRepositoryToTempDirectory(package.PackageLabel);

            try
            {
                // The installer needs the selected product configuration before installing,
                // because it may have to start the repository service with it.
                _cdsPackageInstaller.StartupCdsPackageHandler(_versionHandler.SelectedVersion);

                var targetConfiguration = new RepositoryService.Client.TargetConfiguration(productName, productVersion, supportedLanguageCodes)
                {
                    CustomInstallationFolderName = GetCustomInstallationFolderName(_versionHandler.InstalledVersions.Find(p => p.Name == productName && p.Version == productVersion.ToString()))
                };
                // Only the items of the manifest's first component are installed.
                _cdsPackageInstaller.InstallInstallationItems(pathToCdsPackageForProduct, package.Manifest.Components.First().Items, targetConfiguration, package.PackageLabel, productLabel, package.Manifest, _databaseService);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        public bool InstallPackageForSelectedProduct(string cdsPackageLabel, InstallerProductConfiguration productConfiguration)
        {
            return InstallPackage(cdsPackageLabel, productConfiguration.Name, new Version(productConfiguration.Version), productConfiguration.Label, productConfiguration.AvailableLanguages.Keys.ToList());
        }

        /// <summary>
        /// No archive is extracted here. Any exception inside the try, including one from the
        /// installer, yields false.
        /// </summary>
        public bool UninstallPackage(string packageLabel, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes)
        {
            var package = _databaseService.GetCdsPackage(packageLabel, productLabel);
            try
            {
                _cdsPackageInstaller.StartupCdsPackageHandler(_versionHandler.SelectedVersion);
                var targetConfiguration = new RepositoryService.Client.TargetConfiguration(productName, productVersion, supportedLanguageCodes)
                {
                    CustomInstallationFolderName = GetCustomInstallationFolderName(_versionHandler.InstalledVersions.Find(p => p.Name == productName && p.Version == productVersion.ToString()))
                };

                _cdsPackageInstaller.UnInstallInstallationItems(package.Manifest.Components.First().Items, targetConfiguration, package.PackageLabel, productLabel, package.Manifest, _databaseService);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every package is attempted even after a failure; the failed labels are then reported
        /// together in one exception, e.g. "A, B could not be uninstalled.".
        /// </summary>
        public void UninstallPackagesFromSelectedProduct(IReadOnlyCollection<string> cdsPackagesToUninstall, InstallerProductConfiguration productConfiguration)
        {
            var failedPackages = new List<string>();
            foreach (var package in cdsPackagesToUninstall)
            {
                if (!UninstallPackage(package, productConfiguration.Name, new Version(productConfiguration.Version), productConfiguration.Label, productConfiguration.AvailableLanguages.Keys.ToList()))
                    failedPackages.Add(package);
            }

            if (failedPackages.Count > 0)
                throw new ComponentServiceException($"{string.Join(", ", failedPackages)} could not be uninstalled.");
        }

        private string GetCustomInstallationFolderName(InstallerProductConfiguration productConfiguration)
        {
            // Takes the text before the first '/', e.g. "Main/Edition" gives "Main"; a
            // specification without '/' is used whole.
            return productConfiguration.ProductSpecification.Split('/')[0];
        }

        /// <summary>
        /// Import errors propagate as exceptions; install problems after extraction come back as
        /// false.
        /// </summary>
        public bool ImportAndInstallPackage(string packagePath, string productName, Version productVersion, string productLabel, List<string> supportedLanguageCodes)
        {
            var package = ImportPackage(packagePath, productName, productVersion, productLabel);
            return InstallPackage(package.PackageLabel, productName, productVersion, productLabel, supportedLanguageCodes);
        }

        public string ExtractCdsPackageFromPackageRepositoryToTempDirectory(string cdsPackageLabel)
        {
            var pathToCdsPackage = Path.Combine(SpecialFolders.CDSPackageRepositoryPath.FullName, cdsPackageLabel + ".package");
            // The folder is named after the stored file, e.g. "<all-users
            // temp>/Foo_1.2.0.package". It is cleared first, ignoring delete errors, so files from
            // an earlier extraction are not mixed in.
            var extractionPath = Path.Combine(SpecialFolders.TempPathAllUsers.FullName, new FileInfo(pathToCdsPackage).Name);

            var directoryInfo = new DirectoryInfo(extractionPath);
            try
            {
                directoryInfo.SafeDelete(true);
            }
            catch
            {
                //Discard delete exceptions
            }

            using (var zip = ZipFile.Read(pathToCdsPackage))
            {
                zip.SelectEntries("*"); // Important so that we have all files in $Host
                zip.ExtractSelectedEntries("*", null, extractionPath);
            }

            return extractionPath;
        }

        /// <summary>
        /// Disposing the handler also disposes the package installer it was given.
        /// </summary>
        public void Dispose()
        {
            _cdsPackageInstaller.Dispose();
        }
    }
}
