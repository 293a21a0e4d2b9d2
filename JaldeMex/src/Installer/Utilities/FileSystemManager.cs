/*
 * A thin layer that maps each member of IFileSystemManager onto one System.IO call, with no
 * checks, retries or logging of its own, so code written against the interface can be given
 * another implementation. Exceptions from the underlying call, such as for a missing path or a
 * locked file, reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// The file system layer of the installer: passes every call on to System.IO.
    /// </summary>
    public class FileSystemManager : IFileSystemManager
    {
        /// <summary>
        /// Only builds the object; the disk is not touched until a property or method of it is
        /// used.
        /// </summary>
        public DirectoryInfo DirectoryInfo(string path) => new DirectoryInfo(path);

        public bool DirectoryExists(string path) => Directory.Exists(path);

        /// <summary>
        /// Also creates every missing parent folder, and does nothing when the folder already
        /// exists.
        /// </summary>
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void CreateDirectory(string path, DirectorySecurity directorySecurity) => Directory.CreateDirectory(path, directorySecurity);

        public DirectoryInfo DirectoryGetParent(string path) => Directory.GetParent(path);

        public void DirectoryMove(string source, string target) => Directory.Move(source, target);

        /// <summary>
        /// Lazy: files are read while the caller enumerates, unlike DirectoryGetFiles, which builds
        /// the whole array first.
        /// </summary>
        public IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption) => Directory.EnumerateFiles(path, searchPattern, searchOption);

        public string[] DirectoryGetFiles(string path) => Directory.GetFiles(path);

        /// <summary>
        /// With recursive false the folder must be empty, otherwise an IOException is thrown.
        /// </summary>
        public void DirectoryDelete(string path, bool recursive) => Directory.Delete(path, recursive);

        public string[] DirectoryGetFileSystemEntries(string path) => Directory.GetFileSystemEntries(path);

        public FileInfo[] GetFiles(DirectoryInfo directoryInfo, string files) => directoryInfo.GetFiles(files);

        public FileSystemInfo[] GetFileSystemInfos(DirectoryInfo directoryInfo) => directoryInfo.GetFileSystemInfos();

        public bool FileExists(string path) => File.Exists(path);

        public void FileDelete(string path) => File.Delete(path);

        /// <summary>
        /// Throws when the target file already exists; unlike CopyFile, there is no overwrite flag
        /// here.
        /// </summary>
        public void FileMove(string source, string target) => File.Move(source, target);

        /// <summary>
        /// Parses the file's version resource, so a file without one, or with a text that is not
        /// dotted numbers such as "1.2 beta", makes the Version constructor throw.
        /// </summary>
        public Version GetFileVersion(string path) => new Version(FileVersionInfo.GetVersionInfo(path).FileVersion);

        public FileStream NewFileStream(string filePath, FileMode fileMode) => new FileStream(filePath, fileMode);

        public void CreateDirectory(DirectoryInfo directory) => directory.Create();

        /// <summary>
        /// Checks the disk through FullName on each call, instead of using the DirectoryInfo's own
        /// Exists value, which is cached from its last refresh.
        /// </summary>
        public bool DirectoryExists(DirectoryInfo directory) => Directory.Exists(directory.FullName);

        public void DirectoryDelete(DirectoryInfo directory, bool recursive) => directory.Delete(recursive);

        public void CopyFile(string sourcePath, string destinationPath, bool overwrite) => File.Copy(sourcePath, destinationPath, overwrite);

        public FileInfo GetFileInfo(string path) => new FileInfo(path);

        public FileVersionInfo GetFileVersionInfo(string fileName) => FileVersionInfo.GetVersionInfo(fileName);

        public string[] DirectoryGetFiles(string path, string searchPattern, SearchOption searchOption) => Directory.GetFiles(path, searchPattern, searchOption);

        public FileInfo[] GetFiles(DirectoryInfo directoryInfo) => directoryInfo.GetFiles();

        public FileInfo FileCopyTo(FileInfo existingFileInfo, string destFilePath, bool overwrite) => existingFileInfo.CopyTo(destFilePath, overwrite);

        public DirectoryInfo[] GetSubDirectories(DirectoryInfo directory) => directory.GetDirectories();

        public void FileSetAttributes(string path, FileAttributes fileAttributes) => File.SetAttributes(path, fileAttributes);

        public IEnumerable<FileSystemInfo> DirectoryEnumerateFileSystemInfos(DirectoryInfo directoryInfo) => directoryInfo.EnumerateFileSystemInfos();
    }
}
