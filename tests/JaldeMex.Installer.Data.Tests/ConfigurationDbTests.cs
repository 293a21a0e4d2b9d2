/*
 * Tests for ConfigurationDb that write through its public calls and read the results back. Each
 * test gets its own throwaway folder holding the SQLite file and the MSI store that the store
 * environment variable points to. Product and component manifests are built from inline XML, and
 * each test asserts on what the database returns. Together the tests cover products and their
 * components, upgrading an older table layout, MSI installs found outside the installer, pending
 * actions, local offer codes and per-product CDS packages.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Utilities;
using Xunit;

namespace JaldeMex.Installer.Data.Tests
{
    /// <summary>
    /// The installer database (ConfigurationDb) in a temporary file, with the Windows Installer stand-in's store in the same folder
    /// </summary>
    public class ConfigurationDbTests : IDisposable
    {
        /// <summary>
        /// Label in the form Name_Version_Build; components and CDS packages are filed under it,
        /// and helpers and assertions reuse it so all rows link to the same product.
        /// </summary>
        private const string ProductLabel = "MachineExpert_2.1.0.0_21.3.4.5";
        /// <summary>
        /// Product list XML saved with the product; the test expects its Name to become the product
        /// name and each Language's InstallerParameter to be keyed by its Tag.
        /// </summary>
        private const string ProductList =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ProductList><Product id=\"MachineExpert\">" +
            "<Name lang=\"en\">Machine Expert</Name><DisplayName lang=\"en\">EcoStruxure Machine Expert</DisplayName>" +
            "<Description lang=\"en\">Automation software</Description>" +
            "<SupportedLanguages><Language Tag=\"en\" InstallerParameter=\"1033\" /><Language Tag=\"de\" InstallerParameter=\"1031\" /></SupportedLanguages>" +
            "</Product></ProductList>";

        /// <summary>
        /// A GUID in the name gives each test instance its own folder, so tests never share a
        /// database or MSI store.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "configuration-db-tests-" + Guid.NewGuid().ToString("N"));
        private readonly ConfigurationDb _db;

        public ConfigurationDbTests()
        {
            // The folder must exist before the database and the store are placed in it.
            Directory.CreateDirectory(_folder);
            // The MSI store is set under the temp folder, so MSI installs made through the store
            // during a test stay in that folder.
            System.Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", Path.Combine(_folder, "products"));
            _db = new ConfigurationDb(Path.Combine(_folder, "db"), "Configuration.db");
        }

        public void Dispose()
        {
            // The database is disposed before the folder is deleted, so the SQLite file is no
            // longer held open when the delete runs.
            _db.Dispose();
            // Clearing the variable keeps this test's store path from reaching tests that run
            // later in the same process.
            System.Environment.SetEnvironmentVariable("JALDEMEX_MSI_STORE", null);
            Directory.Delete(_folder, true);
        }

        private static ComponentInfo Component(string name, string version, string build, string installMode = "Unlimited", string minVersion = "2.0.0.0")
        {
            var label = name + "_" + version + "_" + build;
            return ComponentInfo.ReadManifestFromString(
                "<SecoPackage REV=\"4\"><Name>" + name + "</Name><Vendor>JaldeMex</Vendor><Version>" + version + "</Version><Build>" + build + "</Build>" +
                "<Description>" + name + " component</Description><InstallMode>" + installMode + "</InstallMode>" +
                "<Requirements><Requires type=\"all\"><Product Name=\"Machine Expert\" MinVersion=\"" + minVersion + "\" MaxVersion=\"2.9.0.0\" /></Requires></Requirements>" +
                "<UpgradeCode>{AAAA0000-2222-4A5B-9C0D-0123456789AB}</UpgradeCode>" +
                "<SecoFile file=\"" + label + ".seco\" size=\"2048\" sha256=\"AB12\" /></SecoPackage>");
        }

        private static InstallerProductConfiguration Product() => new InstallerProductConfiguration
        {
            Id = "MachineExpert", Label = ProductLabel, Version = "2.1.0.0", Build = "21.3.4.5", State = "Released",
            InstallationPath = "/opt/JaldeMex/MachineExpert", ComponentsRequiredProductName = string.Empty
        };

        /// <summary>
        /// The product is stored first because each component is added under its label.
        /// </summary>
        private void AddProduct(params ComponentInfo[] components)
        {
            _db.AddProductInfoToDb(Product(), ProductList);
            foreach (var component in components)
            {
                _db.AddComponent(ProductLabel, component);
            }
        }

        [Fact]
        public void StoredProductAndComponentsAreReadBack()
        {
            // Later requires the product from 2.1.1.0 on, after the product's 2.1.0.0
            AddProduct(Component("LogicBuilder", "5.0.0.0", "12.4.5.8", "MSI_MajorUpgrade"), Component("Vijeo", "5.2.0.0", "98.1.5.3"),
                Component("Later", "1.0.0.0", "1.1.1.1", minVersion: "2.1.1.0"));
            // Marks the product installed; the test later expects IsInstalled to be true.
            _db.UpdateProductStatus(ProductLabel, true);

            var product = _db.GetAvailableProducts().Single();

            Assert.Equal("MachineExpert", product.Id);
            Assert.Equal("Machine Expert", product.Name);
            Assert.Equal("2.1.0.0", product.Version);
            Assert.Equal("21.3.4.5", product.Build);
            // The expected folder keeps only the major and minor parts of version 2.1.0.0.
            Assert.Equal("V2.1", product.CustomInstallFolder);
            Assert.True(product.IsInstalled);
            Assert.Equal("1031", product.AvailableLanguages["de"]);
            // Labels are sorted before comparing, so the test does not depend on the order the
            // database returns.
            Assert.Equal(new[] { "LogicBuilder_5.0.0.0_12.4.5.8", "Vijeo_5.2.0.0_98.1.5.3" }, product.Components.Select(c => c.Label).OrderBy(l => l));
            var logicBuilder = product.Components.Single(c => c.Name == "LogicBuilder");
            Assert.Equal("5.0.0.0", logicBuilder.Version);
            Assert.Equal("12.4.5.8", logicBuilder.Build);
            Assert.Equal("LogicBuilder component", logicBuilder.Description);
            Assert.Equal(2048, logicBuilder.UncompressedSize);
            Assert.False(logicBuilder.IsAddOn);

            // Specification files are inserted only after the product exists, and reading them
            // back must give a non-empty result.
            _db.InsertProductSpecificationFiles(ProductLabel);
            Assert.NotEmpty(_db.GetProductSpecificationFilesData(ProductLabel));
        }

        [Fact]
        public void DatabaseOfAnEarlierInstallerGetsBothProductColumnsItLacks()
        {
            // an earlier installer's Products table, without InstallationPath and ComponentsRequiredProductName
            var folder = Path.Combine(_folder, "earlier");
            Directory.CreateDirectory(folder);
            // Creates the older table directly with SQLite before ConfigurationDb opens the file,
            // so the database has to work with a layout it did not create.
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(folder, "Configuration.db") + ";Version = 3"))
            using (var command = new SQLiteCommand("CREATE TABLE [Products] ([Label] text NOT NULL, [Name] text NOT NULL, [State] text NOT NULL, " +
                "[Major] integer NOT NULL, [Minor] integer NOT NULL, [ServicePack] integer NOT NULL, [Patch] integer NOT NULL, [Year] integer NOT NULL, " +
                "[Month] integer NOT NULL, [Day] integer NOT NULL, [BuildOfDay] integer NOT NULL, [SecoPath] text NOT NULL, " +
                "[InstallConfigurations] text NOT NULL, [InstalledLanguages] text NOT NULL, [IsInstalled] integer NOT NULL, PRIMARY KEY ([Label]))", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }

            using (var db = new ConfigurationDb(folder, "Configuration.db"))
            {
                // Storing a product with InstallationPath succeeds only if the missing columns
                // have been added.
                db.AddProductInfoToDb(Product(), ProductList);

                // Reading the path back shows the added column holds data and is not just
                // accepted.
                Assert.Equal("/opt/JaldeMex/MachineExpert", db.GetAvailableProducts().Single().InstallationPath);
            }
        }

        [Fact]
        public void MsiOfSameUpgradeCodeInstalledOutsideIsListedAsExternalComponent()
        {
            // Package file of ProductKey=value lines that InstallMsi reads; its UpgradeCode is the
            // same as the one in the component manifest.
            var package = Path.Combine(_folder, "LogicBuilder.msi");
            File.WriteAllText(package, "ProductCode={6F1C2A34-1111-4A5B-9C0D-0123456789AB}\nUpgradeCode={AAAA0000-2222-4A5B-9C0D-0123456789AB}\n" +
                                       "ProductName=LogicBuilder\nProductVersion=4.3.1.0\nPackageCode={BBBB0000-3333-4A5B-9C0D-0123456789AB}\n");
            // The install happens before the product is added, so the outside install is already
            // present when the components are stored.
            Assert.Equal(WindowsApi.WindowsApi.Msi.MsiError.MsiErrorSuccess, new WindowsApi.MsiHandler().InstallMsi(package, "INSTALLDIR=\"" + Path.Combine(_folder, "lb") + "\"", null));
            AddProduct(Component("LogicBuilder", "5.0.0.0", "12.4.5.8", "MSI_MajorUpgrade"));

            var external = _db.GetAvailableProducts().Single().Components.Single(c => c.IsExternalComponent);

            Assert.Equal("LogicBuilder_external_component_4.3.1.0", external.Label);
            Assert.Equal("{6F1C2A34-1111-4A5B-9C0D-0123456789AB}", external.ProductCode);
            Assert.Equal("{BBBB0000-3333-4A5B-9C0D-0123456789AB}", external.PackageCode);
        }

        [Fact]
        public void PendingActionsAreRecordedDeletedAndCleared()
        {
            var logicBuilder = Component("LogicBuilder", "5.0.0.0", "12.4.5.8");
            var vijeo = Component("Vijeo", "5.2.0.0", "98.1.5.3");
            // Pending actions can be recorded without the product being stored first.
            _db.AddPendingAction(ProductLabel, logicBuilder, "/media/offline", InstallerAction.Install);
            _db.AddPendingAction(ProductLabel, vijeo, "/media/offline", InstallerAction.Uninstall);

            // Single on a filter ignores the order in which pending actions are returned.
            var action = _db.GetPendingActions().Single(a => a.SecoLabel == logicBuilder.Label);
            Assert.Equal("MachineExpert", action.ProductName);
            Assert.Equal("LogicBuilder", action.SecoName);
            Assert.Equal("/media/offline", action.SourcePath);
            Assert.Equal(InstallerAction.Install, (InstallerAction)Enum.Parse(typeof(InstallerAction), action.Action));

            // Deletes by label and action together, and the test expects only that one row to go.
            _db.DeletePendingAction(logicBuilder.Label, InstallerAction.Install);
            Assert.Equal(vijeo.Label, _db.GetPendingActions().Single().SecoLabel);

            _db.ClearPendingActions();
            Assert.Empty(_db.GetPendingActions());
        }

        [Fact]
        public void LocalOfferCodesAreStoredOnceIgnoringCaseAndRemoved()
        {
            _db.AddLocalOfferCode("QAZ2WSX3EDC4");
            // Differs only in letter case, so the test expects no second row.
            _db.AddLocalOfferCode("qaz2wsx3edc4");
            _db.AddLocalOfferCode("RFV5TGB6YHN7");

            // Two codes remain, stored in the case of the first add.
            Assert.Equal(new[] { "QAZ2WSX3EDC4", "RFV5TGB6YHN7" }, _db.GetLocalOfferCodes().OrderBy(c => c));

            // Deleting with lowercase removes the uppercase code stored earlier.
            _db.DeleteLocalOfferCode("qaz2wsx3edc4");
            Assert.Equal("RFV5TGB6YHN7", _db.GetLocalOfferCodes().Single());
        }

        [Fact]
        public void CdsPackagesAreStoredPerProduct()
        {
            var package = Package.ReadManifestFromString(
                "<Package><Strings><String><Id>N</Id><Neutral>CODESYS Profiler</Neutral></String></Strings>" +
                "<General><Id>{5E0A2F3C-0000-4000-8000-000000000001}</Id><Version>1.2.0.0</Version><Name>$N</Name><Vendor>V</Vendor></General>" +
                "<Components><Component><General><Id>1</Id><Name>Default</Name></General><Items>" +
                "<Library><Path>lib\\X.library</Path></Library></Items></Component></Components></Package>");
            // The same package label is stored under two products; the flag is passed here only.
            _db.AddCdsPackage(new CDSPackageManifest(package, 4096, "CODESYS Profiler_1.2.0.0", true), ProductLabel);
            _db.AddCdsPackage(new CDSPackageManifest(package, 4096, "CODESYS Profiler_1.2.0.0"), "MachineExpert_2.2.0.0_22.1.1.1");

            var stored = _db.GetCdsPackage("CODESYS Profiler_1.2.0.0", ProductLabel);
            // The $N reference in Name is expected to be resolved from the Strings table to the
            // Neutral text.
            Assert.Equal("CODESYS Profiler", stored.Manifest.General.NameNeutral);
            Assert.Equal(4096, stored.UncompressedSize);
            Assert.True(stored.LicenseRequired);
            Assert.True(_db.IsCdsPackageForProductImported("CODESYS Profiler_1.2.0.0", ProductLabel));

            // Removing the package from one product leaves the copy under the other product.
            _db.RemoveCdsPackage("CODESYS Profiler_1.2.0.0", ProductLabel);
            Assert.Empty(_db.GetAllCdsPackagesForProduct(ProductLabel));
            // The package added without the flag reads back with LicenseRequired null, not false.
            Assert.Null(_db.GetAllCdsPackagesForProduct("MachineExpert_2.2.0.0_22.1.1.1").Single().LicenseRequired);
        }
    }
}
