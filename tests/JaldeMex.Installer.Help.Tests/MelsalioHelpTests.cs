/*
 * Drives MELSALIO.Help's HelpStandardization against the http help server fixture, with help files
 * in a unique temporary folder and a local backend on a free port. The tests list languages and
 * sizes, build an offline medium and install from it with a second instance, and install English
 * and then read topics and the landing page from the backend. Opening a page through the
 * registered browser is expected to fail and is swallowed. Warnings are collected through the
 * logger. Dispose disposes the brick before deleting its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JaldeMex.Installer.Tests;
using MELSALIO.Help;
using Xunit;

// Both bricks keep static state (HelpStandardization.IsLocked, HelpStandardization.Instance) and the browser registration is shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMex.Installer.Help.Tests
{
    /// <summary>
    /// Jobs of MELSALIO.Help (014, help version 3) against the help server stand-in over http.
    /// </summary>
    public class MelsalioHelpTests : IClassFixture<HelpServer>, IDisposable
    {
        private readonly string _helpFolder = Path.Combine(Path.GetTempPath(), "jaldemex-help-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The brick serves installed help on this port, and the tests fetch pages from it over
        /// HttpClient.
        /// </summary>
        private readonly int _backendPort = DownloadServerStandIn.FreePort();
        private readonly HelpStandardization _help;

        public MelsalioHelpTests(HelpServer server)
        {
            _help = new HelpStandardization(new Uri(_helpFolder + "/"), "Machine Expert", "V1.2", false, "en-US", _backendPort,
                $"http://127.0.0.1:{server.Port}/cds/");
        }

        [Fact]
        public void ListsAvailableLanguagesAndTheirSizes()
        {
            Assert.Equal(new[] { "de-DE", "en-US" }, _help.GetAvailableHelpLanguages().OrderBy(language => language));

            // The short code "de" is accepted for sizes although the listed language is "de-DE".
            var german = _help.GetHelpSize(new List<string> { "de" });
            var english = _help.GetHelpSize(new List<string> { "en-US" });
            Assert.True(german > 0 && english > 0);
            // Sizes are compared to six decimal places: the total equals the two languages
            // together, and German equals its single book BookA.
            Assert.Equal(german + english, _help.GetHelpSize(), 6);
            Assert.Equal(german, _help.GetHelpSize("de", new List<string> { "BookA" }), 6);
        }

        [Fact]
        public async Task InstallsALanguageFromAnOfflineMediumItCreated()
        {
            var medium = Path.Combine(_helpFolder, "medium");
            // The first instance writes a full offline copy of the help into the medium folder.
            await _help.CreateFullOfflineHelp(new Uri(medium + "/"));
            // The second instance takes the medium as its source and installs into its own offline
            // folder.
            using (var offline = new HelpStandardization(new Uri(Path.Combine(_helpFolder, "offline") + "/"), "Machine Expert", "V1.2", false,
                "en-US", DownloadServerStandIn.FreePort(), "http://127.0.0.1:9/cds/", new Uri(medium + "/")))
            {
                Assert.Equal(new[] { "de-DE", "en-US" }, offline.GetAvailableHelpLanguages().OrderBy(language => language));

                await offline.InstallLanguageSpecificHelp(new List<string> { "en" });

                // The English book is stored as a zip under the offline folder's books directory.
                Assert.True(File.Exists(Path.Combine(_helpFolder, "offline", "books", "b-en-BookA.zip")));
                Assert.Equal(new[] { "en-US" }, offline.getInstalledHelpLanguages());
            }
        }

        [Fact]
        public async Task ShowsAnInstalledTopicOrFallsBackToTheLandingPage()
        {
            await _help.InstallLanguageSpecificHelp(new List<string> { "en" });
            var warnings = new List<string>();
            // Warnings go into a list so that the missing German book can be checked below.
            _help.Logger.WarnLogger = warnings.Add;

            using (var browser = new BrowserStandIn())
            using (var client = new HttpClient())
            {
                // The stand-in browser carries no valid signature, so DefaultBrowser refuses it and hands the url to the
                // system (Process.Start), which Mono cannot open.
                Record.Exception(() => _help.DisplayHelpBookTopic("Machine Expert/V1.2/en-US/BookA", "motor"));
                // urls.txt never appears, which shows the registered browser never ran.
                Assert.False(File.Exists(browser.UrlFile));
                // The installed English topic is served by the local backend under
                // books/b-en-BookA.
                Assert.Contains("How to start the motor", await client.GetStringAsync($"http://localhost:{_backendPort}/books/b-en-BookA/motor.htm"));

                Record.Exception(() => _help.DisplayHelpBook("Machine Expert/V1.2/de-DE/BookA"));
                // The German book is not installed, so a warning names it and the backend serves
                // the landing page instead.
                Assert.Contains(warnings, warning => warning.Contains("de-DE/BookA is not installed"));
                Assert.Contains("Help landing page", await client.GetStringAsync($"http://localhost:{_backendPort}/"));
            }
            // The installed English book has exactly one index entry, "Motor".
            Assert.Equal(new List<string> { "Motor" }, _help.GetIndexEntriesPerBook("en-US", "BookA"));
        }

        public void Dispose()
        {
            _help.Dispose();
            if (Directory.Exists(_helpFolder))
            {
                Directory.Delete(_helpFolder, true);
            }
        }
    }
}
