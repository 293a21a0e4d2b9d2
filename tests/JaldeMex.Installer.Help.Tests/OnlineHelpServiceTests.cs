using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HelpStandardizationBrick;
using JaldeMex.Installer.Tests;
using JaldeMex.Installer.Utilities;
using Xunit;

namespace JaldeMex.Installer.Help.Tests
{
    /// <summary>
    /// The sample catalogue (download server stand-in) whose versions name the help server stand-in: over https, so that the engine
    /// uses help version 2 (HelpStandardizationBrick), or as a content delivery service over http (help version 3, MELSALIO.Help).
    /// Its help download path is a temporary folder.
    /// </summary>
    public class HelpCatalogue : IDisposable
    {
        private readonly HelpServer _helpServer;

        public HelpCatalogue() : this(true) { }

        protected HelpCatalogue(bool https)
        {
            // Giving a certificate folder makes this help server serve https.
            _helpServer = https ? new HelpServer(Path.Combine(DownloadServerStandIn.RepositoryFolder, "stubs", "helpserver", "bin")) : new HelpServer();
            HelpServerUri = new Uri(https ? $"https://localhost:{_helpServer.Port}/" : $"http://127.0.0.1:{_helpServer.Port}/cds/");
            // HelpFolder is set by its property initializer before this body runs, so it is
            // already known here. It is quoted in case the temp path has spaces.
            Catalogue = new DownloadServerStandIn($"--help-server {HelpServerUri} --help-download-path \"{HelpFolder}\"");
        }

        public Uri HelpServerUri { get; }

        public string HelpFolder { get; } = Path.Combine(Path.GetTempPath(), "jaldemex-olh-" + Guid.NewGuid().ToString("N"));

        internal DownloadServerStandIn Catalogue { get; }

        public void Dispose()
        {
            // The catalogue that names the help server is stopped before the help server itself.
            Catalogue.Dispose();
            _helpServer.Dispose();
            if (Directory.Exists(HelpFolder))
            {
                Directory.Delete(HelpFolder, true);
            }
        }
    }

    /// <summary>
    /// This is the http variant, which makes the engine use help version 3.
    /// </summary>
    public sealed class ContentDeliveryServiceCatalogue : HelpCatalogue
    {
        public ContentDeliveryServiceCatalogue() : base(false) { }
    }

    /// <summary>
    /// The help jobs through the Facade as the programs create it, on the first version of the sample catalogue read online;
    /// each test chooses its own help download path (a help action that goes on in the background stays in it).
    /// </summary>
    public abstract class FacadeHelpJobs : IDisposable
    {
        protected const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        protected readonly HelpCatalogue Catalogue;
        protected readonly Engine.Facade.Facade Facade = new Engine.Facade.Facade();
        /// <summary>
        /// Each test has its own help download path, separate from the catalogue's. A help action
        /// still running in the background stays in this folder.
        /// </summary>
        protected readonly string HelpFolder = Path.Combine(Path.GetTempPath(), "jaldemex-olh-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _languages;
        private readonly string _medium = Path.Combine(Path.GetTempPath(), "jaldemex-olh-medium-" + Guid.NewGuid().ToString("N"));

        protected FacadeHelpJobs(HelpCatalogue catalogue, params string[] languages)
        {
            Catalogue = catalogue;
            _languages = languages;
            // Every test starts online on version 1, with the help folder of this instance.
            Facade.SetSelectedSource(SourceMode.Online);
            Facade.SetSelectedVersion(Version1);
            Facade.UpdateHelpDownloadPath(HelpFolder);
        }

        /// <summary>
        /// Subclasses pass the German language first and English second. That is also the sorted
        /// order the tests compare against.
        /// </summary>
        protected string German => _languages[0];

        protected string English => _languages[1];

        /// <summary>
        /// Files that the installed help of a language holds in the help folder.
        /// </summary>
        protected abstract IEnumerable<string> InstalledFiles(string helpFolder, string language);

        /// <summary>
        /// Files that an offline medium holding the whole help has.
        /// </summary>
        protected abstract IEnumerable<string> HelpFilesOnMedium(string medium);

        /// <summary>
        /// Installs and removes help languages as part of executing the selected components.
        /// </summary>
        protected void Execute(string[] languagesToInstall, string[] languagesToRemove)
        {
            Facade.SetSelectedHelpLanguagesForInstallation(languagesToInstall);
            Facade.SetSelectedHelpLanguagesForUninstallation(languagesToRemove);
            Facade.ExecuteComponents();
        }

        [Fact]
        public void ListsAvailableAndInstalledHelpLanguagesAndTheHelpSizeOnAnOfflineMedium()
        {
            // The languages are passed already sorted, so they match the ordered list.
            Assert.Equal(_languages, Facade.GetAvailableHelpLanguages().OrderBy(language => language));
            Assert.Empty(Facade.GetInstalledHelpLanguages());

            // Including help on the offline medium must add between 1 KiB and 100 MiB to the
            // required space.
            var withoutHelp = Facade.GetComponentsRequiredSpace();
            Facade.SetIncludeHelpFilesOfflineMediumCreation(true);
            Assert.InRange(Facade.GetComponentsRequiredSpace() - withoutHelp, 1024, 100 * 1024 * 1024);
        }

        [Fact]
        public void InstallsAHelpLanguageWithTheProductIntoTheChosenFolder()
        {
            var progress = new ConcurrentQueue<int>();  // help version 2 reports also from the threads of its downloads
            Facade.HelpProgressEvent += (sender, e) => progress.Enqueue(e.Progress);
            Facade.GetInstalledHelpLanguages();
            var folder = Path.Combine(HelpFolder, "chosen");
            Facade.UpdateHelpDownloadPath(folder);

            Execute(new[] { German }, new string[0]);

            Assert.Equal(folder, Facade.GetHelpDownloadPath());
            Assert.Equal(new[] { German }, Facade.GetInstalledHelpLanguages());
            Assert.All(InstalledFiles(folder, German), file => Assert.True(File.Exists(file), file));
            // The last progress reported by the help installation is 100.
            Assert.Equal(100, progress.Last());
            Assert.InRange(Facade.GetHelpFilesSizeForDownload(), 0.0001, 1);

            // a language added later is counted alone, without taking off the size of the language already installed
            Execute(new[] { English }, new string[0]);
            Assert.InRange(Facade.GetHelpFilesSizeForDownload(), 0.0001, 1);
        }

        /// <summary>
        /// Whether a progress event of the help installation is where the test cancels it: raised on the thread that installs
        /// the help, at a step after which the brick takes the cancel up.
        /// </summary>
        protected abstract bool IsCancelPoint(Engine.Facade.ProgressEventArgs e);

        [Fact]
        public void EndsTheExecutionWhenTheHelpInstallationIsCancelled()
        {
            // Cancelled from the progress handler, so that the brick's cancel and installation never run at the same time.
            var cancelled = false;
            Facade.HelpProgressEvent += (sender, e) =>
            {
                if (!cancelled && IsCancelPoint(e))
                {
                    cancelled = true;
                    Facade.CancelCurrentDownloadProcess();
                }
            };

            // Execute may throw once it is cancelled, and Record.Exception absorbs that. The
            // one-minute wait turns a hang into a failure.
            Assert.True(Task.Run(() => Record.Exception(() => Execute(new[] { German }, new string[0]))).Wait(TimeSpan.FromMinutes(1)), "the execution waits for the help");
            // Help version 3 ends the cancelled installation in the background; it frees the help sources last.
            Assert.True(SpinWait.SpinUntil(() => !MELSALIO.Help.HelpStandardization.IsLocked, TimeSpan.FromMinutes(1)), "the help installation ends");
            Assert.True(cancelled);
            // A cancelled installation leaves no language installed.
            Assert.Empty(Facade.GetInstalledHelpLanguages());
        }

        [Fact]
        public void RemovesAHelpLanguage()
        {
            // Both languages are installed first. German is then removed in a separate execution,
            // and English must survive it.
            Execute(new[] { German, English }, new string[0]);

            Execute(new string[0], new[] { German });

            Assert.Equal(new[] { English }, Facade.GetInstalledHelpLanguages());
            Assert.All(InstalledFiles(HelpFolder, German), file => Assert.False(File.Exists(file), file));
            Assert.All(InstalledFiles(HelpFolder, English), file => Assert.True(File.Exists(file), file));
        }

        [Fact]
        public void PutsTheWholeHelpOnAnOfflineMedium()
        {
            Facade.SetIncludeHelpFilesOfflineMediumCreation(true);

            Facade.CreateOfflineMedium(_medium, false);

            Assert.All(HelpFilesOnMedium(_medium), file => Assert.True(File.Exists(file), file));
        }

        public void Dispose()
        {
            // The Facade is disposed before its help folder and medium are deleted.
            Facade.Dispose();
            // Folders that a test never created are skipped.
            foreach (var folder in new[] { HelpFolder, _medium }.Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }
        }
    }

    /// <summary>
    /// Help version 2 (HelpStandardizationBrick) from the https help server; a host displays help through the brick's instance
    /// that the engine configured.
    /// </summary>
    public class HelpStandardizationV2Tests : FacadeHelpJobs, IClassFixture<HelpCatalogue>
    {
        /// <summary>
        /// The languages are passed in sorted order, "de" before "en".
        /// </summary>
        public HelpStandardizationV2Tests(HelpCatalogue catalogue) : base(catalogue, "de", "en") { }

        protected override IEnumerable<string> InstalledFiles(string helpFolder, string language)
        {
            var languageFolder = Path.Combine(helpFolder, "Machine Expert", "V1.2", language);
            return new[] { Path.Combine(languageFolder, "BookA", "motor.htm"), Path.Combine(languageFolder, "_search", "search_data.min.js"),
                           Path.Combine(languageFolder, "_search", "index_data.min.js") };
        }

        protected override IEnumerable<string> HelpFilesOnMedium(string medium)
        {
            var versionFolder = Path.Combine(medium, "Machine Expert", "V1.2");
            return new[] { Path.Combine(versionFolder, "HelpBrick-sitemap.xml"), Path.Combine(versionFolder, "de", "BookA.zip"), Path.Combine(versionFolder, "en", "BookA.zip") };
        }

        /// <summary>
        /// The brick's instance as the engine configured it for the selected version.
        /// </summary>
        private HelpStandardization ConfiguredHelp()
        {
            // The languages are requested first so that the engine has configured the static
            // instance for the selected version.
            Facade.GetAvailableHelpLanguages();
            return HelpStandardization.Instance;
        }

        /// <summary>
        /// The engine installs this help in a task of the thread pool. The brick reports its downloads from the thread of its download
        /// channel, which a cancel, reading the help's site map again through that channel, would wait for.
        /// </summary>
        protected override bool IsCancelPoint(Engine.Facade.ProgressEventArgs e) => Thread.CurrentThread.IsThreadPoolThread;

        [Fact]
        public void InstallsHelpOfAVersionAgainAfterTheHelpOfAnotherVersionWasShown()
        {
            // Help is shown for version 1, then version 2, then version 1 again. The installation
            // must still land in version 1.
            Facade.GetAvailableHelpLanguages();
            Facade.SetSelectedVersion("SampleSuite_2.0.0.0_2024.6.3.2");
            Facade.GetAvailableHelpLanguages();
            Facade.SetSelectedVersion(Version1);

            // Running this in a task with a one-minute limit turns a hang into a failure.
            Assert.True(Task.Run(() => Execute(new[] { German }, new string[0])).Wait(TimeSpan.FromMinutes(1)), "the execution waits for the help");
            Assert.Equal(new[] { German }, Facade.GetInstalledHelpLanguages());
        }

        [Fact]
        public void CancelsAnExecutionThatTouchedNoHelp()
        {
            // Cancelling with no help action started must not throw.
            Facade.CancelCurrentDownloadProcess();
        }

        [Fact]
        public void FallsBackToTheEnglishLandingPageOfTheHelpServer()
        {
            var help = ConfiguredHelp();
            // German is requested, but the landing page falls back to the English one on the help
            // server.
            help.HelpLanguage = "de";

            Assert.Equal(new Uri(Catalogue.HelpServerUri, "Machine%20Expert/V1.2/LandingPages/en/index.htm"), help.GetLandingPageUrl());
        }

        [Fact]
        public void OpensAHelpTopicInTheDefaultBrowser()
        {
            using (var browser = new BrowserStandIn())
            {
                ConfiguredHelp().DisplayHelpBookTopic("BookA", "motor");

                // The topic opens from the server under the English folder.
                Assert.Equal(new Uri(Catalogue.HelpServerUri, "Machine%20Expert/V1.2/en/BookA/motor.htm"), new Uri(browser.NextUrl()));
            }
        }
    }

    /// <summary>
    /// Help version 3 (MELSALIO.Help) from the content delivery service.
    /// </summary>
    public class HelpStandardizationV3Tests : FacadeHelpJobs, IClassFixture<ContentDeliveryServiceCatalogue>
    {
        /// <summary>
        /// The full language tags, in sorted order.
        /// </summary>
        public HelpStandardizationV3Tests(ContentDeliveryServiceCatalogue catalogue) : base(catalogue, "de-DE", "en-US") { }

        protected override IEnumerable<string> InstalledFiles(string helpFolder, string language)
        {
            // The two-letter prefix of the tag names the book file. For example, "de-DE" gives
            // b-de-BookA.zip.
            return new[] { Path.Combine(helpFolder, "books", $"b-{language.Substring(0, 2)}-BookA.zip") };
        }

        protected override IEnumerable<string> HelpFilesOnMedium(string medium)
        {
            return new[] { Path.Combine(medium, "books", "b-de-BookA.zip"), Path.Combine(medium, "books", "b-en-BookA.zip"),
                           Path.Combine(medium, "metadata", "allCollections.json"), Path.Combine(medium, "frontend.zip") };
        }

        /// <summary>
        /// The brick installs in a task of its own and takes a cancel up once it reports the progress of its first book.
        /// </summary>
        protected override bool IsCancelPoint(Engine.Facade.ProgressEventArgs e) => e.Progress > 0;
    }
}
