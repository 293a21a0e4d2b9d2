/*
 * Drives each installer page view model through its commands, in the order the window would,
 * against the WindowHost shared by the "window" collection. The Facade, the message box double,
 * the page switcher and every page but LocViewModel are therefore one instance across all tests.
 * The constructor resets the recorded messages and the default answer before each test. Dispose
 * clears pending actions and uninstalls Version1, so each test starts with no installed sample
 * product. Tests that need a selected or installed version set it up straight through the Facade,
 * then load the page under test and await its async commands before checking Pages.State and the
 * Facade.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.DependencyInjection;
using JaldeMex.Installer.Data;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Translations;
using JaldeMex.Installer.Utilities;
using Xunit;

namespace JaldeMex.Installer.ViewModels.Tests
{
    /// <summary>
    /// One job per page: its commands, driven as the window drives them, reach the engine through the real Facade.
    /// </summary>
    [Collection("window")]
    public class PageTests : IDisposable
    {
        /// <summary>
        /// Label of the first catalogue version; the sample tool and add-on labels used below carry
        /// their own version and build suffixes.
        /// </summary>
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        /// <summary>
        /// The same instance for every test of the collection, so anything a test leaves in it
        /// carries into the next one unless it is reset here or in Dispose.
        /// </summary>
        private readonly WindowHost _host;

        public PageTests(WindowHost host)
        {
            _host = host;
            // Cleared so that tests can compare the whole message list with Assert.Equal.
            _host.PopUp.Messages.Clear();
            // Reset because the recovery test switches the answer to Ok.
            _host.PopUp.Answer = MessageBoxResult.Yes;
        }

        public void Dispose()
        {
            // Removes the pending action that the recovery test writes into the configuration
            // database.
            _host.Facade.ClearPendingActions();
            // Uninstalls only when Version1 is installed, which the license, modify and add-on
            // tests leave behind; the other tests end without an uninstall.
            if (_host.Facade.GetInstalledVersions().Any(v => v.Label == Version1))
            {
                _host.Facade.SetSelectedVersion(Version1);
                _host.Facade.UninstallProduct(Version1, true);
            }
        }

        /// <summary>
        /// Returns the container's instance, which for singleton pages is the same object
        /// Pages.SwitchState puts in Pages.State, so a page held by a test stays valid across
        /// navigation.
        /// </summary>
        private static T Page<T>() where T : class => Ioc.Default.GetService<T>();

        /// <summary>
        /// Polls every 100 ms for at most 600 rounds, about 60 seconds, then asserts the condition
        /// once more, so a page that never settles fails the test instead of hanging it. A
        /// condition that turns true after 2.5 s ends the loop at about the 25th round.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 600 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        private void SelectVersion1()
        {
            _host.Facade.SetSelectedSource(SourceMode.Online);
            _host.Facade.SetSelectedVersion(Version1);
            // Records the product info of Version1 only after the online source and the version
            // are selected, the state that the pages after the version choice start from.
            _host.Facade.InsertProductInfoIntoDb(Version1);
        }

        private void InstallSampleTool()
        {
            SelectVersion1();
            // ExecuteComponents is called directly on the test's thread, and the callers go on as
            // if the sample tool were installed once it returns.
            _host.Facade.SelectComponent(Version1, "SampleTool_1.0.0.0_2024.1.15.1", false);
            _host.Facade.ExecuteComponents();
        }

        [Fact]
        public void LandingWarnsThatNothingCanBeCustomizedAndGoesOnToInstall()
        {
            var landing = Page<LandingViewModel>();
            // The landing page is made the current state by hand, since the test starts from no
            // navigation.
            _host.Pages.State = landing;

            landing.NavigateToCustomizeCommand.Execute(null);
            // Customizing is refused: the page stays the landing page, and exactly one message,
            // the customization warning, was shown.
            Assert.Same(landing, _host.Pages.State);
            Assert.Equal(new[] { LandingStrings.CustomizationIsNotPossible }, _host.PopUp.Messages);

            landing.NavigateToInstallCommand.Execute(null);
            Assert.IsType<InstallNewSoftwareViewModel>(_host.Pages.State);
        }

        [Fact]
        public async Task InstallNewSoftwareOffersTheCatalogueAndGoesOnToCustomizeTheChosenVersion()
        {
            var page = Page<InstallNewSoftwareViewModel>();
            page.ViewLoaded.Execute(null);
            // Loading the catalogue can end after ViewLoaded returns, so the test waits until the
            // wait label is empty and the page is no longer busy.
            await Until(() => page.WaitLabelStatus == string.Empty && !page.IsBusy);
            Assert.Equal("SampleSuite", page.SelectedProduct.Id);
            // Ordered so that the check holds whatever order the catalogue lists its two versions
            // in.
            Assert.Equal(new[] { "1.0.0.0", "2.0.0.0" }, page.VersionList.Select(v => v.Version).OrderBy(v => v));

            page.SelectedVersion = page.VersionList.Single(v => v.Label == Version1);
            // Awaited so that the switch to the feature selection page and the version selection
            // in the Facade are done before the asserts.
            await page.NextCommand.ExecuteAsync(null);

            Assert.IsType<FeatureSelectionViewModel>(_host.Pages.State);
            Assert.Equal(Version1, _host.Facade.GetSelectedVersion().Label);
        }

        [Fact]
        public async Task FeatureSelectionInstallsTheChosenComponentOnceTheLicenseIsAccepted()
        {
            // The feature page loads the components of the version selected in the Facade, so
            // Version1 is chosen first.
            SelectVersion1();
            var page = Page<FeatureSelectionViewModel>();
            page.ViewLoaded.Execute(null);
            page.ComponentSelectionChanged.Execute(page.Components.Single(c => c.Label == "SampleTool_1.0.0.0_2024.1.15.1"));
            // Choosing the sample tool is what enables the Next button.
            Assert.True(page.EnableNextBtn);

            await page.NextCommand.ExecuteAsync(null);
            var eula = Assert.IsType<EulaViewModel>(_host.Pages.State);
            Assert.False(eula.IsCdsPackage);
            // Subscribed before the license is accepted, because the execution started by the
            // license page's Next may complete before the await; TrySetResult keeps a second event
            // from throwing.
            var completed = new TaskCompletionSource<bool>();
            _host.Facade.ExecutionCompletedEvent += (sender, e) => completed.TrySetResult(e.IsActionSuccessfully);
            eula.AcceptedLicense = true;
            await eula.NextCommand.ExecuteAsync(null);

            // The event must report success, and the installed versions must then list Version1.
            Assert.True(await completed.Task);
            Assert.Contains(_host.Facade.GetInstalledVersions(), v => v.Label == Version1);
        }

        [Fact]
        public async Task ModifyInstalledSoftwareCustomizesTheInstalledProductAndUninstallsIt()
        {
            // The product is installed first so that the modify page finds it; loading the page
            // selects Version1.
            InstallSampleTool();
            var page = Page<ModifyInstalledSoftwareViewModel>();
            await page.UserControlLoaded();
            Assert.Equal(Version1, page.SelectedVersion.Label);

            // Customizing leads to the feature selection page and leaves the product installed, as
            // checked below.
            page.CustomActionChanged.Execute("Customize Product");
            await page.NextCommand.ExecuteAsync(null);
            Assert.IsType<FeatureSelectionViewModel>(_host.Pages.State);
            _host.Facade.SetSelectedSource(SourceMode.Online);
            Assert.Contains(_host.Facade.GetInstalledVersions(), v => v.Label == Version1);

            await page.UserControlLoaded();
            page.CustomActionChanged.Execute("Uninstall Product");
            // Exactly one message, the completion notice, is shown, and Version1 is gone
            // afterwards, so Dispose has nothing to uninstall.
            await page.NextCommand.ExecuteAsync(null);
            Assert.Equal(new[] { InstallProductStrings.UninstallCompleteProduct }, _host.PopUp.Messages);
            Assert.DoesNotContain(_host.Facade.GetInstalledVersions(), v => v.Label == Version1);
        }

        [Fact]
        public void RecoveryListsThePendingActionsAndLeavesThemOnOk()
        {
            SelectVersion1();
            // Opens the configuration database in the shared settings folder named "WebInstaller"
            // directly, to plant a pending install action for the sample tool.
            var database = new ConfigurationDb(SpecialFolders.getProductSharedSettingsPath("WebInstaller").FullName, "Configuration.db");
            database.AddPendingAction(Version1, new ComponentInfo { Label = "SampleTool_1.0.0.0_2024.1.15.1", Name = "SampleTool" }, "", InstallerAction.Install);
            var page = Page<RecoveryComponentViewModel>();
            page.ViewLoaded.Execute(null);
            // The page lists exactly one pending action, labelled with the sample tool.
            Assert.Equal("SampleTool_1.0.0.0_2024.1.15.1", page.SecoActionsList.Single().SecoLabel);

            // Ok answers the prompt that LeaveIt shows; afterwards the pending actions are gone
            // and the page switcher is back on the landing page.
            _host.PopUp.Answer = MessageBoxResult.Ok;
            page.LeaveIt.Execute(null);

            Assert.Empty(_host.Facade.GetPendingActions());
            Assert.IsType<LandingViewModel>(_host.Pages.State);
        }

        [Fact]
        public async Task CreateOfflineMediumCopiesTheChosenVersionToTheDestination()
        {
            // A fixed folder under the temp path, removed first so that a file left by an earlier
            // run can't satisfy the check below.
            var destination = Path.Combine(Path.GetTempPath(), "jaldemex-vm-offline");
            if (Directory.Exists(destination))
            {
                Directory.Delete(destination, true);
            }
            var page = Page<CreateOfflineMediumViewModel>();
            await page.UserControlLoaded();
            page.SelectedVersion = page.VersionList.Single(v => v.Label == Version1);
            page.SelectedDestinationPath = destination;

            await page.NextCommand.ExecuteAsync(null);

            // ProductList.sepl at the destination root shows the version was written there; the
            // page then returns to the landing page.
            Assert.True(File.Exists(Path.Combine(destination, "ProductList.sepl")));
            Assert.IsType<LandingViewModel>(_host.Pages.State);
        }

        [Fact]
        public async Task AddOnOffersCdsPackagesAndInstallsTheAddOnChosenInItsTree()
        {
            // The add-on page needs the sample tool installed, and it must report CDS packages as
            // supported.
            InstallSampleTool();
            var page = Page<AddOnViewModel>();
            page.ControlLoaded.Execute(null);
            Assert.True(page.AreCdsPackagesSupported);

            // The add-on is chosen by its node in the new add-on tree; after Next, its tool file
            // must exist under the install root of the catalogue host.
            page.SelectionChanged.Execute(page.AddOnTreeNodesNew.Single(n => n.Label == "SampleAddOn_1.0.0.0_2024.2.1.1"));
            await page.NextCommand.ExecuteAsync(null);

            Assert.True(File.Exists(Path.Combine(_host.InstallRoot, "SampleSuite", "SampleAddOnTool", "SampleAddOnTool.txt")));
        }

        [Fact]
        public void LocalOfferCodeIsRefused()
        {
            var page = Page<LocViewModel>();
            // LocViewModel is transient, so this is a fresh instance; the code passed on load is
            // refused, leaving IsValidLoc false and ValidLoc null.
            page.ControlLoaded.Execute("QAZ2WSX3EDC4RFV5TGB6YHN7UJ");
            Assert.False(page.IsValidLoc);
            Assert.Null(page.ValidLoc);
        }
    }
}
