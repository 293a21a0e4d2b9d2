/*
 * InstalledVersion is a class fixture that installs version 1.0 of the sample suite once, from the
 * fixture server's catalogue folder, in a single Facade. CdsPackageTests reuses that Facade for
 * every test. Setup must run in a fixed order: stop any running repository service, set the
 * source, select the version, store it in the database, set the languages and install. Dispose
 * runs the teardown the other way round: uninstall, dispose the Facade, stop the service again,
 * delete the product's shared settings folder and dispose the server. Each test's Dispose removes
 * every CDS package imported for the selected product. The next test therefore starts with none,
 * which A_cds_package_is_imported_once relies on with Assert.Single and the refusal theory with
 * Assert.Empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Engine.Tests
{
    /// <summary>
    /// Version 1.0 of the sample installed from the catalogue folder, in one Facade as a program run holds it (the
    /// repository service it starts serves that Facade); uninstalled at the end.
    /// </summary>
    public sealed class InstalledVersion : IDisposable
    {
        public const string Label = "SampleSuite_1.0.0.0_2024.1.15.1";
        /// <summary>
        /// This fixture creates its own server instance rather than sharing the class fixture that
        /// other test classes use.
        /// </summary>
        public readonly DownloadServerStandIn Server = new DownloadServerStandIn();
        public readonly Facade.Facade Facade = new Facade.Facade();

        public InstalledVersion()
        {
            // Stopping the repository service first means the installation below starts its own,
            // serving this Facade.
            RepositoryServiceStandIn.Stop();
            Facade.SetSelectedSource(Server.ProductList);
            Facade.SetSelectedVersion(Label);
            // The product info is inserted before installing, then the install languages are
            // limited to English.
            Facade.InsertProductInfoIntoDb(Label);
            Facade.UpdateInstallLanguageList(new List<string> { "en" });
            Facade.InstallFullProduct();
        }

        /// <summary>
        /// The unmodified package that the tests import or copy and edit.
        /// </summary>
        public string Package => Path.Combine(Server.CatalogueFolder, "SampleSuite", "CDSPackages", "SampleCdsPackage.package");

        public void Dispose()
        {
            Facade.UninstallProduct(Label, true);
            Facade.Dispose();
            RepositoryServiceStandIn.Stop();
            // The product's shared settings folder is deleted so that a later run starts without
            // settings left by this installation.
            SpecialFolders.getProductSharedSettingsPath("Sample Suite").Delete(true);
            Server.Dispose();
        }
    }

    /// <summary>
    /// The rules of importing a CDS package into an installed product version, through the Facade: imported once, refused when
    /// the version does not support it; the command-line tests import, install, uninstall and remove it
    /// </summary>
    public class CdsPackageTests : IClassFixture<InstalledVersion>, IDisposable
    {
        private const string PackageLabel = "SampleCdsPackage_1.0.0.0";
        private readonly InstalledVersion _version;
        private readonly Facade.Facade _facade;
        private readonly Version _productVersion = new Version(1, 0, 0, 0);

        public CdsPackageTests(InstalledVersion version)
        {
            _version = version;
            _facade = version.Facade;
            // Every test selects the installed version again, because the Facade is shared across
            // tests.
            _facade.SetSelectedVersion(InstalledVersion.Label);
        }

        [Fact]
        public void A_cds_package_is_imported_once()
        {
            _facade.ImportCdsPackage(_version.Package, "Sample Suite", _productVersion, InstalledVersion.Label);
            // A second import of the same package must throw, and the product still lists only one
            // package.
            Assert.ThrowsAny<Exception>(() => _facade.ImportCdsPackage(_version.Package, "Sample Suite", _productVersion, InstalledVersion.Label));
            Assert.Single(_facade.GetCdsPackagesForSelectedProduct());
        }

        [Theory]
        [InlineData("<Version>1.0.0.0</Version>", "<Version>2.0.0.0</Version>")]
        [InlineData("{6D2F1C9A-0B7E-4C1D-9A55-3F0E2B7C8D11}", "{6D2F1C9A-0B7E-4C1D-9A55-3F0E2B7C8D12}")]
        [InlineData("<Components>", "<Nothing/><Components>")]
        public void A_cds_package_that_the_version_does_not_support_is_refused(string text, string replacement)
        {
            // The edits go into a uniquely named temporary copy, so the package shared with the
            // other tests stays unchanged.
            var package = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".package");
            File.Copy(_version.Package, package);
            try
            {
                using (var zip = ZipFile.Open(package, ZipArchiveMode.Update))
                {
                    var entry = zip.GetEntry("package.manifest");
                    string manifest;
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        manifest = reader.ReadToEnd();
                    }
                    // The entry is read, deleted and created again with the new text, so the whole
                    // manifest is replaced rather than written over the old bytes.
                    entry.Delete();
                    using (var writer = new StreamWriter(zip.CreateEntry("package.manifest").Open()))
                    {
                        writer.Write(manifest.Replace(text, replacement));
                    }
                }
                Assert.ThrowsAny<Exception>(() => _facade.ImportCdsPackage(package, "Sample Suite", _productVersion, InstalledVersion.Label));
                // The refused import leaves no package registered for the product.
                Assert.Empty(_facade.GetCdsPackagesForSelectedProduct());
            }
            finally
            {
                File.Delete(package);
            }
        }

        public void Dispose()
        {
            // Removes each package that a test imported, so every test starts with an empty
            // package list.
            foreach (var package in _facade.GetCdsPackagesForSelectedProduct())
            {
                _facade.RemoveCdsPackage(package.Label, InstalledVersion.Label);
            }
        }
    }
}
