/*
 * Builds SECO packages as zip files on disk and reads them back through SecoFile: the
 * META-INF/manifest.xml entry supplies the meta information, and the other entries are looked up
 * as artifacts. Package identification is compared across separately built files that differ only
 * in version.
 */
using System;
using System.IO;
using System.IO.Compression;
using Evberen.XO.Seco;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class SecoTests
    {
        /// <summary>
        /// Each call writes a new zip under a GUID name in the temp folder, holding the given
        /// manifest and one dummy library entry.
        /// </summary>
        internal static string MakeSeco(string manifestXml)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".seco");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("META-INF/manifest.xml").Open()))
                    writer.Write(manifestXml);
                using (var writer = new StreamWriter(zip.CreateEntry("content/TestLib.library").Open()))
                    writer.Write("library");
            }
            return path;
        }

        /// <summary>
        /// The version text is inserted unchanged, so callers can pass prefixed forms such as
        /// v1.2.3.4.
        /// </summary>
        private static string Manifest(string version) =>
            "<SecoPackage REV=\"4\"><Name>TestLib</Name><Vendor>Test</Vendor><Version>" + version + "</Version>" +
            "<Category>Libraries</Category><Description>Test package</Description>" +
            "<IsProgrammingSystemRelevant>true</IsProgrammingSystemRelevant>" +
            "<RelevantFor Tool=\"SoMM\" MinVersion=\"2.0\" MaxVersion=\"3.0\"/>" +
            "<Requirements><Requires type=\"all\"><Seco Name=\"Base\" MinVersion=\"1.0\"/></Requires></Requirements>" +
            "</SecoPackage>";

        [Fact]
        public void OpenSecoPackageAndReadItsMetaInformation()
        {
            var seco = new SecoFile(MakeSeco(Manifest("v1.2.3.4")));
            var meta = seco.MetaInformation;

            Assert.Equal("TestLib", meta.Name);
            // The leading v of the manifest version is tolerated and the rest is parsed into a
            // four-part Version.
            Assert.Equal(new Version(1, 2, 3, 4), meta.Version);
            Assert.Equal("Test", meta.Vendor);
            Assert.Equal("Libraries", meta.Category);
            // RelevantFor gives SoMM the range 2.0 to 3.0, so 2.5 falls inside it and 3.1 outside.
            Assert.True(meta.IsRelevantFor("SoMM", new Version(2, 5)));
            Assert.False(meta.IsRelevantFor("SoMM", new Version(3, 1)));
            Assert.Equal("Base", meta.Requirements.Items[0].Items[0].Name);
            // Open returns a disposable view of the archive in which artifact paths are the zip
            // entry names.
            using (var open = seco.Open())
                Assert.True(open.ContainsArtifact("content/TestLib.library"));
        }

        [Fact]
        public void PackagesWithEqualNameVersionVendorAndCategoryHaveTheSameIdentification()
        {
            var first = new SecoFile(MakeSeco(Manifest("1.2.3.4")));

            // Two distinct files with the same manifest count as the same package; changing only
            // the last version part from 4 to 5 breaks the match.
            Assert.True(first.HasSamePackageIdentification(new SecoFile(MakeSeco(Manifest("1.2.3.4")))));
            Assert.False(first.HasSamePackageIdentification(new SecoFile(MakeSeco(Manifest("1.2.3.5")))));
            Assert.False(first.MetaInformation.Identification == null);
        }
    }
}
