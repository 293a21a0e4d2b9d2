using JaldeMex.Installer.Compression.Zip;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JaldeMex.Installer.Engine.Extractor
{
    /// <summary>
    /// This class performs various extraction services like unpacking zip files
    /// </summary>
    public class ExtractorService : IExtractorService
    {
        public event EventHandler<InstallerProgressEventArgs> ExtractionProgressEvent;

        /// <summary>
        /// These totals live on the instance and are reset at the start of each ExtractAll, so
        /// percentages stay consistent only while one extraction runs per instance at a time.
        /// </summary>
        private long _extractProgress;
        private long _totalBytesToWrite;
        private long _totalBytesWritten;

        /// <summary>
        /// Unzips the seco and it's appropriate .seco files
        /// Used to Extract .seco package to download/temp location
        /// </summary>
        /// <param name="componentPath">Temp location from where extraction of container.seco should start, this will call the other UnpackZip methods.</param>
        /// <param name="extractionPath">The path to extract to</param>
        public string ExtractContainerSeco(string componentPath, string extractionPath)
        {
            FileInfo componentFileInfo = new FileInfo(componentPath);

            //extracting the seco in the same location by creating a new directory with the name of the parent seco
            var temporaryPath = Path.Combine(extractionPath, componentFileInfo.Name);

            // Any earlier extraction is removed first. With notifications suppressed, ExtractAll
            // keeps existing files, so stale content would otherwise survive.
            Utility.DeleteDirectory(temporaryPath);

            //extracting the parent seco
            UnpackZip(componentPath, temporaryPath);

            // This must run after UnpackZip because it scans the extracted folder.
            ExtractChildSecosToGlobalRepository(componentPath, temporaryPath);

            return temporaryPath;
        }

        /// <summary>
        /// Base function for seco unpacking
        /// </summary>
        /// <param name="component">Component info</param>
        /// <param name="extractionPath">Extraction destination</param>
        /// <param name="suppressExtractionNotifications">Extraction progress</param>
        public void StartExtraction(ComponentInfo component, string extractionPath, bool suppressExtractionNotifications = false)
        {
            string source = component.ComponentFileResponse.Path;

            // The archive is extracted into a subfolder named after the component label.
            UnpackZip(source, Path.Combine(extractionPath, component.Label), suppressExtractionNotifications);
        }

        /// <summary>
        /// Create Release notes from Release notes.Seco
        /// </summary>
        /// <param name="componentPath">Release notes.Seco path</param>
        /// <param name="destinationPath">Destination path where release note files are extracted</param>
        /// <returns>Temporary path</returns>
        public string ExtractAddOnReleaseNote(string componentPath, string destinationPath)
        {
            FileInfo componentFileInfo = new FileInfo(componentPath);

            // extracting the seco in the same location by creating a new directory
            // with the name of the parent seco
            string temporaryPath = Path.Combine(SettingsSerializer.Settings.DownloadPath, componentFileInfo.Name);

            Utility.DeleteDirectory(temporaryPath);

            ExtractAddOnReleaseNotesToOfflinePath(componentPath, temporaryPath, destinationPath);

            return temporaryPath;
        }

        /// <summary>
        /// For each seco in the parent seco : If it is not global, extract it to the GlobalRepository
        /// </summary>
        /// <param name="componentPath">The component (SECO) path</param>
        /// <param name="temporaryPath">The temporary location the SECO was extracted to</param>
        private static void ExtractChildSecosToGlobalRepository(string componentPath, string temporaryPath)
        {
            // The search is recursive, so child secos at any depth are found.
            string[] files = Directory.GetFiles(temporaryPath, "*.seco", SearchOption.AllDirectories);
            // The repository folder must exist before any File.Copy into it.
            SpecialFolders.GlobalRepositoryPath.Create();

            if (files.Any())
            {
                foreach (string file in files)
                {
                    if (file != null)
                    {
                        string destPath = Path.Combine(SpecialFolders.GlobalRepositoryPath.FullName, Path.GetFileName(file));
                        // Files already in the repository are kept. When names repeat across
                        // subfolders, only the first one found is copied.
                        if (!File.Exists(destPath))
                        {
                            File.Copy(file, destPath);
                        }
                    }
                }
                // temporaryPath was built from the component's file name, so this checks for the
                // parent seco itself.
                if (!File.Exists(Path.Combine(SpecialFolders.GlobalRepositoryPath.FullName, Path.GetFileName(temporaryPath))))
                {
                    File.Copy(componentPath, Path.Combine(SpecialFolders.GlobalRepositoryPath.FullName, Path.GetFileName(temporaryPath)));
                }
            }
            else
            {
                FileInfo componentFileInfo = new FileInfo(componentPath);
                // Copy the seco file to global repository too.
                string destinationPath = Path.Combine(SpecialFolders.GlobalRepositoryPath.FullName, componentFileInfo.Name);
                // With no child secos, the parent overwrites any existing copy, unlike the branch
                // above, which never overwrites.
                componentFileInfo.CopyTo(destinationPath, true);
            }
        }

        /// <summary>
        /// Move release notes files to offline path
        /// </summary>
        /// <param name="componentPath">Release notes.Seco path</param>
        /// <param name="temporaryPath">Temporary path used for extraction</param>
        /// <param name="destinationPath">Destination path where release note files are extracted</param>
        private static void ExtractAddOnReleaseNotesToOfflinePath(string componentPath, string temporaryPath, string destinationPath)
        {
            string componentFileInfoName = Path.GetFileNameWithoutExtension(componentPath);
            // A failure in ZipFile.Read happens outside the try below and reaches the caller.
            using (ZipFile zip = ZipFile.Read(componentPath))
            {
                try
                {
                    ICollection<ZipEntry> entries = zip.SelectEntries("ReleaseInformation/*");

                    // Without matching entries the destination is left untouched.
                    if (entries.Count > 0 && componentFileInfoName != null)
                    {
                        //to create a new directory to copy files from the temp path
                        string copyFromPath = destinationPath;
                        DirectoryInfo directoryInfo = new DirectoryInfo(copyFromPath);
                        // The destination is wiped and recreated so it holds only these release
                        // notes.
                        Utility.DeleteDirectory(copyFromPath);
                        directoryInfo.Create();

                        //temporary path is same as Release Information(release notes seco extracted name)
                        string newPath = Path.Combine(Path.GetDirectoryName(temporaryPath), Path.GetFileNameWithoutExtension(temporaryPath));

                        //to create a new directory
                        DirectoryInfo directory = new DirectoryInfo(newPath);
                        directory.Create();

                        foreach (ZipEntry entry in entries)
                        {
                            // Entries keep their ReleaseInformation/ subpath under newPath, which
                            // is why the listing below is recursive.
                            entry.Extract(newPath, ExtractExistingFileAction.OverwriteSilently);
                        }

                        //to copy the files to the new directory created
                        string[] fileList = Directory.GetFiles(newPath, "*.*", SearchOption.AllDirectories);
                        foreach (string file in fileList)
                        {
                            // Files are copied by name only, so the folder structure is flattened.
                            // Files with the same name in different subfolders overwrite each
                            // other, and the last one copied wins.
                            File.Copy(file, Path.Combine(directoryInfo.FullName, Path.GetFileName(file)), true);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Errors are logged and swallowed, and the caller still receives
                    // temporaryPath.
                    UpdateLog.Error(exception.Message + System.Environment.NewLine + exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Unzips the zip file
        /// </summary>
        /// <param name="source">The component (SECO) full name.</param>
        /// <param name="destination">Temporary path for installation</param>
        /// <param name="suppressExtractionNotifications">Extraction notification setting</param>
        /// <exception cref="ExtractorServiceException">Throws when there is an extraction failure</exception>
        public void UnpackZip(string source, string destination, bool suppressExtractionNotifications = false)
        {
            try
            {
                ExtractFile(source, destination, suppressExtractionNotifications);
            }
            catch (Exception exception)
            {
                // Every failure is wrapped, and the message carries the source path.
                throw new ExtractorServiceException("Error Occured while Extracting :" + source, exception);
            }
        }

        /// <summary>
        /// Extract zip file
        /// </summary>
        /// <param name="source">Zip file path</param>
        /// <param name="destination">Extraction path</param>
        /// <param name="suppressExtractionNotifications">Should notify or not the extraction process.</param>
        private void ExtractFile(string source, string destination, bool suppressExtractionNotifications = false)
        {
            using (ZipFile zip = ZipFile.Read(source))
            {
                if (!suppressExtractionNotifications)
                {
                    zip.ExtractProgress += ExtractProgress;
                }

                // DoNotOverwrite holds only when notifications are suppressed. Otherwise the
                // progress handler switches every clashing entry to OverwriteSilently, so whether
                // existing files get replaced depends on suppressExtractionNotifications.
                zip.ExtractAll(destination, ExtractExistingFileAction.DoNotOverwrite);
            }
        }

        /// <summary>
        /// This method shows the extraction progress of the seco's.
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">This contains the files count,bytes written value</param>
        private void ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            ZipFile zipFile = (ZipFile)sender;
            int percentageExtracted;
            switch (e.EventType)
            {
                case ZipProgressEventType.Extracting_BeforeExtractAll:
                    _totalBytesWritten = 0;
                    _totalBytesToWrite = 0;
                    _extractProgress = 0;

                    foreach (ZipEntry entry in zipFile)
                    {
                        // Directory entries add zero. An archive with no data bytes leaves this
                        // total at 0.
                        _totalBytesToWrite += entry.UncompressedSize;
                    }

                    break;

                case ZipProgressEventType.Extracting_ExtractEntryWouldOverwrite:
                    e.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                    e.Cancel = false;
                    break;

                case ZipProgressEventType.Extracting_EntryBytesWritten:
                    // Guards against dividing by zero for empty archives.
                    if (_totalBytesToWrite != 0)
                    {
                        // Bytes from finished entries plus bytes written so far in the current
                        // one. For example, with 3000 bytes in total, 1000 already finished and
                        // 500 into the current entry, (1000 + 500) * 100 / 3000 = 50. Multiplying
                        // before dividing keeps whole-percent precision.
                        percentageExtracted = (int)(((_totalBytesWritten) + e.BytesTransferred) * 100L / _totalBytesToWrite);
                    }
                    else
                    {
                        percentageExtracted = 0;
                    }

                    // An event is raised only when the whole percentage changes, so at most about
                    // 101 updates are sent.
                    if (percentageExtracted != _extractProgress)
                    {
                        _extractProgress = percentageExtracted;
                        RaiseProgressValueChanged(this, new InstallerProgressEventArgs(percentageExtracted, InstallerAction.Extract, false));
                    }

                    break;

                case ZipProgressEventType.Extracting_AfterExtractEntry:
                    //increment totalbyteswritten, for every entry extracted
                    _totalBytesWritten += e.CurrentEntry.UncompressedSize;
                    break;

                case ZipProgressEventType.Extracting_AfterExtractAll:
                    // 100 is always sent with the completed flag, even if 100 was already
                    // reported.
                    RaiseProgressValueChanged(this, new InstallerProgressEventArgs(100, InstallerAction.Extract, true));
                    break;
            }
        }

        /// <summary>
        /// Raises an event from the thread of its sender so that any action you take is on the same thread.
        /// </summary>
        /// <param name="sender">The object sender</param>
        /// <param name="installerProgressEventArgs">Event argsS</param>
        private void RaiseProgressValueChanged(object sender, InstallerProgressEventArgs installerProgressEventArgs)
        {
            // Invoked synchronously, on the thread running ExtractAll.
            ExtractionProgressEvent?.Invoke(sender, installerProgressEventArgs);
        }
    }
}
