/*
 * Installs, queries and uninstalls repository items of unpacked component packages and package
 * manifests through the running repository service. RepositoryServiceFixture lays out the
 * service's executable, config and remoting assembly under Folder/RepositoryService/V3.5/Common
 * and starts it once for the class through Handler. On Dispose it shuts the service down and
 * deletes both that folder and the product's shared settings folder. Each test builds its archives
 * from inline manifests and texts with Unpack and hands the items to BaseSecoHandler or
 * CDSPackageHandler. It then checks the result code, followed by availability through a fresh
 * BaseSecoHandler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JaldeMex.Installer.Compression.Zip;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.CDSPackage;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.RepositoryService.Client;
using Seco.Common.RemotingTypes;
using Xunit;

namespace JaldeMex.RepositoryService.Tests
{
    /// <summary>
    /// Lays the built repository service stand-in out as installed (RepositoryService/&lt;CODESYS version&gt;/Common)
    /// and starts it through the client, as the engine does; the product's repositories are removed at the end.
    /// </summary>
    public sealed class RepositoryServiceFixture : IDisposable
    {
        /// <summary>
        /// Names the version folder used both by the layout and by StartUp; the WCF test reuses it
        /// to reach the same service.
        /// </summary>
        public const string CodesysVersion = "V3.5";
        /// <summary>
        /// Unique per fixture, so the archives and unpacked folders of one run never meet those of
        /// another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "RepositoryServiceTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The product name carries a fresh GUID, so the repositories created for it belong to this
        /// run alone and can be deleted on Dispose.
        /// </summary>
        public readonly TargetConfiguration Target = new TargetConfiguration("RepositoryServiceTests " + Guid.NewGuid().ToString("N"), new Version(2, 0, 0, 0), new List<string> { "en" });
        public readonly RepositoryServiceHandler Handler = new RepositoryServiceHandler();

        public RepositoryServiceFixture()
        {
            // Taken before anything is laid out or started.
            JaldeMex.Installer.Tests.MachineStateLock.Acquire();
            // CreateDirectory also creates the missing parent folders; FullName gives the absolute
            // path the files are copied into.
            var common = Directory.CreateDirectory(Path.Combine(Folder, "RepositoryService", CodesysVersion, "Common")).FullName;
            // The three files come from the test's output folder; File.Copy throws if one is
            // missing there, which fails the fixture before any test runs.
            foreach (var file in new[] { "JaldeMex.RepositoryService.exe", "JaldeMex.RepositoryService.exe.config", "Seco.Common.RemotingTypes.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(common, file));
            // Started with the root folder and the version folder name, so it runs the service
            // laid out just above.
            Handler.StartUp(Folder, CodesysVersion, Target.ProductName, Target.ProductVersion);
        }

        public void Dispose()
        {
            // Shut down before the folder is deleted, since Windows doesn't allow deleting the
            // files of a running executable.
            Handler.ShutDown();
            Directory.Delete(Folder, true);
            // The product's shared settings folder, found through the unique product name, is
            // removed with its contents if it exists.
            var repositories = SpecialFolders.getProductSharedSettingsPath(Target.ProductName);
            if (repositories.Exists)
                repositories.Delete(true);
        }
    }

    public class RepositoryServiceTests : IClassFixture<RepositoryServiceFixture>
    {
        private const string DeviceXml =
            "<DeviceDescription xmlns=\"http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd\"><Device><DeviceIdentification>" +
            "<Type>4096</Type><Id>1234 0001</Id><Version>1.0.0.0</Version></DeviceIdentification><DeviceInfo><Name>Test Device</Name></DeviceInfo></Device></DeviceDescription>";

        private const string ModuleXml =
            "<SmartTemplateModule><ModuleIdentification><Title>Pump</Title><Version>1.0.0.0</Version><Vendor>Test</Vendor></ModuleIdentification></SmartTemplateModule>";

        private readonly RepositoryServiceFixture fixture;

        public RepositoryServiceTests(RepositoryServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Fixed package data with the given installation items inserted; an empty string yields a
        /// package with no items.
        /// </summary>
        private static string SecoManifest(string items) =>
            "<SecoPackage REV=\"4\"><Name>TestComponent</Name><Vendor>Test</Vendor><Version>1.0.0.0</Version><Build>1.0.0.1</Build>" +
            "<Category>Libraries</Category><Description>Test package</Description><IsProgrammingSystemRelevant>true</IsProgrammingSystemRelevant>" +
            "<InstallationItems>" + items + "</InstallationItems></SecoPackage>";

        /// <summary>
        /// targetFolder becomes the default value of target directory 1, which a File item refers
        /// to as $1; all items go into the only component.
        /// </summary>
        private static string PackageManifest(string targetFolder, string items) =>
            "<Package><General><Id>{5E0A2F3C-0000-4000-8000-000000000001}</Id><Version>1.0.0.0</Version><Name>Test</Name><Vendor>V</Vendor></General>" +
            "<TargetDirectoryDefinitions><TargetDirectoryDefinition><Id>1</Id><DefaultValue>" + targetFolder + "</DefaultValue></TargetDirectoryDefinition></TargetDirectoryDefinitions>" +
            "<Components><Component><General><Id>1</Id><Name>Default</Name></General><Items>" + items + "</Items></Component></Components></Package>";

        /// <summary>Builds an archive from (entry, text) pairs and unpacks it with the installer's zip layer, as the engine does.</summary>
        private string Unpack(string extension, params string[] entriesAndTexts)
        {
            // Archive named by a GUID plus the given extension in the fixture folder;
            // entriesAndTexts alternates entry name and text, so it must hold an even count, or i
            // + 1 runs past the last index.
            string archive = Path.Combine(fixture.Folder, Guid.NewGuid() + extension);
            using (var zip = new ZipArchive(File.Create(archive), ZipArchiveMode.Create))
                for (int i = 0; i < entriesAndTexts.Length; i += 2)
                    using (var writer = new StreamWriter(zip.CreateEntry(entriesAndTexts[i]).Open()))
                        writer.Write(entriesAndTexts[i + 1]);
            // Unpacked next to the archive; OverwriteSilently replaces any file already there.
            string directory = archive + ".unpacked";
            using (var zip = Installer.Compression.Zip.ZipFile.Read(archive))
                zip.ExtractAll(directory, ExtractExistingFileAction.OverwriteSilently);
            return directory;
        }

        private ItemAvailability Availability(IRepositoryServiceHandler handler, InstallationItem item)
        {
            // A fresh BaseSecoHandler per query, disposed once the availability for the fixture's
            // target and the given handler is read.
            using (var seco = new BaseSecoHandler())
                return seco.GetItemAvailabilityForTargetConfiguration(fixture.Target, item, handler);
        }

        [Fact]
        public void InstallAskAndUninstallLibraryDeviceAndSmartTemplateOfSecoComponent()
        {
            string directory = Unpack(".seco",
                "META-INF/manifest.xml", SecoManifest(
                    "<InstallationItem DisplayName=\"TestLib\" ArtifactType=\"Library\" UniqueId=\"TestLib\" LocalPath=\"content/TestLib.library\"/>" +
                    "<InstallationItem DisplayName=\"Device\" ArtifactType=\"DeviceDescription\" UniqueId=\"Device\" LocalPath=\"content/Device.xml\"/>" +
                    "<InstallationItem DisplayName=\"Pump\" ArtifactType=\"SmartTemplateModule\" UniqueId=\"Pump\" LocalPath=\"smarttemplate/Pump.st-module\"/>"),
                "content/TestLib.library", "library",
                "content/Device.xml", DeviceXml,
                "smarttemplate/Pump.st-module", ModuleXml);
            // The manifest is read back from the unpacked folder, so the items are the ones the
            // installer sees.
            var manifest = SecoPackage.ReadManifestFromString(File.ReadAllText(Path.Combine(directory, "META-INF", "manifest.xml")));

            using (var seco = new BaseSecoHandler())
            {
                foreach (var item in manifest.InstallationItems)
                {
                    // Each item is installed and at once checked as available; install also
                    // rewrites the item's UniqueId and DisplayName from the file content.
                    var result = seco.InstallItem(directory, fixture.Target, item, SecoPackage.ConvertManifestToXmlDocument(manifest), fixture.Handler);
                    Assert.Equal(RepositoryActionResult.Success, result.RepositoryActionResult);
                    Assert.Equal(ItemAvailability.Available, Availability(fixture.Handler, item));
                }
                // Before install the ids were TestLib, Device and Pump; the library keeps its id,
                // the device gets Type, Id and Version joined by spaces, and the module gets
                // Title, Version and Vendor.
                Assert.Equal(new[] { "TestLib", "4096 1234 0001 1.0.0.0", "Pump, 1.0.0.0 (Test)" }, manifest.InstallationItems.Select(i => i.UniqueId));
                Assert.Equal("Test Device", manifest.InstallationItems[1].DisplayName);

                // Uninstalling in the same order, with the rewritten ids, makes each item
                // unavailable again.
                foreach (var item in manifest.InstallationItems)
                {
                    Assert.Equal(RepositoryActionResult.Success, seco.UninstallItem(fixture.Target, item, fixture.Handler).RepositoryActionResult);
                    Assert.Equal(ItemAvailability.NotAvailable, Availability(fixture.Handler, item));
                }
            }
        }

        [Fact]
        public void InstallAskAndUninstallLibraryDeviceAndFileOfCdsPackage()
        {
            // Folder given as target directory 1; it doesn't exist before install and must be gone
            // after uninstall.
            string targetFolder = Path.Combine(fixture.Folder, "Files");
            // The device Id is changed to 1234 0002 so that this device differs from the one the
            // component package test installs into the same repositories.
            string directory = Unpack(".package",
                "package.manifest", PackageManifest(targetFolder,
                    "<Library><Path>lib/CdsLib.library</Path></Library><DeviceDescription><Path>dev/CdsDevice.xml</Path></DeviceDescription>" +
                    "<File><TargetFolder>$1</TargetFolder><Path>files/readme.txt</Path><IgnoreArchiveFolder>true</IgnoreArchiveFolder></File>"),
                "lib/CdsLib.library", "library",
                "dev/CdsDevice.xml", DeviceXml.Replace("1234 0001", "1234 0002"),
                "files/readme.txt", "read me");
            var package = Package.ReadManifestFromString(File.ReadAllText(Path.Combine(directory, "package.manifest")));
            // The items come in manifest order: library, device description, file; availability is
            // asked only for the first two.
            var items = package.Components.Single().Items.InstallableItems.ToList();
            // Builds the query item that the availability check takes: a library is asked as a
            // library, and anything else as a device description, which is why it is applied only
            // to the first two items.
            Func<PackageComponentItem, InstallationItem> asked = item => new InstallationItem
            {
                ArtifactType = item is PackageComponentItemsLibrary ? ArtifactType.Library : ArtifactType.DeviceDescription,
                UniqueId = item.UniqueId
            };

            using (var cds = new CDSPackageHandler(fixture.Handler) { BaseSecoHandler = new BaseSecoHandler() })
            {
                // Each item, the file included, installs successfully; the library's id comes from
                // its file name and the device's from its description.
                Assert.All(items, item => Assert.Equal(RepositoryActionResult.Success, cds.InstallItem(directory, fixture.Target, item, package).RepositoryActionResult));
                Assert.Equal(new[] { "CdsLib", "4096 1234 0002 1.0.0.0" }, items.Take(2).Select(i => i.UniqueId));
                Assert.All(items.Take(2), item => Assert.Equal(ItemAvailability.Available, Availability(fixture.Handler, asked(item))));
                // IgnoreArchiveFolder puts readme.txt straight into the target folder instead of
                // under files/.
                Assert.Equal("read me", File.ReadAllText(Path.Combine(targetFolder, "readme.txt")));

                Assert.All(items, item => Assert.Equal(RepositoryActionResult.Success, cds.UninstallItem(fixture.Target, item, package).RepositoryActionResult));
                Assert.All(items.Take(2), item => Assert.Equal(ItemAvailability.NotAvailable, Availability(fixture.Handler, asked(item))));
                // Uninstalling the file item removes the target folder as well.
                Assert.False(Directory.Exists(targetFolder));
            }
        }

        [Fact]
        public void FileMissingFromPackageIsReportedAsTheEngineReadsAFailureAndNotInstalled()
        {
            // The manifest names content/Gone.library, but the archive holds no such entry; the
            // same holds for dev/Gone.xml below.
            string secoDirectory = Unpack(".seco", "META-INF/manifest.xml", SecoManifest(
                "<InstallationItem DisplayName=\"Gone\" ArtifactType=\"Library\" UniqueId=\"Gone\" LocalPath=\"content/Gone.library\"/>"));
            var item = SecoPackage.ReadManifestFromString(File.ReadAllText(Path.Combine(secoDirectory, "META-INF", "manifest.xml"))).InstallationItems.Single();
            string packageDirectory = Unpack(".package", "package.manifest", PackageManifest(fixture.Folder, "<DeviceDescription><Path>dev/Gone.xml</Path></DeviceDescription>"));
            var package = Package.ReadManifestFromString(File.ReadAllText(Path.Combine(packageDirectory, "package.manifest")));

            // cds gets seco as its BaseSecoHandler, and the using blocks dispose cds before seco.
            using (var seco = new BaseSecoHandler())
            using (var cds = new CDSPackageHandler(fixture.Handler) { BaseSecoHandler = seco })
            {
                // BasicComponentHandler records no item whose result is ConflictingItemFound ("File not found in SECO"),
                // CdsPackageInstaller none whose result is IOException ("file not found in CoDeSys package").
                Assert.Equal(RepositoryActionResult.ConflictingItemFound, seco.InstallItem(secoDirectory, fixture.Target, item, null, fixture.Handler).RepositoryActionResult);
                Assert.Equal(RepositoryActionResult.IOException, cds.InstallItem(packageDirectory, fixture.Target, package.Components.Single().Items.InstallableItems.Single(), package).RepositoryActionResult);
                // The failed library install leaves the item unavailable.
                Assert.Equal(ItemAvailability.NotAvailable, Availability(fixture.Handler, item));
            }
        }

        [Fact]
        public void StartUpConnectsOverWcfToTheServiceAlreadyRunning()
        {
            // A second handler, started with the same folder, version and product while the
            // fixture's service is already running.
            var handler = new RepositoryServiceHandler();
            handler.StartUp(fixture.Folder, RepositoryServiceFixture.CodesysVersion, fixture.Target.ProductName, fixture.Target.ProductVersion, true);
            string directory = Unpack(".seco", "META-INF/manifest.xml", SecoManifest(""), "content/WcfLib.library", "library");
            // The item has no UniqueId; install sets it from the file name, WcfLib.
            var item = new InstallationItem { ArtifactType = ArtifactType.Library, LocalPath = "content/WcfLib.library" };

            // Waits for the service, then checks that this handler talks to it through a
            // WcfServiceProxy client.
            Assert.True(handler.WaitForRepositoryServiceIsPresent(1000));
            Assert.IsType<WcfServiceProxy>(handler.ServiceClient);
            using (var seco = new BaseSecoHandler())
            {
                Assert.Equal(RepositoryActionResult.Success, seco.InstallItem(directory, fixture.Target, item, null, handler).RepositoryActionResult);
                Assert.Equal("WcfLib", item.UniqueId);
                // Availability is asked through the fixture's handler, so both handlers see the
                // same repository.
                Assert.Equal(ItemAvailability.Available, Availability(fixture.Handler, item));
                Assert.Equal(RepositoryActionResult.Success, seco.UninstallItem(fixture.Target, item, handler).RepositoryActionResult);
                // A second uninstall of the same item reports ItemNotFound.
                Assert.Equal(RepositoryActionResult.ItemNotFound, seco.UninstallItem(fixture.Target, item, handler).RepositoryActionResult);
            }
        }
    }
}
