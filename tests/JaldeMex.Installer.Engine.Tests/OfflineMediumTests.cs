using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Engine.Tests
    {
    /// <summary>
    /// Offline media through the Facade: created from the download server or from a folder, then read and installed from
    /// </summary>
    public class OfflineMediumTests : IClassFixture<DownloadServerStandIn>, IDisposable
        {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private readonly DownloadServerStandIn _server;
        private readonly string _medium = Path.Combine(Path.GetTempPath(), "offline-medium-" + Guid.NewGuid().ToString("N"));

        public OfflineMediumTests(DownloadServerStandIn server)
            {
            _server = server;
            }

        private string ProductList => Path.Combine(_medium, "ProductList.sepl");

        private string VersionList => Path.Combine(_medium, "SampleSuite", "ProductVersionList.xml");

        private void CreateMedium(bool online)
            {
            using (var facade = new Facade.Facade())
                {
                if (online)
                    {
                    facade.SetSelectedSource(SourceMode.Online);
                    }
                else
                    {
                    facade.SetSelectedSource(_server.ProductList);
                    }
                facade.SetSelectedVersion(Version1);
                facade.CreateOfflineMedium(_medium, false);
                }
            }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void An_offline_medium_of_a_version_is_created_from_the_download_server_and_from_a_folder(bool online)
            {
            CreateMedium(online);
            var secos = Directory.GetFiles(Path.Combine(_medium, "SampleSuite", "V1.0", "secos"), "*.seco").Select(Path.GetFileNameWithoutExtension);
            Assert.Equal(new[] { "RepositoryService_1.0.0.0_2024.1.15.1", "SampleAddOn_1.0.0.0_2024.2.1.1", "SampleExtras_1.0.0.0_2024.1.15.1",
                                 "SampleLibraries_1.0.0.0_2024.1.15.1", "SampleTool_1.0.0.0_2024.1.15.1" }, secos.OrderBy(label => label));
            Assert.True(File.Exists(Path.Combine(_medium, "SampleSuite", "V1.0", "ReleaseNotes_en.txt")));
            Assert.True(File.Exists(Path.Combine(_medium, "offlineMedium", "JaldeMexSoftwareInstallerSetup.exe")));
            using (var facade = new Facade.Facade())
                {
                Assert.True(facade.IsProductListAndProductVersionListChecksumValid(ProductList));
                Assert.False(facade.IsPartiallyCreatedOfflineMediumExisting(_medium, Version1));
                facade.SetSelectedSource(ProductList);
                Assert.Equal(Version1, Assert.Single(facade.GetAvailableVersions("SampleSuite")).Label);
                }
            }

        [Fact]
        public void A_product_is_installed_from_an_offline_medium()
            {
            CreateMedium(false);
            RepositoryServiceStandIn.Stop();
            try
                {
                using (var facade = new Facade.Facade())
                    {
                    facade.SetSelectedSource(_medium);
                    facade.SetSelectedVersion(Version1);
                    facade.InsertProductInfoIntoDb(Version1);
                    facade.UpdateInstallLanguageList(new List<string> { "en" });
                    facade.InstallFullProduct();
                    Assert.Equal(SourceMode.BrowseFromLocalOrNetworkFolder, facade.GetSelectedSource().SourceModeType);
                    Assert.Equal(Version1, Assert.Single(facade.GetInstalledVersions()).Label);
                    Assert.Equal(new[] { "RepositoryService", "SampleTool", "SampleLibraries" }, facade.GetAvailableComponents().Where(c => c.IsInstalled).Select(c => c.Name));
                    facade.UninstallProduct(Version1, true);
                    }
                }
            finally
                {
                RepositoryServiceStandIn.Stop();
                }
            }

        [Fact]
        public void A_medium_whose_specification_files_differ_from_their_checksums_is_not_valid()
            {
            CreateMedium(false);
            using (var facade = new Facade.Facade())
                {
                File.AppendAllText(VersionList, " ");
                Assert.False(facade.IsProductListAndProductVersionListChecksumValid(ProductList));
                File.Delete(VersionList + ".checksum");
                Assert.Throws<SignatureOrChecksumException>(() => facade.IsProductListAndProductVersionListChecksumValid(ProductList));
                }
            }

        [Fact]
        public void A_medium_that_lacks_a_seco_is_found_partially_created()
            {
            CreateMedium(false);
            File.Delete(Path.Combine(_medium, "SampleSuite", "V1.0", "secos", "SampleTool_1.0.0.0_2024.1.15.1.seco"));
            using (var facade = new Facade.Facade())
                {
                facade.SetSelectedSource(_server.ProductList);
                Assert.True(facade.IsPartiallyCreatedOfflineMediumExisting(_medium, Version1));
                }
            }

        public void Dispose()
            {
            if (Directory.Exists(_medium))
                {
                Directory.Delete(_medium, true);
                }
            }
        }
    }
