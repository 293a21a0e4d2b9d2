using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace JaldeMex.Installer.Utilities
{
    ///<summary>Interface defining fileSystem layer between the actual thing for testability and overriding base functionalities with more features etc.</summary>
    public interface IFileSystemManager
    {
        #region | DirectoryTransitory |

        /// <summary>
        ///  Initializes a new instance of the System.IO.DirectoryInfo class on the specified path.
        /// </summary>
        /// <param name="path">A string specifying the path on which to create the DirectoryInfo.</param>
        /// <returns>An instance of <see cref="DirectoryInfo"/>, containing information and move, copy, delete files inside etc.</returns>
        /// <exception cref="ArgumentNullException"> path is null.</exception>
        /// <exception cref="ArgumentException"> path contains invalid path characters, such as ", &lt;, &gt;, or |.-or- path is empty or contains only white spaces.</exception>
        /// <exception cref="System.IO.PathTooLongException">The specified path is too long.</exception>
        DirectoryInfo DirectoryInfo(string path);

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>true if path refers to an existing directory; false if the directory doesn't exists or if an error occurs when trying to determine if the specified file exists.</returns>
        /// <exception cref="ArgumentException"> path is a zero-length string, contains only white space, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars.</exception>
        /// <exception cref="PathTooLongException"> The specified path, file name, or both exceed the system-defined maximum length. For example, for Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.</exception>
        bool DirectoryExists(string path);

        /// <summary>
        /// Creates a new directory if the directory doesn't exists
        /// </summary>
        /// <param name="path">The directory to create</param>
        /// <exception cref="ArgumentNullException">path is null.</exception>
        ///<exception cref="ArgumentException">path is an empty string (""), contains only white spaces, or contains one or more invalid characters as defined by System.IO.Path.InvalidPathChars.-or- The system could not retrieve the absolute path. </exception>
        /// <exception cref="UnauthorizedAccessException"> The caller does not have code access permission to create the directory. -or- The caller does not have code access permission to read the directory.</exception>
        ///<exception cref="IOException"> The directory specified by path is read-only.-or- path is a file.-or- The directory specified by path is a current working directory.-or- There is an open handle on the directory, and the operating system is Windows XP or earlier. This open handle can result from enumerating directories and files. For more information, see How to: Enumerate Directories and Files.</exception>
        void CreateDirectory(string path);
        /// <summary>
        /// Variant of CreateDirectory(string) that also receives a DirectorySecurity for the
        /// directory being created.
        /// </summary>
        void CreateDirectory(string path, DirectorySecurity directorySecurity);

        ///<summary> Retrieves the parent directory of the specified path, including both absolute and relative paths.</summary>
        ///<param name="path">The path for which to retrieve the parent directory.</param>
        ///<returns>The parent directory, or null if path is the root directory, including the root of a UNC server or share name.</returns>
        DirectoryInfo DirectoryGetParent(string path);
        /// <summary>
        /// Source comes before target, as in FileMove. Both are strings, so swapped arguments still
        /// compile.
        /// </summary>
        void DirectoryMove(string source, string target);
        /// <summary>
        /// Returns a sequence rather than an array, unlike DirectoryGetFiles with the same
        /// arguments. Callers should not assume it can be counted or enumerated again without
        /// repeating the work.
        /// </summary>
        IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption);
        /// <summary>
        /// Takes only a path. The overload further down adds a search pattern and a SearchOption.
        /// </summary>
        string[] DirectoryGetFiles(string path);

        ///<summary>Deletes an empty directory and, if indicated, any subdirectories and files in the directory. </summary>
        ///<param name="path">The name of the empty directory to remove.</param>
        ///<param name="recursive">true to remove directories, subdirectories, and files in path; otherwise, false. </param>
        ///<exception cref="PathTooLongException">The specified path, file name, or both exceed the system-defined maximum length.</exception>
        ///<exception cref="DirectoryNotFoundException">path does not exist or could not be found. </exception>
        ///<exception cref="ArgumentNullException">path is null. </exception>
        ///<exception cref="UnauthorizedAccessException">The caller does not have the required permissions.</exception>
        ///<exception cref="IOException">A file with the same name and location specified by path exists.-or- The directory is read-only or it contains one or more files or subdirectories and recursive is false.-or The directory is the application's current working directory.-or- The directory contains a read-only file.-or- The directory is being used by another process. </exception>
        void DirectoryDelete(string path, bool recursive);

        ///<summary>Returns the names of all files and subdirectories in the specified path.</summary>
        ///<param name="path">The directory to search.</param>
        ///<returns>The names of the files and subdirectories in the specified directory.</returns>
        ///<exception cref="ArgumentNullException">path is null. </exception>
        ///<exception cref="ArgumentException">path contains invalid path characters, such as ", &lt;, &gt;, or |. -or- path is empty or contains only white spaces </exception>
        ///<exception cref="PathTooLongException">The specified path is too long. </exception>
        string[] DirectoryGetFileSystemEntries(string path);

        #endregion

        #region | FileSystemInfos |
        ///<summary> Retrieves the files of the given directory that match the given search pattern.</summary>
        ///<param name="directoryInfo">The directory from which to retrieve the files</param>
        ///<param name="files">The search pattern to match the file names against.</param>
        ///<returns>An file array containing the files directly within the directory.</returns>
        ///<exception cref="ArgumentNullException">files is null. </exception>
        ///<exception cref="DirectoryNotFoundException">path is invalid, for example, it is on an unmapped drive.</exception>
        FileInfo[] GetFiles(DirectoryInfo directoryInfo, string files);
        /// <summary>
        /// Array counterpart of DirectoryEnumerateFileSystemInfos. Elements are typed only as
        /// FileSystemInfo, so callers must test the runtime type to tell files from directories.
        /// </summary>
        FileSystemInfo[] GetFileSystemInfos(DirectoryInfo directoryInfo);
        #endregion

        #region | Files |
        ///<summary> Determines whether the specified file exists.</summary>
        ///<param name="path">The file to check.</param>
        ///<returns> true if the caller has the required permissions and a file with the specified file path exists; otherwise false.</returns>
        bool FileExists(string path);

        ///<summary>Deletes the specified file.</summary>
        ///<param name="path">The name of the file to be deleted. Wildcard characters are not supported.</param>
        ///<exception cref="PathTooLongException">The specified path, file name, or both exceed the system-defined maximum length.</exception>
        ///<exception cref="DirectoryNotFoundException">The specified path is invalid. </exception>
        ///<exception cref="ArgumentNullException">path is null. </exception>
        ///<exception cref="UnauthorizedAccessException">The caller does not have the required permission.-or path is a directory. </exception>
        ///<exception cref="IOException">The specified file is in use. </exception>
        void FileDelete(string path);

        ///<summary>Moves a specified file to a new location, providing the option to specify a new file name.</summary>
        ///<param name="source">The name of the file to move. Can include a relative or absolute path.</param>
        ///<param name="target">The new path and name for the file.</param>
        void FileMove(string source, string target);

        ///<summary>Retrieves the file version of the file in the path given.</summary>
        ///<param name="path">The file string in the path given.</param>
        ///<returns>The version of the file.</returns>
        System.Version GetFileVersion(string path);

        ///<summary>Opens a file stream on the given file in the given mode.</summary>
        ///<param name="filePath">The file to be opened.</param>
        ///<param name="fileMode">The file mode to open the file in</param>
        ///<returns>A FileStream that you can use to write to or read from the file.</returns>
        FileStream NewFileStream(string filePath, FileMode fileMode);
        #endregion

        #region | Directory |
        ///<summary>Creates the given directory.</summary>
        ///<param name="directory">The directory to create.</param>
        void CreateDirectory(DirectoryInfo directory);
        /// <summary>
        /// Overload of DirectoryExists(string). A literal null argument matches both overloads and
        /// will not compile without a cast. The same holds for the CreateDirectory and
        /// DirectoryDelete pairs.
        /// </summary>
        bool DirectoryExists(DirectoryInfo directory);
        /// <summary>
        /// The recursive flag means the same as in DirectoryDelete(string, bool).
        /// </summary>
        void DirectoryDelete(DirectoryInfo directory, bool recursive);
        /// <summary>
        /// Path-based copy with no return value. FileCopyTo copies from a FileInfo and returns a
        /// FileInfo instead.
        /// </summary>
        void CopyFile(string sourcePath, string destinationPath, bool overwrite);
        FileInfo GetFileInfo(string path);
        /// <summary>
        /// Returns the fuller System.Diagnostics.FileVersionInfo, whereas GetFileVersion yields
        /// only a System.Version.
        /// </summary>
        FileVersionInfo GetFileVersionInfo(string fileName);
        /// <summary>
        /// Takes the same arguments as DirectoryEnumerateFiles but returns an array, so the whole
        /// listing exists before the call returns.
        /// </summary>
        string[] DirectoryGetFiles(string path, string searchPattern, SearchOption searchOption);
        /// <summary>
        /// Overload of GetFiles(DirectoryInfo, string) without a search pattern.
        /// </summary>
        FileInfo[] GetFiles(DirectoryInfo directoryInfo);
        
        ///<summary>
        /// Copies an existing file to a new file.
        /// </summary>
        /// <param name="existingFileInfo">The file to copy.</param>
        /// <param name="destFilePath">The name of the destination file. This cannot be a directory.</param>
        /// <param name="overwrite">true to allow an existing file to be overwritten; otherwise, false.</param>
        FileInfo FileCopyTo(FileInfo existingFileInfo, string destFilePath, bool overwrite);

        /// <summary>
        /// Returns only DirectoryInfo entries, so files never appear here, unlike in
        /// GetFileSystemInfos.
        /// </summary>
        DirectoryInfo[] GetSubDirectories(DirectoryInfo directory);
        #endregion

        /// <summary>
        /// Sets the given attributes of a file.
        /// </summary>
        /// <param name="path">The file to set attributes in</param>
        /// <param name="fileAttributes">A System.IO.FileAttributes value that represents the combination of file attributes to set</param>
        void FileSetAttributes(string path, FileAttributes fileAttributes);
        /// <summary>
        /// Sequence counterpart of GetFileSystemInfos. It takes a DirectoryInfo, while
        /// DirectoryEnumerateFiles takes a path string.
        /// </summary>
        IEnumerable<FileSystemInfo> DirectoryEnumerateFileSystemInfos(DirectoryInfo directoryInfo);
    }
}
