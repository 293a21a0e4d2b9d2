/*
 * Installs a deflate-compressed device template library into a temporary repository, checks how it
 * is split into three files under Template Libraries/Device Templates, and then uninstalls it. A
 * second test checks that a library name with parent-directory steps is refused with an
 * ArgumentException and leaves no file in the root.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using JaldeMex.Platform.Templates.Installation;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
{
    public class TemplateTests
    {
        /// <summary>
        /// The library is a raw deflate stream with no zip container, and its name attribute
        /// becomes the installed file name.
        /// </summary>
        private static string MakeTemplateLib(string name)
        {
            string path = Path.GetTempFileName();
            using (var deflate = new DeflateStream(File.Create(path), CompressionMode.Compress))
            using (var writer = new StreamWriter(deflate))
                writer.Write("<library name=\"" + name + "\" kind=\"Device\" helpId=\"1\"><propSet id=\"root\"/>" +
                             "<deviceTemplate name=\"Motor\" helpId=\"2\"><body/><propSet id=\"p\"/></deviceTemplate></library>");
            return path;
        }

        private static XmlDocument ReadDeflated(string path)
        {
            var doc = new XmlDocument();
            using (var deflate = new DeflateStream(File.OpenRead(path), CompressionMode.Decompress))
                doc.Load(deflate);
            return doc;
        }

        [Fact]
        public void InstallAndUninstallADeviceTemplateLibrary()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

            TemplateInstaller.InstallTemplateLibrary(MakeTemplateLib("Lib"), root, out string libraryName, out bool isDeviceTemplate);

            Assert.Equal("Lib", libraryName);
            Assert.True(isDeviceTemplate);
            string folder = Path.Combine(root, "Template Libraries", "Device Templates");
            // The .templatelib keeps the template bodies but loses every propSet, including the
            // one at library level.
            var library = ReadDeflated(Path.Combine(folder, "Lib.templatelib"));
            Assert.Null(library.SelectSingleNode("//propSet"));
            Assert.NotNull(library.SelectSingleNode("/library/deviceTemplate/body"));
            // The .templateinfo keeps the deviceTemplate elements but none of their children.
            var info = ReadDeflated(Path.Combine(folder, "Lib.templateinfo"));
            Assert.Null(info.SelectSingleNode("/library/deviceTemplate/*"));
            // The .templateprop holds the propSets without bodies, so bodies and properties end up
            // in separate files.
            var properties = ReadDeflated(Path.Combine(folder, "Lib.templateprop"));
            Assert.NotNull(properties.SelectSingleNode("/library/deviceTemplate/propSet"));
            Assert.Null(properties.SelectSingleNode("/library/deviceTemplate/body"));

            TemplateInstaller.UninstallTemplateLibrary(root, libraryName, isDeviceTemplate);

            // Uninstall removes the installed files while leaving the folder itself in place.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void LibraryNameLeavingTheRepositoryFolderIsRefused()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

            // ../../Evil would resolve from the Device Templates folder back up to the root, so
            // the check looks there for the file that must not exist.
            Assert.Throws<ArgumentException>(() => TemplateInstaller.InstallTemplateLibrary(MakeTemplateLib("../../Evil"), root, out _, out _));
            Assert.False(File.Exists(Path.Combine(root, "Evil.templateinfo")));
        }
    }
}
