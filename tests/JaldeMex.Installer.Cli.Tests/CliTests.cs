/*
 * Runs the command-line program inside the test process and checks its commands against the
 * catalogue of the server fixture. Run redirects Console.Out into a StringWriter, puts an
 * ExitRecorder into Program's environment manager and into a new command handler, calls
 * Program.Main, and returns the printed text with the exit code asked for. ExitRecorder turns each
 * Exit call into an ExitException, which Run catches so the test process keeps running. Because
 * Run replaces static fields on Program and the process-wide Console.Out, the assembly attribute
 * makes the tests of every class in this assembly run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Engine.Facade;
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMex.Installer.Cli.Tests
{
    /// <summary>
    /// The command-line program's commands, run through Program.Main with the real Facade against the sample catalogue.
    /// </summary>
    public class CliTests : IClassFixture<DownloadServerStandIn>
    {
        /// <summary>
        /// Shared by all tests of the class; it serves the catalogue used by the online listings
        /// and gives folder paths for the offline ones.
        /// </summary>
        private readonly DownloadServerStandIn _server;

        public CliTests(DownloadServerStandIn server)
        {
            _server = server;
        }

        /// <summary>
        /// Stands in for Environment.Exit: records the first exit code and ends the command as Exit would.
        /// </summary>
        private sealed class ExitRecorder : IEnvironmentManager
        {
            /// <summary>
            /// Stays null when the command never called Exit, which the tests read as success.
            /// </summary>
            public int? ExitCode { get; private set; }

            public void Exit(int exitCode)
            {
                // Keeps the first code. If Exit(-1) is followed by another Exit while the command
                // unwinds, -1 is still what Run reports.
                ExitCode = ExitCode ?? exitCode;
                // Throwing ends the command at the Exit call, as ending the process would; without
                // it the code after Exit would keep running.
                throw new ExitException();
            }
        }

        /// <summary>
        /// Private, so Run's catch handles only the recorder's signal and lets any other exception
        /// from the program reach the test.
        /// </summary>
        private sealed class ExitException : Exception
        {
        }

        /// <summary>
        /// Runs `JaldeMex.Installer.Cli.exe ARGS --ignoreDigitalSignatureCheckNotification true` (nothing is signed here);
        /// returns what it printed and the exit code it asked for (null: none).
        /// </summary>
        internal static (string Output, int? ExitCode) Run(params string[] args)
        {
            var exits = new ExitRecorder();
            var output = new StringWriter();
            // Saved so the finally can put the real console back.
            var console = Console.Out;
            Console.SetOut(output);
            // The same recorder goes to both Program and the handler, so an exit asked for by
            // either one is recorded.
            Program._environmentManager = exits;
            Program._base = new CommandHandler(new Facade(), new ConsoleManager(), exits);
            try
            {
                // The flag goes after the caller's arguments. For example, Run("--help") passes
                // "--help", "--ignoreDigitalSignatureCheckNotification", "true".
                Program.Main(args.Concat(new[] { "--ignoreDigitalSignatureCheckNotification", "true" }).ToArray());
            }
            catch (ExitException)
            {
                // When Exit cut the command short, the handler is disposed here before Run
                // returns.
                Program._base.Dispose();
            }
            finally
            {
                // Runs whether or not Main threw, so later output goes to the real console again.
                Console.SetOut(console);
            }
            return (output.ToString(), exits.ExitCode);
        }

        [Fact]
        public void HelpListsTheCommandsAndTheOptionsOfACommand()
        {
            var help = Run("--help");
            Assert.Null(help.ExitCode);
            Assert.Contains("Get-AvailableProducts", help.Output);
            Assert.Contains("Collect-LogFiles", help.Output);

            // "--help" after a command name prints that command's own options instead of the
            // command list.
            var commandHelp = Run("Get-AvailableSets", "--help");
            Assert.Null(commandHelp.ExitCode);
            Assert.Contains("Help Information for Command: Get-AvailableSets", commandHelp.Output);
            Assert.Contains("--productBuild", commandHelp.Output);
        }

        [Fact]
        public void WrongCommandMissingOptionOrWrongSourceIsRefused()
        {
            // Each of the three wrong inputs must give exit code -1 and its own message.
            var wrongCommand = Run("Get-Everything");
            Assert.Equal(-1, wrongCommand.ExitCode);
            Assert.Contains("Not supported command: Get-Everything", wrongCommand.Output);

            var missingOption = Run("Get-AvailableVersions");
            Assert.Equal(-1, missingOption.ExitCode);
            Assert.Contains("Not specified value for required argument productId", missingOption.Output);

            var wrongSource = Run("Get-AvailableProducts", "--source", Path.Combine(_server.Folder, "missing", "ProductList.sepl"));
            Assert.Equal(-1, wrongSource.ExitCode);
            Assert.Contains(Properties.Resources.LocalRepositoryPathNotValid, wrongSource.Output);
        }

        [Fact]
        public void PrintsTheInstallerVersion()
        {
            var run = Run("Get-MEIVersionNumber");
            Assert.Null(run.ExitCode);
            Assert.Matches(Properties.Resources.MEIVersionNumber + @"\d+(\.\d+){3}", run.Output);
        }

        [Fact]
        public void ListsInstalledProducts()
        {
            var run = Run("Get-InstalledProductList");
            Assert.Null(run.ExitCode);
            // Only the header row is checked, since what is installed depends on the other tests.
            Assert.Matches("Product Name +Product Id +Product Version +Product Build", run.Output);
        }

        [Fact]
        public void ListsAvailableProducts()
        {
            var run = Run("Get-AvailableProducts");
            Assert.Null(run.ExitCode);
            Assert.Contains("SampleSuite", run.Output);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ListsAvailableVersionsOnlineAndFromAnOfflineFolder(bool offline)
        {
            // The offline case reads ProductList.sepl from the catalogue folder and the online
            // case uses the default source; both must list the same two versions with their
            // builds.
            var run = offline
                ? Run("Get-AvailableVersions", "--productId", "SampleSuite", "--source", Path.Combine(_server.CatalogueFolder, "ProductList.sepl"))
                : Run("Get-AvailableVersions", "--productId", "SampleSuite");
            Assert.Null(run.ExitCode);
            Assert.Matches(@"Sample Suite +2\.0\.0\.0 +2024\.6\.3\.2", run.Output);
            Assert.Matches(@"Sample Suite +1\.0\.0\.0 +2024\.1\.15\.1", run.Output);
        }

        [Fact]
        public void ListsAvailableComponentsWithoutLockedOnes()
        {
            var run = Run("Get-AvailableComponents", "--productId", "SampleSuite", "--productVersion", "1.0.0.0");
            Assert.Null(run.ExitCode);
            Assert.Contains("SampleTool_1.0.0.0_2024.1.15.1", run.Output);
            Assert.Contains("SampleLibraries_1.0.0.0_2024.1.15.1", run.Output);
            // The locked SampleExtras component must not appear among the available components.
            Assert.DoesNotContain("SampleExtras", run.Output);
        }

        [Fact]
        public void ListsAvailableSets()
        {
            var run = Run("Get-AvailableSets", "--productId", "SampleSuite");
            Assert.Null(run.ExitCode);
            Assert.Contains("Essentials", run.Output);
        }

        [Fact]
        public void ListsAvailableAddOns()
        {
            var run = Run("Get-AvailableAddOns", "--productId", "SampleSuite", "--productVersion", "1.0.0.0");
            Assert.Null(run.ExitCode);
            Assert.Contains("SampleAddOn_1.0.0.0_2024.2.1.1", run.Output);
        }

        [Fact]
        public void ListsNoCdsPackagesOfAVersionNotInstalled()
        {
            // A product that is not installed gives exit code -1, yet the output still has the
            // AvailableCDSPackages heading.
            var run = Run("Get-AvailableCDSPackages", "--productId", "NotInstalled", "--productVersion", "1.0.0.0");
            Assert.Equal(-1, run.ExitCode);
            Assert.Contains(Properties.Resources.AvailableCDSPackages, run.Output);
        }

        [Fact]
        public void ListsLocalOfferCodes()
        {
            var run = Run("Get-AvailableLocalOfferCodes");
            Assert.Null(run.ExitCode);
            Assert.Matches("Number +Local Offer Code", run.Output);
        }

        [Fact]
        public void LocalOfferCodesAreRefused()
        {
            // "loc" activates a code for a product version; both it and Import-LocalOfferCode
            // refuse this code with NotValidLoc.
            var activate = Run("loc", "--code", "QAZ2WSX3EDC4RFV5TGB6YHN7UJ", "--productId", "SampleSuite", "--productVersion", "1.0.0.0");
            Assert.Equal(-1, activate.ExitCode);
            Assert.Contains(Properties.Resources.NotValidLoc, activate.Output);

            var import = Run("Import-LocalOfferCode", "--code", "QAZ2WSX3EDC4RFV5TGB6YHN7UJ");
            Assert.Equal(-1, import.ExitCode);
            Assert.Contains(Properties.Resources.NotValidLoc, import.Output);
        }
    }
}
