/*
 * Checks two install rules through a Facade opened either online or on the server fixture's
 * product list. A component whose checksum is wrong is refused unless the user agrees to ignore
 * it, and a component shared by two installed versions stays while either of them uses it. The
 * constructor resets the shared server before each test, because xUnit constructs the class anew
 * for each one. Open wires an answer to the installer's message boxes, InstallProduct selects,
 * stores and installs a version, and Installed lists a version's installed components in sorted
 * order.
 */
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
    /// Rules of the install jobs through the Facade as the programs create it (a refused checksum, a shared component), with the
    /// download server, Windows Installer and repository service stand-ins, each from a machine on which nothing is installed;
    /// the command-line tests run the install jobs themselves.
    /// </summary>
    public class InstallTests : IClassFixture<DownloadServerStandIn>
    {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private const string Version2 = "SampleSuite_2.0.0.0_2024.6.3.2";
        private const string Tool1 = "SampleTool_1.0.0.0_2024.1.15.1";
        private const string Service = "RepositoryService_1.0.0.0_2024.1.15.1";
        private readonly DownloadServerStandIn _server;

        public InstallTests(DownloadServerStandIn server)
        {
            _server = server;
            // Reset restores the shared server's state before every test.
            _server.Reset();
        }

        /// <summary>
        /// Where the library of version 1 lies after installation, used to check that uninstalling
        /// removes it.
        /// </summary>
        private string LibraryFile => Path.Combine(_server.Repositories, "V1.0", "Managed Libraries", "Library", "SampleLibrary_1.0.0.0.library");

        /// <summary>A Facade on the download server or the offline folder that answers the installer's messages as the command line does.</summary>
        private Facade.Facade Open(bool online = true)
        {
            var facade = new Facade.Facade();
            // Every Windows Installer prompt is answered with the Facade's default result, so
            // installs never wait for a user.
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

        /// <summary>Selects a version, stores it with all its languages and installs it.</summary>
        private static void InstallProduct(Facade.Facade facade, string label = Version1)
        {
            facade.SetSelectedVersion(label);
            facade.InsertProductInfoIntoDb(label);
            // All languages of the selected version are installed, not just one.
            facade.UpdateInstallLanguageList(facade.GetSelectedVersion().AvailableLanguages.Values.ToList());
            facade.InstallFullProduct();
        }

        private static IEnumerable<string> Installed(Facade.Facade facade, string label = Version1)
        {
            // Single throws if the label is not among the installed versions.
            return facade.GetInstalledVersions().Single(v => v.Label == label).Components.Where(c => c.IsInstalled).Select(c => c.Label).OrderBy(l => l);
        }

        [Fact]
        public void Component_with_a_wrong_checksum_is_refused_unless_the_user_ignores_it()
        {
            string specification = Path.Combine(_server.CatalogueFolder, "SampleSuite", "V1.0", Version1 + ".xml");
            string original = File.ReadAllText(specification);
            // The regular expression finds the sha256 attribute of the tool's seco and replaces
            // its first hex digit with 0, once only. For example sha256="A3..." becomes
            // sha256="03...".
            File.WriteAllText(specification, new System.Text.RegularExpressions.Regex("(secos/" + Tool1 + @"\.seco"" sha256="")[0-9A-F]").Replace(original, "${1}0", 1));
            try
            {
                using (var facade = Open(false))
                {
                    // The failed install throws a ComponentServiceException naming the tool, and
                    // the tool is not counted as installed.
                    var refused = Assert.Throws<Component.ComponentServiceException>(() => InstallProduct(facade));
                    Assert.Contains("SampleTool", refused.Message);
                    Assert.DoesNotContain(Tool1, Installed(facade));
                }
                using (var facade = Open(false))
                {
                    // A second Facade accepts the wrong checksum when asked; ExecutePendingActions
                    // then carries out the actions left pending by the refused attempt, and the
                    // tool gets installed.
                    facade.WrongChecksumOrSignatureEvent += (sender, e) => e.IsSignatureIgnoredByUser = true;
                    facade.ExecutePendingActions();
                    Assert.Contains(Tool1, Installed(facade));
                }
            }
            finally
            {
                // The specification file is restored in finally so the other tests read the
                // correct checksum.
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
                // Version 1 is selected again before uninstalling it, because the second install
                // left version 2 selected.
                facade.SetSelectedVersion(Version1);
                facade.UninstallProduct(Version1, false);
                // After uninstalling version 1, only the repository service is still listed for
                // it, because version 2 uses the same component; version 1's own library file is
                // gone.
                Assert.Equal(new[] { Service }, Installed(facade));
                Assert.False(File.Exists(LibraryFile));
                Assert.Equal(new[] { Service, "SampleLibraries_2.0.0.0_2024.6.3.2", "SampleTool_2.0.0.0_2024.6.3.2" }, Installed(facade, Version2));
                // The shared service's executable stays on disk under the install root.
                Assert.True(File.Exists(Path.Combine(_server.InstallRoot, "RepositoryService", "3.5.16.0", "Common", "JaldeMex.RepositoryService.exe")));
            }
        }
    }
}
