/*
 * Deletes folders and files after resetting their attributes to Normal, so that a read-only
 * attribute does not block the delete, and tests whether a folder has any entry.
 */
using System.IO;
using System.Linq;

namespace JaldeMex.Installer.Environment
{
    /// <summary>
    /// Deletes files and folders also when they are read-only.
    /// </summary>
    public static class FileSystemInfoExtensions
    {
        public static bool IsEmpty(this DirectoryInfo directory)
        {
            // Any stops at the first entry found, so a large folder is not listed in full.
            return !directory.EnumerateFileSystemInfos().Any();
        }

        public static void SafeDelete(this DirectoryInfo directory, bool recursive)
        {
            if (!directory.Exists)
            {
                return;
            }

            if (recursive)
            {
                foreach (var file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    file.Attributes = FileAttributes.Normal;
                }
            }

            directory.Delete(recursive);
        }

        public static void ReadOnlyDelete(this FileInfo file)
        {
            file.Attributes = FileAttributes.Normal;
            file.Delete();
        }
    }
}
