using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Cli.Tests
{
    /// <summary>
    /// Version 1.0 of the sample installed by Install-Product from the catalogue folder, uninstalled at the end.
    /// </summary>
    public sealed class InstalledSample : IDisposable
    {
        /// <summary>
        /// Created by the field initializer, so the server and its catalogue folder exist before
        /// the constructor's install command runs.
        /// </summary>
        public readonly DownloadServerStandIn Server = new DownloadServerStandIn();

        public InstalledSample()
        {
            Run("Install-Product", "--productId", "SampleSuite", "--productVersion", "1.0.0.0", "--source", ProductList);
        }

        /// <summary>
        /// Catalogue file passed as --source, so the install reads the product list from the
        /// server's folder.
        /// </summary>
        public string ProductList => Path.Combine(Server.CatalogueFolder, "ProductList.sepl");

        /// <summary>
        /// The package inside the catalogue folder that the import tests pass as --cdsPackagePath.
        /// </summary>
        public string Package => Path.Combine(Server.CatalogueFolder, "SampleSuite", "CDSPackages", "SampleCdsPackage.package");

        /// <summary>
        /// Runs a command; each run has its own Facade, so the repository service one started is ended after it.
        /// </summary>
        public static (string Output, int? ExitCode) Run(params string[] args)
        {
            // The finally makes Stop run even when CliTests.Run lets an exception through, so the
            // next command never finds a repository service left over from this one.
            try
            {
                return CliTests.Run(args);
            }
            finally
            {
                RepositoryServiceStandIn.Stop();
            }
        }

        public void Dispose()
        {
            // Removes shared components too, and the next line deletes the shared settings folder
            // where CDS libraries are installed, so the class leaves none of its installs behind.
            Run("UnInstall-Product", "--productId", "SampleSuite", "--productVersion", "1.0.0.0", "--removeSharedComponents", "true");
            SpecialFolders.getProductSharedSettingsPath("Sample Suite").Delete(true);
            // Disposed last, because the uninstall above may still need the server's folders.
            Server.Dispose();
        }
    }

    /// <summary>
    /// Offline media, CDS packages, offer code removal and log collection, through Program.Main with the real Facade.
    /// </summary>
    public class CliMediumAndCdsPackageTests : IClassFixture<InstalledSample>
    {
        /// <summary>
        /// Appended after a command and its own options by WithProduct.
        /// </summary>
        private static readonly string[] Product = { "--productId", "SampleSuite", "--productVersion", "1.0.0.0" };
        private readonly InstalledSample _sample;

        public CliMediumAndCdsPackageTests(InstalledSample sample)
        {
            _sample = sample;
        }

        private static (string Output, int? ExitCode) Run(params string[] args) => InstalledSample.Run(args);

        /// <summary>
        /// The command name must come first, so the product options go at the end. For example,
        /// WithProduct("Remove-CDSPackage", "--cdsPackageLabel", "X") gives the command, its label
        /// option, and then the four product arguments.
        /// </summary>
        private static string[] WithProduct(params string[] args) => args.Concat(Product).ToArray();

        /// <summary>
        /// Returns only the printed table; the exit code is dropped because callers only search the
        /// text.
        /// </summary>
        private string ListCdsPackages() => Run(WithProduct("Get-AvailableCDSPackages")).Output;

        /// <summary>
        /// Directory.Exists is checked first because GetFiles throws on a missing folder. All
        /// subfolders are searched because the test does not fix where inside the shared settings
        /// folder the library lands.
        /// </summary>
        private static bool IsInstalled(string folder, string file) =>
            Directory.Exists(folder) && Directory.GetFiles(folder, file, SearchOption.AllDirectories).Any();

        [Fact]
        public void CreatesAnOfflineMediumThatInstallProductInstallsFrom()
        {
            var medium = Path.Combine(_sample.Server.Folder, "medium");
            var create = Run("CreateOfflineMedium", "--productId", "SampleSuite", "--productVersion", "2.0.0.0", "--destinationPath", medium);
            Assert.Null(create.ExitCode);
            Assert.Contains(Properties.Resources.OfflineMediumCreationCompleted, create.Output);

            var install = Run("Install-Product", "--productId", "SampleSuite", "--productVersion", "2.0.0.0", "--source", Path.Combine(medium, "ProductList.sepl"));
            Assert.Null(install.ExitCode);
            Assert.Contains(Properties.Resources.InstalllationCompleted, install.Output);
            // One or more spaces separate name, id, version and build, matching the columns of the
            // Get-InstalledProductList table.
            Assert.Matches(@"Sample Suite +SampleSuite +2\.0\.0\.0 +2024\.6\.3\.2", Run("Get-InstalledProductList").Output);
            Run("UnInstall-Product", "--productId", "SampleSuite", "--productVersion", "2.0.0.0");
        }

        [Fact]
        public void ImportsACdsPackageIntoAnInstalledVersionListsItAndRemovesIt()
        {
            var import = Run(WithProduct("Import-CDSPackage", "--cdsPackagePath", _sample.Package));
            Assert.Null(import.ExitCode);
            Assert.Contains(Properties.Resources.CDSPackageImportCompleted, import.Output);
            // The label in the last column is the package name and version joined by an
            // underscore; later commands refer to the package by this label.
            Assert.Matches(@"SampleCdsPackage +1\.0\.0\.0 +SampleCdsPackage_1\.0\.0\.0", ListCdsPackages());

            var remove = Run(WithProduct("Remove-CDSPackage", "--cdsPackageLabel", "SampleCdsPackage_1.0.0.0"));
            Assert.Null(remove.ExitCode);
            Assert.Contains(Properties.Resources.CDSPackageRemoveCompleted, remove.Output);
            Assert.DoesNotContain("SampleCdsPackage_1.0.0.0", ListCdsPackages());
        }

        [Fact]
        public void InstallsAndUninstallsAnImportedCdsPackage()
        {
            // Installed CDS libraries are looked for under the product's shared settings folder.
            var library = SpecialFolders.getProductSharedSettingsPath("Sample Suite").FullName;
            Run(WithProduct("Import-CDSPackage", "--cdsPackagePath", _sample.Package));
            var install = Run(WithProduct("Install-CDSPackage", "--cdsPackageLabel", "SampleCdsPackage_1.0.0.0"));
            Assert.Null(install.ExitCode);
            Assert.Contains(Properties.Resources.CDSPackageInstallationCompleted, install.Output);
            Assert.True(IsInstalled(library, "SampleCdsLibrary.library"));

            var uninstall = Run(WithProduct("UnInstall-CDSPackage", "--cdsPackageLabel", "SampleCdsPackage_1.0.0.0"));
            Assert.Null(uninstall.ExitCode);
            Assert.Contains(Properties.Resources.CDSPackageUnInstallationCompleted, uninstall.Output);
            Assert.False(IsInstalled(library, "SampleCdsLibrary.library"));
            // Removes the import after the uninstall, restoring the state the test started from;
            // the result is not checked.
            Run(WithProduct("Remove-CDSPackage", "--cdsPackageLabel", "SampleCdsPackage_1.0.0.0"));
        }

        [Fact]
        public void ImportsAndInstallsACdsPackageAtOnce()
        {
            var run = Run(WithProduct("ImportAndInstall-CDSPackage", "--cdsPackagePath", _sample.Package));
            Assert.Null(run.ExitCode);
            Assert.Contains(Properties.Resources.CDSPackageInstallationCompleted, run.Output);
            Assert.True(IsInstalled(SpecialFolders.getProductSharedSettingsPath("Sample Suite").FullName, "SampleCdsLibrary.library"));
            // Cleanup runs in reverse order: uninstall first, then remove the imported package.
            Run(WithProduct("UnInstall-CDSPackage", "--cdsPackageLabel", "SampleCdsPackage_1.0.0.0"));
            Run(WithProduct("Remove-CDSPackage", "--cdsPackageLabel", "SampleCdsPackage_1.0.0.0"));
        }

        [Fact]
        public void RemovingALocalOfferCodeIsRefused()
        {
            // Refusal means exit code -1 together with the NotValidLoc message.
            var run = Run("Remove-LocalOfferCode", "--code", "QAZ2WSX3EDC4RFV5TGB6YHN7UJ");
            Assert.Equal(-1, run.ExitCode);
            Assert.Contains(Properties.Resources.NotValidLoc, run.Output);
        }

        [Fact]
        public void CollectsTheLogFilesIntoAZip()
        {
            var zip = Path.Combine(_sample.Server.Folder, "logs.zip");
            var run = Run("Collect-LogFiles", "--zipFilePath", zip);
            Assert.Null(run.ExitCode);
            Assert.Contains(Properties.Resources.CollectLogFilesCompleted, run.Output);
            // entry.Name is the file name without its folder, so the log is found wherever it sits
            // inside the archive.
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Contains(archive.Entries, entry => entry.Name == "JaldeMexSoftwareInstaller.log");
            }
        }
    }
}
