using System;
using System.IO;
using System.Linq;

namespace JaldeMex.RepositoryService.Client
{
    internal static class PathHelper
    {
        public static string RemoveRootDirectoryOfRelativePath(string relativePath)
        {
                // Drops the first path segment and rejoins the rest, so "a\b\c.txt" becomes
                // "b\c.txt"; a path with a single segment yields an empty string.
                return SplitRelativePath(relativePath).Skip(1).Aggregate(string.Empty, Path.Combine);
        }

        public static string GetRelativePath(string fullPath, string containedElementPath)
        {
            var containedElementUri = new Uri(containedElementPath);
			var pathUri = new Uri(fullPath);
			// Both arguments must be absolute paths or the Uri constructor throws; relative URIs
			// use '/' and percent escapes, which are turned back into local separators and plain
			// characters.
			return Uri.UnescapeDataString(pathUri.MakeRelativeUri(containedElementUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }
        public static string[] SplitRelativePath (string relativePath)
        {
            return relativePath.Split(new[] 
            { 
                Path.DirectorySeparatorChar, 
                Path.AltDirectorySeparatorChar 
            });
        }

        /// <summary>
        /// Deletes empty parent folders of the specified path recursively.
        /// </summary>
        /// <param name="path">Path to a file, might include the file itself</param>
        /// <param name="maxDirectoryLevels">Maximum parent directory lvevels to clear, if not set all subfolders are cleared</param>
        public static void DeleteEmptyParentFoldersRecursively(string path, int maxDirectoryLevels = Int32.MaxValue)
        {
            string directory = Path.GetDirectoryName(path);
            // Works upward one level at a time and stops at the first directory that still holds
            // files or subdirectories.
            for (int i = 0; i < maxDirectoryLevels; i++)
            {
                string[] filesInDirectory = Directory.GetFiles(directory);
                string[] subDirectory = Directory.GetDirectories(directory);

                // Exit loop if there are some files or subfolders in directory
                if (filesInDirectory.Length > 0 || subDirectory.Length > 0)
                    break;
                
                // Delete directory and go one level further
                Directory.Delete(directory);
                directory = Path.GetDirectoryName(directory);
            }
        }
    }
}
