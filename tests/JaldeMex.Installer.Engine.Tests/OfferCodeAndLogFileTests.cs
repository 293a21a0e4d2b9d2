using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Tests;
using Xunit;

namespace JaldeMex.Installer.Engine.Tests
    {
    /// <summary>
    /// Stored local offer codes and the collection of the log files, through the Facade
    /// </summary>
    public class OfferCodeAndLogFileTests : IClassFixture<DownloadServerStandIn>
        {
        private const string Version1 = "SampleSuite_1.0.0.0_2024.1.15.1";
        private const string Code = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
        private readonly DownloadServerStandIn _server;

        public OfferCodeAndLogFileTests(DownloadServerStandIn server)
            {
            _server = server;
            }

        [Fact]
        public void Stored_offer_codes_are_listed_and_unlock_nothing_until_removed()
            {
            using (var facade = new Facade.Facade())
                {
                facade.SetSelectedSource(_server.ProductList);
                facade.SetSelectedVersion(Version1);
                facade.AddLocalOfferCode(Code);
                }
            try
                {
                using (var facade = new Facade.Facade())
                    {
                    facade.SetSelectedSource(_server.ProductList);
                    facade.SetSelectedVersion(Version1);
                    Assert.Equal(Code, Assert.Single(facade.GetLocalOfferCodes()));
                    Assert.DoesNotContain(facade.GetAvailableComponents(), c => c.Name == "SampleExtras");
                    }
                }
            finally
                {
                using (var facade = new Facade.Facade())
                    {
                    facade.DeleteLocalOfferCode(Code);
                    Assert.Empty(facade.GetLocalOfferCodes());
                    }
                }
            }

        [Fact]
        public void Log_files_and_the_database_are_collected_into_a_zip()
            {
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            UpdateLog.CreateLogFile();
            try
                {
                using (var facade = new Facade.Facade())
                    {
                    facade.SetSelectedSource(_server.ProductList);
                    facade.CollectZipAndSaveLogFiles(zip);
                    }
                using (var archive = ZipFile.OpenRead(zip))
                    {
                    var files = archive.Entries.Select(entry => entry.Name).ToList();
                    Assert.Contains("JaldeMexSoftwareInstaller.log", files);
                    Assert.Contains("Configuration.db", files);
                    }
                }
            finally
                {
                File.Delete(zip);
                }
            }
        }
    }
