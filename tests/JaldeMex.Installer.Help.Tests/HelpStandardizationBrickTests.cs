/*
 * Drives HelpStandardization from the HelpStandardizationBrick namespace against the https help
 * server fixture, with help installed into a unique temporary folder. The first test lists
 * languages, books and sizes while nothing is installed. The second installs English only,
 * switches to offline German and checks where a topic and the landing page are opened. It reads
 * each opened URL from a registered browser that records every URL it is given. Dispose removes
 * the help folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HelpStandardizationBrick;
using Xunit;

namespace JaldeMex.Installer.Help.Tests
{
    /// <summary>
    /// Jobs of HelpStandardizationBrick (002, help version 2) against the help server stand-in over https.
    /// </summary>
    public class HelpStandardizationBrickTests : IClassFixture<HttpsHelpServer>, IDisposable
    {
        private readonly string _helpFolder = Path.Combine(Path.GetTempPath(), "jaldemex-help2-" + Guid.NewGuid().ToString("N"));
        private readonly HelpStandardization _help;

        public HelpStandardizationBrickTests(HttpsHelpServer server)
        {
            // The trailing slash keeps the folder as the base URI; without it, relative paths
            // would resolve against the folder's parent.
            _help = new HelpStandardization(new Uri(_helpFolder + "/"), "Machine Expert", "V1.2")
            {
                OnlineMode = true,
                BaseWebUri = new Uri($"https://localhost:{server.Port}/")
            };
        }

        /// <summary>
        /// Installed books lie under product, version and language inside the help folder.
        /// </summary>
        private string BookFolder(string language) => Path.Combine(_helpFolder, "Machine Expert", "V1.2", language, "BookA");

        [Fact]
        public void ListsAvailableLanguagesAndTheirSizes()
        {
            Assert.Equal(new[] { "de", "en" }, _help.GetAvailableHelpLanguages().OrderBy(language => language));
            Assert.Equal(new[] { "BookA" }, _help.GetAvailableHelpBooks("de"));

            var german = _help.GetExpectedHelpSize(new List<string> { "de" });
            var english = _help.GetExpectedHelpSize(new List<string> { "en" });
            Assert.True(german > 0 && english > 0);
            // With no language list, the expected size is the sum of both languages.
            Assert.Equal(german + english, _help.GetExpectedHelpSize());
            Assert.True(_help.GetCompressedHelpSize(new List<string> { "de" }) > german);
            // Before any install, every reported help state is not installed.
            Assert.All(_help.GetInfoAboutInstalledHelp(), state => Assert.Equal(false, state.InstallationStatus));
        }

        [Fact]
        public void OpensAnInstalledTopicOrFallsBackToEnglishAndOnline()
        {
            // Only English is installed before going offline with German selected, so that the
            // German lookups have to fall back.
            _help.InstallLanguageSpecificHelp(new List<string> { "en" });
            _help.OnlineMode = false;
            _help.HelpLanguage = "de";

            using (var browser = new BrowserStandIn())
            {
                // The German book is not installed: the topic of the English one, found through the book's help items.
                _help.DisplayHelpBookTopic("BookA", "motor");
                Assert.Equal(new Uri(Path.Combine(BookFolder("en"), "motor.htm")), new Uri(browser.NextUrl()));

                // No landing page is installed: the English one on the help server.
                _help.Fallback2Online = true;
                _help.DisplayLandingPage();
                // The landing page URL is built from BaseWebUri, with the space in the product
                // name escaped as %20.
                Assert.Equal(new Uri(_help.BaseWebUri, "Machine%20Expert/V1.2/LandingPages/en/index.htm"), new Uri(browser.NextUrl()));
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(_helpFolder))
            {
                Directory.Delete(_helpFolder, true);
            }
        }
    }
}
