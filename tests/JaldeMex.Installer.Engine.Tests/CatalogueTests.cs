using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMex.Installer.Engine.Tests
    {
    /// <summary>
    /// The catalogue jobs through the Facade as the programs create it, against the download server stand-in
    /// and the same catalogue as an offline folder
    /// </summary>
    public class CatalogueTests : IClassFixture<DownloadServerStandIn>
        {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private const string Version2 = "SampleSuite_2.0.0.0_2024.6.3.2";
        private readonly DownloadServerStandIn _server;

        public CatalogueTests(DownloadServerStandIn server)
            {
            _server = server;
            }

        private Facade.Facade OpenSource(bool online)
            {
            var facade = new Facade.Facade();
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

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Products_are_listed_from_the_download_server_and_from_an_offline_folder(bool online)
            {
            using (var facade = OpenSource(online))
                {
                var product = Assert.Single(facade.GetAvailableProducts());
                Assert.Equal(("SampleSuite", "Sample Suite", "JaldeMex Sample Suite"), (product.Id, product.Name, product.DisplayName));
                Assert.Equal(online ? SourceMode.Online : SourceMode.BrowseFromLocalOrNetworkFolder, facade.GetSelectedSource().SourceModeType);
                }
            }

        [Fact]
        public void Versions_are_listed_newest_first_with_the_product_name()
            {
            using (var facade = OpenSource(false))
                {
                var versions = facade.GetAvailableVersions("SampleSuite");
                Assert.Equal(new[] { Version2, Version1 }, versions.Select(v => v.Label));
                Assert.Equal(("Sample Suite", "1.0.0.0", "2024.1.15.1", "Sample Suite V1.0"), (versions[1].Name, versions[1].Version, versions[1].Build, versions[1].VersionBuild));
                }
            }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Selected_version_lists_its_components_without_the_locked_one(bool online)
            {
            using (var facade = OpenSource(online))
                {
                facade.SetSelectedVersion(Version1);
                Assert.Equal(Version1, facade.GetSelectedVersion().Label);
                var components = facade.GetAvailableComponents();
                Assert.Equal(new[] { "RepositoryService_1.0.0.0_2024.1.15.1", "SampleTool_1.0.0.0_2024.1.15.1", "SampleLibraries_1.0.0.0_2024.1.15.1",
                                     "SampleAddOn_1.0.0.0_2024.2.1.1", "SampleAddOnTool_1.0.0.0_2024.2.1.1" }, components.Select(c => c.Label));
                var libraries = components[2];
                Assert.Equal("RepositoryService_1.0.0.0_2024.1.15.1", Assert.Single(libraries.RequiredComponents).Label);
                Assert.Equal(new FileInfo(Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", "secos", libraries.Label + ".seco")).Length, libraries.UncompressedSize);
                Assert.False(libraries.IsInstalled);
                }
            }

        [Fact]
        public void Sets_of_the_selected_version_are_listed()
            {
            using (var facade = OpenSource(false))
                {
                facade.SetSelectedVersion(Version2);
                var set = Assert.Single(facade.GetAvailableSets());
                Assert.Equal(("Essentials", "Tool and libraries", InstallationStatus.NotInstalled), (set.Name, set.ShortDescription, set.InstallationStatus));
                Assert.Equal(new[] { "SampleTool_2.0.0.0_2024.6.3.2", "SampleLibraries_2.0.0.0_2024.6.3.2" }, set.RequiredComponentList.Select(c => c.Label));
                }
            }

        [Fact]
        public void Add_ons_of_the_selected_version_are_listed_with_their_contents()
            {
            using (var facade = OpenSource(true))
                {
                facade.SetSelectedVersion(Version2);
                var addOn = Assert.Single(facade.GetAvailableAddOns());
                Assert.Equal("SampleAddOn_1.0.0.0_2024.2.1.1", addOn.Label);
                Assert.Equal("SampleAddOnTool_1.0.0.0_2024.2.1.1", Assert.Single(addOn.ContainedComponents).Label);
                Assert.Equal("SampleAddOn_1.0.0.0_ReleaseNotes_en.txt", Assert.Single(addOn.ListAddOnReleaseNote).File);
                }
            }

        [Fact]
        public void Cds_packages_that_the_selected_version_supports_are_listed()
            {
            using (var facade = OpenSource(false))
                {
                facade.SetSelectedVersion(Version1);
                Assert.Equal("SampleCdsPackage 1.0.0.0-1.99.99.99", Assert.Single(facade.GetSelectedVersion().SupportedCdsPackages));
                }
            }

        [Fact]
        public void Languages_of_the_selected_version_are_listed()
            {
            using (var facade = OpenSource(false))
                {
                facade.SetSelectedVersion(Version2);
                Assert.Equal(new[] { "en", "de" }, facade.GetSelectedVersion().AvailableLanguages.Keys);
                }
            }

        [Fact]
        public void A_version_signed_with_an_untrusted_key_is_not_selected()
            {
            var versionList = Path.Combine(_server.CatalogueFolder, "SampleSuite", "ProductVersionList.xml");
            var original = File.ReadAllText(versionList);
            File.WriteAllText(versionList, original.Replace("rZNNCClYm", "AAAACClYm"));
            try
                {
                using (var facade = OpenSource(false))
                    {
                    Assert.Throws<SignatureOrChecksumException>(() => facade.SetSelectedVersion(Version1));
                    Assert.Null(facade.GetSelectedVersion());
                    }
                }
            finally
                {
                File.WriteAllText(versionList, original);
                }
            }

        [Fact]
        public void Every_offer_code_is_refused_and_the_locked_component_stays_hidden()
            {
            const string code = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
            using (var facade = OpenSource(false))
                {
                facade.SetSelectedVersion(Version1);
                Assert.False(facade.ValidateLocalOfferCode(code));
                try
                    {
                    Assert.Empty(facade.AddLocalOfferCode(code));
                    }
                finally
                    {
                    facade.DeleteLocalOfferCode(code);
                    }
                Assert.DoesNotContain(facade.GetAvailableComponents(), c => c.Name == "SampleExtras");
                }
            }

        [Fact]
        public void Installer_version_is_the_engine_version_and_versions_above_it_are_not_fulfilled()
            {
            using (var facade = new Facade.Facade())
                {
                Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(Facade.Facade).Assembly.Location).FileVersion, Facade.Facade.GetMeiVersion());
                Assert.True(facade.IsProductMinRequirementFullFilled("0.0.0.1"));
                Assert.False(facade.IsProductMinRequirementFullFilled("99.0.0.0"));
                }
            }
        }
    }
