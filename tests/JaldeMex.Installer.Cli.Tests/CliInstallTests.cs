/*
 * Drives the command-line installer end to end through InstalledSample.Run against a catalogue
 * served by the class fixture. Helpers append the product id and version to each command and read
 * state back by parsing the console output of Get-ProductDetailedList and
 * Get-InstalledProductList, or the JSON configuration that the former exports. Some tests edit
 * catalogue files and restore them in finally blocks, since the fixture is shared across the
 * class.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Cli.Tests
{
    /// <summary>
    /// The install, update, repair and uninstall commands through Program.Main with the real Facade, each from a machine on
    /// which nothing is installed; Get-ProductDetailedList and Get-InstalledProductList show what each one changed.
    /// </summary>
    public class CliInstallTests : IClassFixture<DownloadServerStandIn>
    {
        /// <summary>
        /// Component labels join name, version and build with underscores, while the Latest
        /// commands take the bare name instead.
        /// </summary>
        private const string Tool = "SampleTool_1.0.0.0_2024.1.15.1";
        private const string Libraries = "SampleLibraries_1.0.0.0_2024.1.15.1";
        private const string AddOn = "SampleAddOn_1.0.0.0_2024.2.1.1";
        /// <summary>
        /// Appended after each command's own arguments by RunOnProduct.
        /// </summary>
        private static readonly string[] Product = { "--productId", "SampleSuite", "--productVersion", "1.0.0.0" };
        private readonly DownloadServerStandIn _server;

        public CliInstallTests(DownloadServerStandIn server)
        {
            _server = server;
            // Runs before each test, because xUnit builds a new instance for every test while the
            // fixture is shared.
            _server.Reset();
        }

        /// <summary>
        /// The local catalogue root, passed as --source; without it Install-Product uses its
        /// default source, as the first test shows.
        /// </summary>
        private string ProductList => Path.Combine(_server.CatalogueFolder, "ProductList.sepl");

        /// <summary>
        /// A file of the installed SampleTool component, used to see whether repair and uninstall
        /// change the disk.
        /// </summary>
        private string ToolFile => Path.Combine(_server.InstallRoot, "SampleSuite", "SampleTool", "bin", "SampleTool.txt");

        /// <summary>Runs a command on the sample's version 1.0 and checks that it ended without an error.</summary>
        private static string RunOnProduct(params string[] args)
        {
            var run = InstalledSample.Run(args.Concat(Product).ToArray());
            // A null exit code is taken as a normal end, while the failing runs in the
            // pending-actions test return -1.
            Assert.Null(run.ExitCode);
            return run.Output;
        }

        /// <summary>Whether Get-ProductDetailedList shows the component installed, not installed, or not at all (null).</summary>
        private static bool? IsInstalled(string label)
        {
            // Matches the label, one column, and then True or False; a component missing from the
            // listing gives null, which the NotEqual(true) checks after uninstalling add-ons also
            // accept.
            var row = Regex.Match(InstalledSample.Run("Get-ProductDetailedList").Output, Regex.Escape(label) + @" +\S+ +(True|False)");
            return row.Success ? bool.Parse(row.Groups[1].Value) : (bool?)null;
        }

        /// <summary>The installed languages of version 1.0 as the configuration that Get-ProductDetailedList exports names them.</summary>
        private string InstalledLanguages()
        {
            // The export lands in the fixture folder under a name built from product id, version
            // and build; its InstalledLanguages value is semicolon-separated, for example en;de.
            var folder = Path.Combine(_server.Folder, "configuration");
            InstalledSample.Run("Get-ProductDetailedList", "--configPath", folder);
            return Regex.Match(File.ReadAllText(Path.Combine(folder, "ComponentList_SampleSuite_1.0.0.0_2024.1.15.1.json")), "\"InstalledLanguages\": \"([^\"]*)\"").Groups[1].Value;
        }

        private void InstallProduct() => RunOnProduct("Install-Product", "--source", ProductList);

        /// <summary>
        /// Wrong checksums or signatures of the add-on are ignored, so the add-on tests do not
        /// depend on its signing.
        /// </summary>
        private void InstallAddOn() => RunOnProduct("Install-AddOns", "--addOns", AddOn, "--ignoreWrongChecksumOrSignatures", "true");

        [Fact]
        public void InstallProductInstallsTheVersionFromTheDownloadServer()
        {
            // No --source is given, so the version comes from the fixture's server; success is
            // read from the resource text printed at the end.
            Assert.Contains(Properties.Resources.InstalllationCompleted, RunOnProduct("Install-Product"));
            Assert.Matches(@"Sample Suite +SampleSuite +1\.0\.0\.0 +2024\.1\.15\.1", InstalledSample.Run("Get-InstalledProductList").Output);
            Assert.True(IsInstalled(Tool));
            Assert.True(IsInstalled(Libraries));
        }

        [Fact]
        public void InstallComponentsInstallsComponentsByLabel()
        {
            RunOnProduct("Install-Components", "--components", Tool);
            Assert.True(IsInstalled(Tool));
            // Only the named label is installed, not every component of the product.
            Assert.False(IsInstalled(Libraries));
        }

        [Fact]
        public void InstallComponentsCopiesACopyPasteComponentBelowTheInstallationPathAndUnInstallComponentsRemovesIt()
        {
            const string documents = "SampleDocs_1.0.0.0_2024.1.15.1";
            var target = Path.Combine(_server.Folder, "application", "Docs");
            // The installation path is the parent of Docs, so the component's content lands in a
            // Docs folder below it, without its META-INF folder.
            RunOnProduct("Install-Components", "--components", documents, "--installationPathApplication", Path.GetDirectoryName(target));
            Assert.True(File.Exists(Path.Combine(target, "guide.txt")));
            Assert.True(File.Exists(Path.Combine(target, "notes", "notes.txt")));
            Assert.False(Directory.Exists(Path.Combine(target, "META-INF")));
            RunOnProduct("UnInstall-Components", "--components", documents);
            Assert.False(Directory.Exists(target));
        }

        [Fact]
        public void InstallLatestComponentsInstallsComponentsByNameWithWhatTheyRequire()
        {
            // Resolves the bare name to its label and also installs RepositoryService, which
            // SampleLibraries requires, while leaving SampleTool out.
            RunOnProduct("Install-LatestComponents", "--components", "SampleLibraries");
            Assert.True(IsInstalled(Libraries));
            Assert.True(IsInstalled("RepositoryService_1.0.0.0_2024.1.15.1"));
            Assert.False(IsInstalled(Tool));
        }

        [Fact]
        public void InstallSetsInstallsTheComponentsOfASet()
        {
            RunOnProduct("Install-Sets", "--sets", "Essentials");
            Assert.Matches(@"Essentials +Installed", InstalledSample.Run("Get-ProductDetailedList").Output);
        }

        [Fact]
        public void InstallAdditionalLanguagesAddsALanguage()
        {
            // Installing with en only makes de a language that is really added afterwards.
            RunOnProduct("Install-Product", "--languages", "en");
            RunOnProduct("Install-AdditionalLanguages", "--languages", "de");
            Assert.Equal("en;de", InstalledLanguages());
        }

        [Fact]
        public void InstallAddOnImportsAnAddOnFileAndInstallsIt()
        {
            InstallProduct();
            // Install-AddOn takes a .seco path instead of a label, and installing it also brings
            // SampleAddOnTool.
            RunOnProduct("Install-AddOn", "--componentPath", Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", "secos", AddOn + ".seco"),
                "--ignoreWrongChecksumOrSignatures", "true");
            Assert.True(IsInstalled(AddOn));
            Assert.True(IsInstalled("SampleAddOnTool_1.0.0.0_2024.2.1.1"));
        }

        [Fact]
        public void InstallAddOnsInstallsAnAddOnOfTheCatalogueByLabel()
        {
            InstallProduct();
            Assert.Contains(Properties.Resources.AddOnInstallationCompleted, RunOnProduct("Install-AddOns", "--addOns", AddOn, "--ignoreWrongChecksumOrSignatures", "true"));
            Assert.True(IsInstalled(AddOn));
        }

        [Fact]
        public void InstallLatestAddOnsInstallsAnAddOnOfTheCatalogueByName()
        {
            InstallProduct();
            RunOnProduct("Install-LatestAddOns", "--addOns", "SampleAddOn", "--ignoreWrongChecksumOrSignatures", "true");
            Assert.True(IsInstalled(AddOn));
        }

        [Fact]
        public void UpdateProductReplacesTheVersionByItsNewerBuild()
        {
            var versionList = Path.Combine(_server.CatalogueFolder, "SampleSuite", "ProductVersionList.xml");
            var specification = Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", "SampleSuite_1.0.0.0_2024.1.15.1.xml");
            var newer = specification.Replace("2024.1.15.1", "2024.1.15.2");
            var original = File.ReadAllText(versionList);
            InstallProduct();
            var first = Regex.Match(original, "  <Version id=\"1.0.0.0\".*?</Version>\n", RegexOptions.Singleline).Value;
            File.WriteAllText(versionList, original.Replace(first, first + first.Replace("2024.1.15.1", "2024.1.15.2")));
            File.WriteAllText(newer, File.ReadAllText(specification).Replace("2024.1.15.1\">", "2024.1.15.2\">"));
            // The catalogue edits are undone in finally because the fixture's files are shared
            // with the other tests.
            try
            {
                Assert.Contains(Properties.Resources.ProductSuccessfullyUpdated, RunOnProduct("Update-Product"));
                Assert.Matches(@"SampleSuite +1\.0\.0\.0 +2024\.1\.15\.2", InstalledSample.Run("Get-InstalledProductList").Output);
                Assert.True(IsInstalled(Tool));
            }
            finally
            {
                File.WriteAllText(versionList, original);
                File.Delete(newer);
            }
        }

        [Fact]
        public void RepairProductWritesMissingFilesAgain()
        {
            InstallProduct();
            // Deleting one installed file damages the installation, and repair from the local
            // catalogue must write that file again.
            File.Delete(ToolFile);
            Assert.Contains("Product repaired", RunOnProduct("Repair-Product", "--source", ProductList));
            Assert.True(File.Exists(ToolFile));
        }

        [Fact]
        public void UnInstallProductRemovesTheVersion()
        {
            InstallProduct();
            // After an uninstall with removeSharedComponents true, neither listing shows the
            // product and the tool file is gone.
            RunOnProduct("UnInstall-Product", "--removeSharedComponents", "true");
            Assert.DoesNotContain("SampleSuite", InstalledSample.Run("Get-InstalledProductList").Output);
            Assert.Contains(Properties.Resources.NotFoundInstalledProducts, InstalledSample.Run("Get-ProductDetailedList").Output);
            Assert.False(File.Exists(ToolFile));
        }

        [Fact]
        public void UnInstallComponentsRemovesComponentsByLabel()
        {
            InstallProduct();
            RunOnProduct("UnInstall-Components", "--components", Tool);
            Assert.False(IsInstalled(Tool));
            Assert.True(IsInstalled(Libraries));
        }

        [Fact]
        public void UnInstallLatestComponentsRemovesComponentsByName()
        {
            InstallProduct();
            RunOnProduct("UnInstall-LatestComponents", "--components", "SampleLibraries");
            Assert.False(IsInstalled(Libraries));
            Assert.True(IsInstalled(Tool));
        }

        [Fact]
        public void UnInstallSetsRemovesTheComponentsOfASet()
        {
            InstallProduct();
            RunOnProduct("UnInstall-Sets", "--sets", "Essentials");
            // The set row switches to NotInstalled, and its member SampleTool is removed with it.
            Assert.Matches(@"Essentials +NotInstalled", InstalledSample.Run("Get-ProductDetailedList").Output);
            Assert.False(IsInstalled(Tool));
        }

        [Fact]
        public void UnInstallLanguagesRemovesALanguage()
        {
            InstallProduct();
            RunOnProduct("UnInstall-Languages", "--languages", "de");
            // The default installation carries at least en and de, since removing de leaves
            // exactly en.
            Assert.Equal("en", InstalledLanguages());
        }

        [Fact]
        public void UnInstallAddOnsRemovesAnAddOnByLabel()
        {
            InstallProduct();
            InstallAddOn();
            Assert.Contains(Properties.Resources.AddOnUninstallationCompleted, RunOnProduct("UnInstall-AddOns", "--addOns", AddOn));
            Assert.NotEqual(true, IsInstalled(AddOn));
        }

        [Fact]
        public void UnInstallLatestAddOnsRemovesAnAddOnByName()
        {
            InstallProduct();
            InstallAddOn();
            RunOnProduct("UnInstall-LatestAddOns", "--addOns", "SampleAddOn");
            Assert.NotEqual(true, IsInstalled(AddOn));
        }

        [Fact]
        public void ContinuePendingActionsFinishesAnInstallationThatStopped()
        {
            // Moving the libraries package away makes the installation fail partway and leaves
            // pending actions behind.
            var seco = Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", "secos", Libraries + ".seco");
            File.Move(seco, seco + ".away");
            try
            {
                Assert.Equal(-1, InstalledSample.Run(new[] { "Install-Product", "--source", ProductList }.Concat(Product).ToArray()).ExitCode);
                // pending actions that fail again stop the next command with an error
                Assert.Equal(-1, InstalledSample.Run(new[] { "Install-LatestComponents", "--components", "SampleTool" }.Concat(Product).ToArray()).ExitCode);
                // Import-Json with a JSON path that does not exist also ends with -1 here.
                Assert.Equal(-1, InstalledSample.Run("Import-Json", "--jsonPath", Path.Combine(_server.Folder, "none.json")).ExitCode);
            }
            finally
            {
                // The package is restored before Continue-PendingActions, so the retried actions
                // can succeed.
                File.Move(seco + ".away", seco);
            }
            Assert.False(IsInstalled(Libraries));
            Assert.Contains(Properties.Resources.PendingActionExecutionCompleted, InstalledSample.Run("Continue-PendingActions").Output);
            Assert.True(IsInstalled(Libraries));
        }

        [Fact]
        public void ImportJsonInstallsTheComponentsOfAnExportedConfiguration()
        {
            var folder = Path.Combine(_server.Folder, "configuration");
            InstallProduct();
            // Exports the full installation as JSON before SampleTool is removed, so importing it
            // installs the removed component again.
            InstalledSample.Run("Get-ProductDetailedList", "--configPath", folder);
            RunOnProduct("UnInstall-Components", "--components", Tool);
            var run = InstalledSample.Run("Import-Json", "--jsonPath", Path.Combine(folder, "ComponentList_SampleSuite_1.0.0.0_2024.1.15.1.json"));
            Assert.Null(run.ExitCode);
            Assert.True(IsInstalled(Tool));
        }
    }
}
