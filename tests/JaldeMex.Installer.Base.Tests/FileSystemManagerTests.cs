using System.IO;
using JaldeMex.Installer.Utilities;
using Xunit;

namespace JaldeMex.Installer.Base.Tests
    {
    public class FileSystemManagerTests
        {
        [Fact]
        public void CopiesListsAndDeletesFiles()
            {
            IFileSystemManager fileSystem = new FileSystemManager();
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            fileSystem.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");

            fileSystem.CopyFile(Path.Combine(folder, "a.txt"), Path.Combine(folder, "sub", "b.txt"), false);

            Assert.Equal(2, fileSystem.DirectoryGetFiles(folder, "*.txt", SearchOption.AllDirectories).Length);
            Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "sub", "b.txt")));
            fileSystem.DirectoryDelete(folder, true);
            Assert.False(fileSystem.DirectoryExists(folder));
            }
        }
    }
