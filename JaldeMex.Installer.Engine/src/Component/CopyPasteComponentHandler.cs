/*
 * Installs and uninstalls components that are delivered as plain files to be copied to a target
 * folder. The target folder is resolved from the component's CopyPasteTarget, in which
 * placeholders are replaced with paths from the product configuration. Installing moves the
 * unpacked directory into the target and records a database entry keyed by "@" + label +
 * "CopyPasteFiles". Uninstalling deletes the files listed in the component's manifest, removes the
 * target folder if no files remain, and deletes the database entries under the same key. Both
 * public operations log the failure and throw a generic exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.Database;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.Component
{
    public class CopyPasteComponentHandler : ICopyPasteComponentHandler
    {
        private readonly IDatabaseService _databaseService;
        private readonly IFileSystemManager _fileSystemManager;

        public CopyPasteComponentHandler(IDatabaseService databaseService,
            IFileSystemManager fileSystemManager)
        {
            _databaseService = databaseService;
            _fileSystemManager = fileSystemManager;
        }

        public bool InstallCopyPasteItems(InstallerProductConfiguration selectedVersion, ComponentInfo component)
        {
            try
            {
                // The same key is built in UninstallCopyPasteItems, so database entries written
                // here can be found and removed there.
                string copyPasteSource = "@" + component.Label + "CopyPasteFiles";
                string targetPath = ResolveCopyPasteTargetPath(component.CopyPasteTarget, selectedVersion);

                try
                {
                    // The META-INF folder is removed before the move so it is not copied into the
                    // target. Any failure here, such as a missing folder, is ignored.
                    _fileSystemManager.DirectoryDelete(Path.Combine(component.UnpackedDirectoryPath, "META-INF"), true);
                }
                catch (Exception)
                {
                }

                // move all to path relative to CopyPasteTarget
                if (MoveItemsToLocation(component.UnpackedDirectoryPath, targetPath))
                {
                    _databaseService.AddInstalledBasicItem(copyPasteSource, component.Label,
                        selectedVersion.Label, "");
                }
                else
                {
                    // This exception is caught by the outer handler below, which logs it and
                    // throws a new exception with the same message.
                    throw new Exception("Failed to install items (copy and paste).");
                }
                return true;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                throw new Exception("Failed to install items (copy and paste).");
            }
        }

        public bool UninstallCopyPasteItems(InstallerProductConfiguration selectedVersion, ComponentInfo component)
        {
            try
            {
                string copyPasteSource = "@" + component.Label + "CopyPasteFiles";

                foreach (var installationItem in ComponentInfo.ReadManifestFromString(component.Manifest).InstallationItems)
                {
                    // Leading backslashes are trimmed so Path.Combine treats the manifest path as
                    // relative rather than rooted.
                    string localPath = installationItem.LocalPath.TrimStart(Convert.ToChar("\\"));
                    string basePath = ResolveCopyPasteTargetPath(component.CopyPasteTarget, selectedVersion);
                    string destinationPath = Path.Combine(basePath, localPath);
                    try
                    {
                        // Files are deleted only if they resolve inside the target folder and
                        // exist. A failure on one file is ignored so the rest are still processed.
                        if (IsPathInsideFolder(basePath, destinationPath) && _fileSystemManager.FileExists(destinationPath))
                        {
                            _fileSystemManager.FileDelete(destinationPath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // delete destination folder if empty
                string targetPath = ResolveCopyPasteTargetPath(component.CopyPasteTarget, selectedVersion);

                try
                {
                    // Only files are counted, searching all subfolders, so a tree that holds
                    // nothing but empty subdirectories is deleted recursively.
                    if (_fileSystemManager.DirectoryExists(targetPath) && _fileSystemManager.DirectoryGetFiles(targetPath, "*.*", SearchOption.AllDirectories).Length == 0)
                    {
                        UpdateLog.Info("Delete empty folder of CopyPasteComponent: " + targetPath);
                        _fileSystemManager.DirectoryDelete(targetPath, true);

                    }
                }
                catch (Exception ex)
                {
                    UpdateLog.Error("Unable to delete empty directory " + targetPath);
                    UpdateLog.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
                }

                // Both records written under the copy-paste key are removed, one matched by
                // component label and one by product version label.
                _databaseService.RemoveBasicComponentItemSource(copyPasteSource, component.Label);

                _databaseService.RemoveBasicComponentItemTarget(copyPasteSource, selectedVersion.Label);

                return true;
            }
            catch (Exception e)
            {
                UpdateLog.Error(e.Message + System.Environment.NewLine + e.StackTrace);
                throw new Exception("Failed to uninstall items (copy and paste).");
            }
        }


        private static bool IsPathInsideFolder(string baseFolder, string path)
        {
            // A separator is appended so that a base of C:\App does not match C:\AppData\x. An
            // empty base resolves against the current directory, and the base folder itself does
            // not count as inside.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case, matching how Windows compares paths.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        public bool MoveItemsToLocation(string unzippedPath, string destinationPath)
        {
            bool returnValue = true;

            try
            {
                // The parent is created first because a directory move needs an existing parent
                // folder.
                DirectoryInfo destinationDirectory = _fileSystemManager.DirectoryGetParent(destinationPath);

                if (destinationDirectory != null && !_fileSystemManager.DirectoryExists(destinationDirectory.FullName))
                {
                    _fileSystemManager.CreateDirectory(destinationDirectory.FullName);
                }

                if (!_fileSystemManager.DirectoryExists(destinationPath))
                {
                    // If the target does not exist yet, the whole unpacked directory is moved in
                    // one step. Otherwise its files are merged into the existing folder by
                    // MoveDirectory.
                    _fileSystemManager.DirectoryMove(unzippedPath + Path.DirectorySeparatorChar, destinationPath);
                }
                else
                {
                    MoveDirectory(unzippedPath, destinationPath);
                }
                //set access rule to even the user with less permission can delete the directory
                try
                {
                    // This step goes directly to the file system rather than through
                    // _fileSystemManager. Passing false for isProtected lets the folder inherit
                    // access rules from its parent.
                    DirectorySecurity accessControl = Directory.GetAccessControl(destinationPath);
                    accessControl.SetAccessRuleProtection(false, false);
                    Directory.SetAccessControl(destinationPath, accessControl);
                }
                catch (Exception accesException)
                {
                    // A failure to change access rights is only logged and does not make the
                    // method return false.
                    UpdateLog.Error("failed to set access rights of moved directory");
                    UpdateLog.Error(accesException.Message + System.Environment.NewLine + accesException.StackTrace);
                }
            }
            catch (Exception ex)
            {
                UpdateLog.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
                // Any other failure is logged and reported as false, which InstallCopyPasteItems
                // turns into an exception.
                returnValue = false;
            }

            return returnValue;
        }

        internal void MoveDirectory(string source, string target)
        {
            // remove trailing '\' or spaces
            string sourcePath = source.TrimEnd('\\', ' ');
            string targetPath = target.TrimEnd('\\', ' ');
            // Only files are enumerated, so empty subdirectories of the source are not recreated
            // in the target.
            var files = _fileSystemManager.DirectoryEnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                                 .GroupBy(s => Path.GetDirectoryName(s));
            foreach (var folder in files)
            {
                // Example: with source C:\tmp\x and target D:\dest, a file in C:\tmp\x\sub maps to
                // D:\dest\sub.
                string targetFolder = folder.Key.Replace(sourcePath, targetPath);
                _fileSystemManager.CreateDirectory(targetFolder);
                foreach (var file in folder)
                {
                    string targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    // An existing target file is deleted first so that the move overwrites it.
                    if (_fileSystemManager.FileExists(targetFile)) _fileSystemManager.FileDelete(targetFile);
                    _fileSystemManager.FileMove(file, targetFile);
                }
            }
        }

        public string ResolveCopyPasteTargetPath(string copyPasteTarget, InstallerProductConfiguration productConfiguration)
        {
            try
            {
                if (string.IsNullOrEmpty(copyPasteTarget))
                {
                    // A null or empty target yields an empty string.
                    return string.Empty;
                }

                // check for patterns to be replaced
                if (copyPasteTarget.Contains("%OnlineHelpDownloadPath%"))
                {
                    copyPasteTarget = copyPasteTarget.Replace("%OnlineHelpDownloadPath%", productConfiguration.OnlineHelpDownloadPath);
                }

                if (copyPasteTarget.Contains("%InstallDirX86%"))
                {
                    copyPasteTarget = copyPasteTarget.Replace("%InstallDirX86%", productConfiguration.InstallDirX86);
                }

                if (copyPasteTarget.Contains("%InstallDirX64%"))
                {
                    copyPasteTarget = copyPasteTarget.Replace("%InstallDirX64%", productConfiguration.InstallDirX64);
                }

                if (copyPasteTarget.Contains("%ProgramFiles%"))
                {
                    // get one environment variable
                    string envvariable = System.Environment.Is64BitOperatingSystem ? System.Environment.GetEnvironmentVariable("ProgramW6432") : System.Environment.GetEnvironmentVariable("ProgramFiles");
                    // Example: with a Program Files path of C:\Program Files and an installation
                    // drive of D:\, the root is stripped and the result becomes D:\Program Files.
                    // On a 64-bit OS, ProgramW6432 is read to get the 64-bit Program Files folder.
                    string environmentVariablePathwithinDriveLetter = Path.Combine(productConfiguration.InstallationDriveAdditionalComponents, envvariable.Substring(Path.GetPathRoot(envvariable).Length));
                    copyPasteTarget = copyPasteTarget.Replace("%ProgramFiles%", environmentVariablePathwithinDriveLetter);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // If an exception occurs, it is swallowed and the string is returned with only the
            // replacements made so far.
            return copyPasteTarget;
        }
    }
}
