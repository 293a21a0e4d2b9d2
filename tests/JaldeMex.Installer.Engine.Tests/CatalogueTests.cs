/*
 * Runs the catalogue and installer-update behaviour through a Facade pointed at a shared
 * download-server fixture. The class fixture creates one DownloadServerStandIn and hands that same
 * instance to every test in the class. Each test opens its own Facade and disposes it, usually
 * after selecting a version by its full identifier. Some tests temporarily change files in the
 * fixture's catalogue folder, which means tests must not run at the same time. The assembly
 * attribute below therefore turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMex.Installer.Engine.Tests
{
    /// <summary>
    /// The catalogue's rules through the Facade as the programs create it, on the download server stand-in's catalogue as an
    /// offline folder; the command-line tests list products, versions, components, sets and add-ons themselves
    /// </summary>
    public class CatalogueTests : IClassFixture<DownloadServerStandIn>
    {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private const string Version2 = "SampleSuite_2.0.0.0_2024.6.3.2";
        /// <summary>
        /// This is the one fixture instance that all tests in this class share, so a file one test
        /// changes is seen by the others until it is restored.
        /// </summary>
        private readonly DownloadServerStandIn _server;

        public CatalogueTests(DownloadServerStandIn server)
        {
            _server = server;
        }

        /// <summary>
        /// Returns a new Facade whose source is the fixture's product list; the caller must dispose
        /// it.
        /// </summary>
        private Facade.Facade OpenSource()
        {
            var facade = new Facade.Facade();
            facade.SetSelectedSource(_server.ProductList);
            return facade;
        }

        [Fact]
        public void Cds_packages_that_the_selected_version_supports_are_listed()
        {
            using (var facade = OpenSource())
            {
                facade.SetSelectedVersion(Version1);
                // Assert.Single fails unless exactly one package is listed, and it returns that
                // package for the comparison.
                Assert.Equal("SampleCdsPackage 1.0.0.0-1.99.99.99", Assert.Single(facade.GetSelectedVersion().SupportedCdsPackages));
            }
        }

        [Fact]
        public void Languages_of_the_selected_version_are_listed()
        {
            using (var facade = OpenSource())
            {
                facade.SetSelectedVersion(Version2);
                // The keys are compared in order, so en must come before de.
                Assert.Equal(new[] { "en", "de" }, facade.GetSelectedVersion().AvailableLanguages.Keys);
            }
        }

        [Fact]
        public void A_version_signed_with_an_untrusted_key_is_not_selected()
        {
            var versionList = Path.Combine(_server.CatalogueFolder, "SampleSuite", "ProductVersionList.xml");
            var original = File.ReadAllText(versionList);
            // Changes a fragment of the stored version list's text; the test then expects the
            // signature or checksum check to fail.
            File.WriteAllText(versionList, original.Replace("rZNNCClYm", "AAAACClYm"));
            try
            {
                using (var facade = OpenSource())
                {
                    Assert.Throws<SignatureOrChecksumException>(() => facade.SetSelectedVersion(Version1));
                    // A failed selection leaves no version selected.
                    Assert.Null(facade.GetSelectedVersion());
                }
            }
            finally
            {
                // Puts the original file back even when an assertion fails, so later tests that
                // use the same fixture read an unchanged list.
                File.WriteAllText(versionList, original);
            }
        }

        [Fact]
        public void Every_offer_code_is_refused_and_the_locked_component_stays_hidden()
        {
            const string code = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
            using (var facade = OpenSource())
            {
                facade.SetSelectedVersion(Version1);
                Assert.False(facade.ValidateLocalOfferCode(code));
                try
                {
                    // Adding the code returns an empty collection, meaning it unlocks nothing.
                    Assert.Empty(facade.AddLocalOfferCode(code));
                }
                finally
                {
                    // Removes the stored code whatever the outcome, so no code stays behind for
                    // later tests.
                    facade.DeleteLocalOfferCode(code);
                }
                Assert.DoesNotContain(facade.GetAvailableComponents(), c => c.Name == "SampleExtras");
            }
        }

        [Fact]
        public void Space_that_a_selected_component_needs_is_counted_on_the_drive_of_the_download_path()
        {
            using (var facade = OpenSource())
            {
                facade.SetSelectedVersion(Version1);
                facade.SelectComponent(Version1, "SampleTool_1.0.0.0_2024.1.15.1", false);
                var space = facade.GetRequiredSpace();
                Assert.True(space.IsInstallationPossible);
                // Space is keyed by drive root; a download path of C:\Downloads, for example, is
                // counted under the key C:\.
                Assert.True(space.RequiredDiskSpacePerDrive[Path.GetPathRoot(facade.GetDownloadPathSetting())] > 0);
            }
        }

        [Fact]
        public void Release_notes_of_an_add_on_are_downloaded_into_an_absolute_folder()
        {
            const string addOn = "SampleAddOn_1.0.0.0_2024.2.1.1";
            using (var facade = OpenSource())
            {
                facade.SetSelectedVersion(Version1);
                Assert.True(facade.DownloadAddOnReleaseNotes(addOn));
                var folder = facade.GetAddOnReleaseNotesPath(addOn);
                Assert.True(Path.IsPathRooted(folder));
                Assert.True(File.Exists(Path.Combine(folder, "SampleAddOn_1.0.0.0_ReleaseNotes_en.txt")));
            }
        }

        [Fact]
        public void Versions_that_need_a_newer_installer_are_not_fulfilled()
        {
            // No source is selected here, so the check compares the given minimum only against the
            // installer itself.
            using (var facade = new Facade.Facade())
            {
                Assert.True(facade.IsProductMinRequirementFullFilled("0.0.0.1"));
                Assert.False(facade.IsProductMinRequirementFullFilled("99.0.0.0"));
            }
        }

        [Fact]
        public async Task The_installer_updates_itself_only_from_a_validly_signed_setup()
        {
            // the server's setup is a copy of the engine: the installer's own file version, without a valid signature
            File.Copy(typeof(Facade.Facade).Assembly.Location, Path.Combine(_server.CatalogueFolder, "offlineMedium", "JaldeMexSoftwareInstallerSetup.exe"), true);
            // Removes any file with this name from the temporary folder before the update runs.
            File.Delete(Path.Combine(Path.GetTempPath(), "JaldeMexSoftwareInstallerSetup.exe"));
            using (var facade = new Facade.Facade())
            {
                // ThrowsAsync<Exception> matches only the exact Exception type, not a derived one,
                // and it also checks the message.
                var refused = await Assert.ThrowsAsync<Exception>(() => facade.UpdateInstaller());
                Assert.Equal("The update of the installer was not successful.", refused.Message);
            }
        }
    }
}
