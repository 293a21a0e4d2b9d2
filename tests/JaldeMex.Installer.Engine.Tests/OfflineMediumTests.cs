/*
 * Creates an offline medium from the fixture catalogue for version 1 into a unique temporary
 * folder. Each test then damages the medium to check how the Facade judges it: a changed version
 * list fails its checksum check, a missing checksum file throws, and a deleted seco marks the
 * medium as partially created. Every test builds its own medium, and Dispose deletes that folder
 * afterwards.
 */
using System;
using System.IO;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Engine.Tests
{
    /// <summary>
    /// The rules of an offline medium created from a folder, through the Facade: its specification files must match their
    /// checksums and every seco must be there; the command-line tests create a medium and install from it
    /// </summary>
    public class OfflineMediumTests : IClassFixture<DownloadServerStandIn>, IDisposable
    {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private readonly DownloadServerStandIn _server;
        /// <summary>
        /// The GUID suffix gives each test instance its own medium folder.
        /// </summary>
        private readonly string _medium = Path.Combine(Path.GetTempPath(), "offline-medium-" + Guid.NewGuid().ToString("N"));

        public OfflineMediumTests(DownloadServerStandIn server)
        {
            _server = server;
        }

        private string ProductList => Path.Combine(_medium, "ProductList.sepl");

        private string VersionList => Path.Combine(_medium, "SampleSuite", "ProductVersionList.xml");

        /// <summary>
        /// The medium is written by a Facade that has the catalogue source and version 1 selected,
        /// and the Facade is disposed before the test inspects the files.
        /// </summary>
        private void CreateMedium()
        {
            using (var facade = new Facade.Facade())
            {
                facade.SetSelectedSource(_server.ProductList);
                facade.SetSelectedVersion(Version1);
                facade.CreateOfflineMedium(_medium, false);
            }
        }

        [Fact]
        public void A_medium_whose_specification_files_differ_from_their_checksums_is_not_valid()
        {
            CreateMedium();
            using (var facade = new Facade.Facade())
            {
                // One appended space changes the version list, so its stored checksum no longer
                // matches and the check returns false.
                File.AppendAllText(VersionList, " ");
                Assert.False(facade.IsProductListAndProductVersionListChecksumValid(ProductList));
                // Without the checksum file the check throws a SignatureOrChecksumException
                // instead of returning false.
                File.Delete(VersionList + ".checksum");
                Assert.Throws<SignatureOrChecksumException>(() => facade.IsProductListAndProductVersionListChecksumValid(ProductList));
            }
        }

        [Fact]
        public void A_medium_that_lacks_a_seco_is_found_partially_created()
        {
            CreateMedium();
            using (var facade = new Facade.Facade())
            {
                facade.SetSelectedSource(_server.ProductList);
                // A freshly created medium counts as complete; removing a single seco is enough to
                // make it partially created.
                Assert.False(facade.IsPartiallyCreatedOfflineMediumExisting(_medium, Version1));
                File.Delete(Path.Combine(_medium, "SampleSuite", "V1.0", "secos", "SampleTool_1.0.0.0_2024.1.15.1.seco"));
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
