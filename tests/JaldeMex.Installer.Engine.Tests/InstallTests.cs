using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Engine.Tests
    {
    /// <summary>
    /// The install jobs through the Facade as the programs create it, with the download server, Windows Installer and
    /// repository service stand-ins, each from a machine on which nothing is installed; the steps follow the command-line program.
    /// </summary>
    public class InstallTests : IClassFixture<DownloadServerStandIn>
        {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private const string Version2 = "SampleSuite_2.0.0.0_2024.6.3.2";
        private const string Tool1 = "SampleTool_1.0.0.0_2024.1.15.1";
        private const string Libraries1 = "SampleLibraries_1.0.0.0_2024.1.15.1";
        private const string Service = "RepositoryService_1.0.0.0_2024.1.15.1";
        private const string AddOn = "SampleAddOn_1.0.0.0_2024.2.1.1";
        private readonly DownloadServerStandIn _server;

        public InstallTests(DownloadServerStandIn server)
            {
            _server = server;
            _server.Reset();
            }

        private string ToolFile => Path.Combine(_server.InstallRoot, "SampleSuite", "SampleTool", "bin", "SampleTool.txt");

        private string AddOnToolFile => Path.Combine(_server.InstallRoot, "SampleSuite", "SampleAddOnTool", "SampleAddOnTool.txt");

        private string LibraryFile => Path.Combine(_server.Repositories, "V1.0", "Managed Libraries", "Library", "SampleLibrary_1.0.0.0.library");

        /// <summary>A Facade on the download server or the offline folder that answers the installer's messages as the command line does.</summary>
        private Facade.Facade Open(bool online = true)
            {
            var facade = new Facade.Facade();
            facade.MsiInstallerProgressEvent += (sender, e) => e.Result = facade.GetDefaultMessageBoxResult(e.Option);
            if (online)
                {
                facade.SetSelectedSource(SourceMode.Online);
                }
            else
                {
                facade.SetSelectedSource(_server.ProductList);
                }
            return facade;
            }

        /// <summary>Selects a version to install and stores it, with its languages.</summary>
        private static void Prepare(Facade.Facade facade, string label, params string[] languages)
            {
            facade.SetSelectedVersion(label);
            facade.InsertProductInfoIntoDb(label);
            facade.UpdateInstallLanguageList(languages.Length > 0 ? languages.ToList() : facade.GetSelectedVersion().AvailableLanguages.Values.ToList());
            }

        private static void InstallProduct(Facade.Facade facade, string label = Version1, params string[] languages)
            {
            Prepare(facade, label, languages);
            facade.InstallFullProduct();
            }

        private static IEnumerable<string> Installed(Facade.Facade facade, string label = Version1)
            {
            return facade.GetInstalledVersions().Single(v => v.Label == label).Components.Where(c => c.IsInstalled).Select(c => c.Label).OrderBy(l => l);
            }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Product_is_installed_from_the_download_server_and_from_an_offline_folder(bool online)
            {
            using (var facade = Open(online))
                {
                InstallProduct(facade);
                Assert.Equal(new[] { Service, Libraries1, Tool1 }, Installed(facade));
                Assert.Equal("Sample Tool 1.0.0.0", File.ReadAllText(ToolFile).Trim());
                Assert.True(File.Exists(LibraryFile));
                Assert.True(File.Exists(Path.Combine(_server.InstallRoot, "RepositoryService", "3.5.16.0", "Common", "JaldeMex.RepositoryService.exe")));
                }
            }

        [Fact]
        public void Components_are_installed_with_what_they_require()
            {
            using (var facade = Open())
                {
                Prepare(facade, Version1);
                facade.InstallLatestComponents(Version1, new List<string> { "SampleLibraries" }, SortTypeDto.Name);
                Assert.Equal(new[] { Service, Libraries1 }, Installed(facade));
                Assert.False(File.Exists(ToolFile));
                }
            }

        [Fact]
        public void Set_is_installed()
            {
            using (var facade = Open())
                {
                Prepare(facade, Version1);
                facade.SelectSetForInstallation("Essentials");
                facade.ExecuteComponents();
                Assert.Equal(new[] { Service, Libraries1, Tool1 }, Installed(facade));
                Assert.Equal(InstallationStatus.Installed, facade.GetAvailableSets().Single().InstallationStatus);
                }
            }

        [Fact]
        public void Language_is_added_and_removed()
            {
            using (var facade = Open())
                {
                InstallProduct(facade, Version1, "en");
                Assert.Equal("en", facade.GetInstalledVersions().Single().InstalledLanguages);
                facade.UpdateInstallLanguageList(new List<string> { "de" });
                facade.UpdateLanguages(true);
                facade.ExecuteComponents();
                Assert.Equal("en;de", facade.GetInstalledVersions().Single().InstalledLanguages);
                facade.UpdateLanguagesForUninstallation("de");
                facade.UpdateInstallLanguageList(new List<string> { "en" });
                facade.ExecuteComponents();
                Assert.Equal("en", facade.GetInstalledVersions().Single().InstalledLanguages);
                }
            }

        [Fact]
        public void Add_on_is_installed_with_its_contents()
            {
            using (var facade = Open())
                {
                facade.WrongChecksumOrSignatureEvent += (sender, e) => e.IsSignatureIgnoredByUser = true;
                InstallProduct(facade);
                facade.SelectComponent(Version1, facade.GetAddOnLabel("SampleAddOn", SortTypeDto.Name), false);
                facade.ExecuteComponents();
                Assert.Contains(AddOn, Installed(facade));
                Assert.True(File.Exists(AddOnToolFile));
                }
            }

        [Fact]
        public void Add_on_is_uninstalled()
            {
            using (var facade = Open())
                {
                facade.WrongChecksumOrSignatureEvent += (sender, e) => e.IsSignatureIgnoredByUser = true;
                InstallProduct(facade);
                facade.SelectComponent(Version1, AddOn, false);
                facade.ExecuteComponents();
                facade.SetSelectedVersion(Version1);
                facade.UnselectComponent(Version1, facade.GetAddOnLabel(AddOn, SortTypeDto.Label));
                facade.ExecuteComponents();
                Assert.DoesNotContain(AddOn, Installed(facade));
                Assert.False(File.Exists(AddOnToolFile));
                }
            }

        [Fact]
        public void Components_are_uninstalled()
            {
            using (var facade = Open())
                {
                InstallProduct(facade);
                facade.SetSelectedVersion(Version1);
                facade.UninstallComponents(Version1, new List<string> { "SampleLibraries" }, SortTypeDto.Name);
                Assert.Equal(new[] { Service, Tool1 }, Installed(facade));
                Assert.False(File.Exists(LibraryFile));
                }
            }

        [Fact]
        public void Set_is_uninstalled()
            {
            using (var facade = Open())
                {
                InstallProduct(facade);
                facade.SetSelectedVersion(Version1);
                facade.SelectSetForUninstallation("Essentials");
                facade.ExecuteComponents();
                Assert.Equal(new[] { Service }, Installed(facade));
                Assert.Equal(InstallationStatus.NotInstalled, facade.GetAvailableSets().Single().InstallationStatus);
                }
            }

        [Fact]
        public void Product_is_updated_to_the_next_version()
            {
            using (var facade = Open())
                {
                InstallProduct(facade);
                facade.SetSelectedVersion(Version2);
                facade.ReplaceVersion(Version1, Version2, false);
                Assert.Equal(Version2, facade.GetInstalledVersions().Single().Label);
                Assert.Equal("Sample Tool 2.0.0.0", File.ReadAllText(ToolFile).Trim());
                }
            }

        [Fact]
        public void Product_is_repaired()
            {
            using (var facade = Open())
                {
                InstallProduct(facade);
                File.Delete(ToolFile);
                File.Delete(LibraryFile);
                facade.SetSelectedVersion(Version1);
                facade.RepairInstallation();
                Assert.True(File.Exists(ToolFile));
                Assert.True(File.Exists(LibraryFile));
                }
            }

        [Fact]
        public void Product_is_uninstalled()
            {
            using (var facade = Open())
                {
                InstallProduct(facade);
                facade.SetSelectedVersion(Version1);
                facade.UninstallProduct(Version1, true);
                Assert.Empty(facade.GetInstalledVersions());
                Assert.False(Directory.Exists(_server.InstallRoot) && Directory.EnumerateFiles(_server.InstallRoot, "*", SearchOption.AllDirectories).Any());
                Assert.Empty(Directory.EnumerateFiles(_server.Repositories, "*.*", SearchOption.AllDirectories).Where(f => !f.EndsWith("repository.index")));
                }
            }

        [Fact]
        public void Pending_actions_of_a_failed_installation_are_continued_and_a_missing_component_file_stops_it()
            {
            string seco = Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", "secos", Libraries1 + ".seco");
            File.Move(seco, seco + ".away");
            try
                {
                using (var facade = Open(false))
                    {
                    Assert.Throws<Component.ComponentServiceException>(() => InstallProduct(facade));
                    Assert.Equal(Libraries1, Assert.Single(facade.GetPendingActions()).SecoLabel);
                    }
                }
            finally
                {
                File.Move(seco + ".away", seco);
                }
            using (var facade = Open(false))
                {
                facade.ExecutePendingActions();
                Assert.Empty(facade.GetPendingActions());
                Assert.Equal(new[] { Service, Libraries1, Tool1 }, Installed(facade));
                }
            }

        [Fact]
        public void Component_with_a_wrong_checksum_is_refused_unless_the_user_ignores_it()
            {
            string specification = Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", Version1 + ".xml");
            string original = File.ReadAllText(specification);
            File.WriteAllText(specification, new System.Text.RegularExpressions.Regex("(secos/" + Tool1 + @"\.seco"" sha256="")[0-9A-F]").Replace(original, "${1}0", 1));
            try
                {
                using (var facade = Open(false))
                    {
                    var refused = Assert.Throws<Component.ComponentServiceException>(() => InstallProduct(facade));
                    Assert.Contains("SampleTool", refused.Message);
                    Assert.DoesNotContain(Tool1, Installed(facade));
                    }
                using (var facade = Open(false))
                    {
                    facade.WrongChecksumOrSignatureEvent += (sender, e) => e.IsSignatureIgnoredByUser = true;
                    facade.ExecutePendingActions();
                    Assert.Contains(Tool1, Installed(facade));
                    }
                }
            finally
                {
                File.WriteAllText(specification, original);
                }
            }

        [Fact]
        public void Shared_component_stays_while_another_installed_version_uses_it()
            {
            using (var facade = Open())
                {
                InstallProduct(facade);
                InstallProduct(facade, Version2);
                facade.SetSelectedVersion(Version1);
                facade.UninstallProduct(Version1, false);
                Assert.Equal(new[] { Service }, Installed(facade));
                Assert.False(File.Exists(LibraryFile));
                Assert.Equal(new[] { Service, "SampleLibraries_2.0.0.0_2024.6.3.2", "SampleTool_2.0.0.0_2024.6.3.2" }, Installed(facade, Version2));
                Assert.True(File.Exists(Path.Combine(_server.InstallRoot, "RepositoryService", "3.5.16.0", "Common", "JaldeMex.RepositoryService.exe")));
                }
            }
        }
    }
