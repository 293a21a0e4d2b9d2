/*
 * Tests a zip archive class by building a small archive from a temporary folder and checking how
 * it lists, appends, extracts and looks up entries. CreateZip writes two files under a source
 * folder and a manifest beside it, then packs them under the content and META-INF prefixes. Each
 * test calls CreateZip and then reopens the archive with ZipFile.Read. xUnit creates a new
 * instance for each test, so each test gets its own random temporary folder, and Dispose deletes
 * that folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JaldeMex.Installer.Compression.Zip;
using Xunit;

namespace JaldeMex.Installer.Data.Tests
{
    public class ZipTests : IDisposable
    {
        /// <summary>
        /// The folder has a random name and is not created here; the first CreateDirectory call in
        /// CreateZip creates it along with its subfolders.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Zips a folder (META-INF/manifest.xml, content/a.txt, content/sub/b.bin) as the firmware handler repackages one.
        /// </summary>
        private string CreateZip()
        {
            var source = Path.Combine(folder, "source");
            // One call creates folder, source and source/sub, because CreateDirectory also makes
            // any missing parent folders.
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "hello");
            File.WriteAllBytes(Path.Combine(source, "sub", "b.bin"), new byte[200000]);
            // The manifest is written outside source so that AddDirectory does not pick it up, and
            // it is added under its own prefix instead.
            File.WriteAllText(Path.Combine(folder, "manifest.xml"), "<manifest/>");

            var zipPath = Path.Combine(folder, "package.zip");
            using (var zip = new ZipFile(zipPath))
            {
                // Every file under source gets an entry name starting with content/, keeping its
                // relative path, so b.bin becomes content/sub/b.bin.
                zip.AddDirectory(source, "content");
                zip.AddFile(Path.Combine(folder, "manifest.xml"), "META-INF");
                zip.Save();
            }

            return zipPath;
        }

        /// <summary>
        /// Runs after each test and removes everything that CreateZip and the extractions wrote,
        /// including the archive itself.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CreatesZipOfFolder()
        {
            var zipPath = CreateZip();
            using (var zip = ZipFile.Read(zipPath))
            {
                Assert.Equal(new[] { "content/a.txt", "content/sub/b.bin", "META-INF/manifest.xml" }, zip.Select(l => l.FileName).OrderBy(l => l));
                // The expected total is 5 bytes for "hello", plus 200000 for b.bin, plus 11 for
                // "<manifest/>", giving 200016.
                Assert.Equal(200016, zip.Where(l => !l.IsDirectory).Sum(l => l.UncompressedSize));
            }

            // a file added to the existing archive joins its entries
            using (var zip = new ZipFile(zipPath))
            {
                zip.AddFile(Path.Combine(folder, "manifest.xml"), "copy");
                zip.Save();
            }
            using (var zip = ZipFile.Read(zipPath))
            {
                Assert.Equal(new[] { "content/a.txt", "content/sub/b.bin", "copy/manifest.xml", "META-INF/manifest.xml" }, zip.Select(l => l.FileName).OrderBy(l => l));
                // The extra 11 bytes come from the second copy of the manifest: 200016 + 11 =
                // 200027.
                Assert.Equal(200027, zip.Sum(l => l.UncompressedSize));
            }
        }

        [Fact]
        public void ExtractsAllWithProgress()
        {
            var target = Path.Combine(folder, "target");
            var events = new List<ZipProgressEventType>();
            long lastBytes = 0;
            using (var zip = ZipFile.Read(CreateZip()))
            {
                zip.ExtractProgress += (sender, e) =>
                {
                    events.Add(e.EventType);
                    if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
                    {
                        lastBytes = e.BytesTransferred;
                    }
                };
                // Nothing exists at target yet, so DoNotOverwrite has no existing file to skip
                // here.
                zip.ExtractAll(target, ExtractExistingFileAction.DoNotOverwrite);
            }

            Assert.Equal(ZipProgressEventType.Extracting_BeforeExtractAll, events.First());
            Assert.Equal(ZipProgressEventType.Extracting_AfterExtractAll, events.Last());
            // There is one AfterExtractEntry event for each of the three entries.
            Assert.Equal(3, events.Count(l => l == ZipProgressEventType.Extracting_AfterExtractEntry));
            Assert.True(lastBytes > 0);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(target, "content", "a.txt")));
            Assert.Equal(200000, new FileInfo(Path.Combine(target, "content", "sub", "b.bin")).Length);
        }

        [Fact]
        public void ReadsOneEntryIgnoringCase()
        {
            using (var zip = ZipFile.Read(CreateZip()))
            using (var stream = new MemoryStream())
            {
                // The name differs in case from META-INF/manifest.xml but still finds the entry.
                zip["meta-inf/Manifest.xml"].Extract(stream);
                Assert.Equal("<manifest/>", Encoding.UTF8.GetString(stream.ToArray()));
                // Looking up a missing name returns null instead of throwing.
                Assert.Null(zip["meta-inf/missing.xml"]);
            }
        }

        [Fact]
        public void ExtractsOnlySelectedFolder()
        {
            var target = Path.Combine(folder, "selected");
            using (var zip = ZipFile.Read(CreateZip()))
            {
                // The pattern uses a different case from the stored names and still matches both
                // content entries.
                Assert.Equal(2, zip.SelectEntries("Content/*").Count);
                zip.ExtractSelectedEntries("content/*", null, target);
            }

            Assert.True(File.Exists(Path.Combine(target, "content", "sub", "b.bin")));
            // Only the selected entries are written, so META-INF is never created.
            Assert.False(Directory.Exists(Path.Combine(target, "META-INF")));
        }
    }
}
