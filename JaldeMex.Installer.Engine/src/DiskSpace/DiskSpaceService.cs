/*
 * Estimates how much disk space an installation needs and checks it against the free space on the
 * drives. GetRequiredSpaceResponse combines three sources: a temporary download and extraction
 * allowance, per-location component sizes (added for installs and subtracted for uninstalls), and
 * the online-help download. It totals them both by space type and by drive root. The component
 * part comes from GetNecessaryDiskSpacePerType, and ConvertToSpacePerDrive maps it onto drive
 * roots taken from the product configuration. The help size is cached in two fields between calls,
 * keyed by the exact list instance the help service returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using JaldeMex.Installer.Data.Structures;
using JaldeMex.Installer.Engine.OnlineHelp;
using JaldeMex.Installer.Environment;
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.Engine.DiskSpace
{
    public class DiskSpaceService : IDiskSpaceService
    {
        private readonly IOnlineHelpService _onlineHelpService;
        private bool _isDisposed;
        /// <summary>
        /// Starts as a fresh empty list, so the first reference comparison against the service's
        /// list fails and the help size is computed.
        /// </summary>
        private List<string> _rememberedHelpLanguageList = new List<string>();
        /// <summary>
        /// Help size in bytes from the last call, reused while the service keeps returning the same
        /// list instance.
        /// </summary>
        private long _rememberedNecessaryDiskSpaceHelpFiles;

        public DiskSpaceService(IOnlineHelpService onlineHelpService)
        {
            _onlineHelpService = onlineHelpService;
        }

        /// <summary>
        /// Lists only fixed drives, by root name such as "C:\"; removable, network and optical
        /// drives are left out.
        /// </summary>
        public IReadOnlyCollection<string> GetAvailableDrives()
        {   
            var drives = DriveInfo.GetDrives();
            var fixedDrives = drives.ToList().Where(d => d.DriveType == DriveType.Fixed).ToList();
            return fixedDrives.Select(drive => drive.Name).ToList();
        }

        /// <summary>
        /// Returns whether every drive involved has enough free space, together with the per-drive
        /// and per-type totals. Null component collections are treated as empty. The Secos content
        /// size is computed before that replacement because GetRequiredSpaceForSecos handles null
        /// itself.
        /// </summary>
        public RequiredSpaceResponse GetRequiredSpaceResponse(InstallerProductConfiguration selectedVersion,
            IReadOnlyCollection<ComponentInfo> componentsToInstall, IReadOnlyCollection<ComponentInfo> componentsToUninstall,
            SourceMode selectedSourceMode)
        {
            long requiredDiskSpace = 0;
            // Root of the system folder, used for help files when the help download path has no
            // root.
            var systemDrive = Path.GetPathRoot(SpecialFolders.SystemPath.FullName);

            // add the whole content size if Secos is selected as source mode
            requiredDiskSpace += GetRequiredSpaceForSecos(componentsToInstall, selectedSourceMode);

            if (componentsToInstall == null)
            {
                componentsToInstall = new List<ComponentInfo>();
            }

            if (componentsToUninstall == null)
            {
                componentsToUninstall = new List<ComponentInfo>();
            }
        
            var uncompressedSize = 0L;
            // Parallel extraction needs room for all components unpacked at once, so their sizes
            // are summed; otherwise only one is unpacked at a time, so only the largest counts.
            // Example: sizes 100 and 300 give 400 in parallel mode and 300 otherwise.
            if (SettingsSerializer.Settings.ParallelExtractionModeEnabled)
            {
                foreach (var componentToInstall in componentsToInstall)
                {
                    uncompressedSize += componentToInstall.UncompressedSize;
                }
            }
            else
            {
                // The appended zero makes Max return 0 instead of throwing when no components are
                // given.
                uncompressedSize = componentsToInstall.Select(componentToInstall => componentToInstall.UncompressedSize).Concat(new[] { uncompressedSize }).Max();
            }
                
            // Adds half again as headroom: 400 becomes 600 and 300 becomes 450, truncated to whole
            // bytes by the cast.
            requiredDiskSpace += (long) (uncompressedSize*1.5);
            var exactDiscSpace = GetNecessaryDiskSpacePerType(selectedVersion, componentsToInstall, componentsToUninstall);

            var necessaryDiskSpacePerType = new Dictionary<DiscSpaceType, long>();

            // Folds the location kinds into three space types; all program, common and install
            // directory kinds count as InstallDir, and any other kind is ignored.
            foreach (var diskSpaceLocation in exactDiscSpace.Locations)
            {
                switch (diskSpaceLocation.Location)
                {
                    case DiscSpaceLocationType.ProgFilesX64:
                    case DiscSpaceLocationType.ProgFilesX86:
                    case DiscSpaceLocationType.ComUserDir:
                    case DiscSpaceLocationType.ComAppDir:
                    case DiscSpaceLocationType.InstallDir:
                        if (necessaryDiskSpacePerType.Keys.Contains(DiscSpaceType.InstallDir))
                        {
                            necessaryDiskSpacePerType[DiscSpaceType.InstallDir] += diskSpaceLocation.Size;
                        }
                        else
                        {
                            necessaryDiskSpacePerType[DiscSpaceType.InstallDir] = diskSpaceLocation.Size;
                        }
                        break;
                    case DiscSpaceLocationType.OnlineHelpDir:
                        if (necessaryDiskSpacePerType.Keys.Contains(DiscSpaceType.OnlineHelpDir))
                        {
                            necessaryDiskSpacePerType[DiscSpaceType.OnlineHelpDir] += diskSpaceLocation.Size;
                        }
                        else
                        {
                            necessaryDiskSpacePerType[DiscSpaceType.OnlineHelpDir] = diskSpaceLocation.Size;
                        }
                        break;
                    case DiscSpaceLocationType.AdditionalComponentsDrive:
                        if (necessaryDiskSpacePerType.Keys.Contains(DiscSpaceType.AdditionalComponentsDrive))
                        {
                            necessaryDiskSpacePerType[DiscSpaceType.AdditionalComponentsDrive] += diskSpaceLocation.Size;
                        }
                        else
                        {
                            necessaryDiskSpacePerType[DiscSpaceType.AdditionalComponentsDrive] = diskSpaceLocation.Size;
                        }
                        break;
                    default: break;
                }
            }

            // download and extraction location
       
            var downloadPath = string.Empty;
            // If the configured path cannot be rooted, the exception is swallowed and downloadPath
            // stays empty, so the system drive is used below.
            try {
                downloadPath = Path.GetPathRoot(SettingsSerializer.Settings.DownloadPath);
            }
            catch (Exception) { }

            if (string.IsNullOrEmpty(downloadPath))
                downloadPath = Path.GetPathRoot(SpecialFolders.SystemPath.FullName);

            // Upper-casing matches the keys built by ConvertToSpacePerDrive, so "c:\" and "C:\"
            // are summed in one entry.
            downloadPath = downloadPath.ToUpper(CultureInfo.CurrentCulture);

            // Add cannot collide here because the loop above never writes this type.
            necessaryDiskSpacePerType.Add(DiscSpaceType.TempDownloadAndExtractionCache, requiredDiskSpace);

            // each drive will have all values added together of diskspace required on this drive
            var necessaryDiskSpacePerDrive = GetNecessaryDiskSpacePerDrive(selectedVersion, componentsToInstall, componentsToUninstall);

            // The download and extraction allowance is charged to the drive of the download path,
            // on top of whatever the components already need there.
            if (!necessaryDiskSpacePerDrive.Keys.Contains(downloadPath))
            {
                necessaryDiskSpacePerDrive.Add(downloadPath, requiredDiskSpace);
            }
            else
            {
                necessaryDiskSpacePerDrive[downloadPath] += requiredDiskSpace;
            }

            // Help space counts only when at least one help language is selected and the help
            // service gives a download path for this version label.
            if (_onlineHelpService.SelectedLanguagesForInstallation?.Count > 0 && !string.IsNullOrEmpty(_onlineHelpService.GetHelpDownloadPath(selectedVersion.Label)))
            {
                long requiredSpace;
                
                // This is a reference comparison, so the cached size is reused only when the
                // service returns the very list instance remembered last time, not merely an equal
                // list. Otherwise the value from GetHelpSize is multiplied by 1024*1024 and
                // truncated; for example, 2.5 gives 2,621,440.
                if (_onlineHelpService.SelectedLanguagesForInstallation == _rememberedHelpLanguageList)
                    requiredSpace = _rememberedNecessaryDiskSpaceHelpFiles;
                else
                    requiredSpace = (long) (_onlineHelpService.GetHelpSize(_onlineHelpService.SelectedLanguagesForInstallation) * 1024 * 1024);

                // Remembered on every pass, including passes that just reused the cached value.
                _rememberedNecessaryDiskSpaceHelpFiles = requiredSpace;
                _rememberedHelpLanguageList = _onlineHelpService.SelectedLanguagesForInstallation;

                // Adds to any OnlineHelpDir space already reported by the components' own location
                // entries.
                if (!necessaryDiskSpacePerType.ContainsKey(DiscSpaceType.OnlineHelpDir))
                {
                    necessaryDiskSpacePerType.Add(DiscSpaceType.OnlineHelpDir, requiredSpace);
                }
                else
                {
                    necessaryDiskSpacePerType[DiscSpaceType.OnlineHelpDir] += requiredSpace;
                }

                // Help files are charged to the root of the help download path, or to the system
                // drive when that path has no root.
                var downloadHelpPath = Path.GetPathRoot(_onlineHelpService.GetHelpDownloadPath(selectedVersion.Label));

                if (string.IsNullOrEmpty(downloadHelpPath))
                    downloadHelpPath = systemDrive;

                downloadHelpPath = downloadHelpPath.ToUpper(CultureInfo.CurrentCulture);

                if (!necessaryDiskSpacePerDrive.Keys.Contains(downloadHelpPath))
                {
                    necessaryDiskSpacePerDrive.Add(downloadHelpPath, requiredSpace);
                }
                else
                {
                    necessaryDiskSpacePerDrive[downloadHelpPath] += requiredSpace;
                }
            }

            var freeSpace = true;

            // Stops at the first drive that fails. Each root must match exactly one entry from
            // DriveInfo.GetDrives by its root FullName, so an unknown root also gives false. Its
            // AvailableFreeSpace, which honours per-user quotas, must cover the total.
            foreach (var necessaryDiskSpaceDrive in necessaryDiskSpacePerDrive)
            {
                var drives = DriveInfo.GetDrives();
                if (drives.Count(x => x.RootDirectory.FullName.Equals(necessaryDiskSpaceDrive.Key)) != 1)
                {
                    freeSpace = false;
                    break;
                }

                var testSpace = drives.First(x => x.RootDirectory.FullName.Equals(necessaryDiskSpaceDrive.Key));

                if (necessaryDiskSpaceDrive.Value > testSpace.AvailableFreeSpace)
                {
                    freeSpace = false;
                    break;
                }
            }

            return new RequiredSpaceResponse(freeSpace, necessaryDiskSpacePerDrive, necessaryDiskSpacePerType);
        }

        /// <summary>
        /// Under Secos source mode the whole content of every component to install is copied to the
        /// source directory, so their uncompressed sizes are summed; for example, 100 and 300 give
        /// 400. Any other mode, or a null collection, gives 0.
        /// </summary>
        public long GetRequiredSpaceForSecos(IReadOnlyCollection<ComponentInfo> componentsToInstall, SourceMode selectedSourceMode)
        {
            long requiredDiskSpace = 0;

            // only for Secos the content size for the whole sco file shall be added
            if (selectedSourceMode != SourceMode.Secos || componentsToInstall == null)
            {
                return requiredDiskSpace;
            }

            foreach (var componentsToInstallEntry in componentsToInstall)
            {
                // add uncompressedSize of each component (since the whole content shall be copied to SourceDir)
                requiredDiskSpace += componentsToInstallEntry.UncompressedSize;
            }

            return requiredDiskSpace;
        }

        /// <summary>
        /// Compares the ready drive whose Name equals root exactly, such as "C:\", against
        /// TotalFreeSpace, which ignores quotas. When no ready drive has that name the method
        /// returns true, so an unknown or not-ready root is not reported as too small.
        /// </summary>
        public bool IsEnoughDiskSpaceAvailable(string root, long requiredSpace)
        {
            foreach (var d in DriveInfo.GetDrives())
            {
                if (!d.IsReady || d.Name != root) continue;
                return d.TotalFreeSpace >= requiredSpace;
            }
            return true;
        }

        /// <summary>
        /// Recomputes the per-type space and maps it to drive roots, returning a new dictionary
        /// that the caller then extends.
        /// </summary>
        private Dictionary<string, long> GetNecessaryDiskSpacePerDrive(InstallerProductConfiguration selectedVersion, IReadOnlyCollection<ComponentInfo> componentsToInstall, IReadOnlyCollection<ComponentInfo> componentsToUninstall)
        {
            // each drive will have all values added together of diskspace required on this drive
            var necessaryDiskspace = ConvertToSpacePerDrive(GetNecessaryDiskSpacePerType(selectedVersion, componentsToInstall, componentsToUninstall), selectedVersion);
            return necessaryDiskspace;
        }


        /// <summary>
        /// Adds per-location sizes for components to install and subtracts them for components to
        /// uninstall, without merging locations. An install component's listed entries count when
        /// no languages are selected or when the entry's language is a key of SelectedLanguages.
        /// Components with no entries fall back to EstimateNecessaryDiskSpace.
        /// </summary>
        private DiscSpace GetNecessaryDiskSpacePerType(InstallerProductConfiguration selectedVersion, IReadOnlyCollection<ComponentInfo> componentsToInstall, IReadOnlyCollection<ComponentInfo> componentsToUninstall)
        {
            // do every type: we add always everything together even if the locations are the same (later on we sum it up per drive)

            var exactDiscSpace = new DiscSpace();

            // Install components will be needed to install, just be careful with Per_Machine_Per_User components
            foreach (var componentToInstall in componentsToInstall)
            {              
                if (componentToInstall.RequiredDiscSpace != null && componentToInstall.RequiredDiscSpace.Count > 0)
                {
                    foreach (var discSpace in componentToInstall.RequiredDiscSpace)
                    {
                        if (selectedVersion.SelectedLanguages == null || selectedVersion.SelectedLanguages.Count <= 0 || selectedVersion.SelectedLanguages.ContainsKey(discSpace.Language))
                        {
                            exactDiscSpace += discSpace;
                        }
                    }
                }
                else
                {
                    exactDiscSpace += EstimateNecessaryDiskSpace(componentToInstall);
                }
            }

            // lower the value if uninstall will happen, uninstall components will be removed NOT installed -> less diskspace necessary, just be careful with Per_Machine_Per_User components
            foreach (var componentToUninstall in componentsToUninstall)
            {
                // For uninstalls, listed entries are subtracted only for installed languages, so a
                // null InstalledLanguages subtracts none of them. Estimated components are always
                // subtracted.
                if (componentToUninstall.RequiredDiscSpace != null && componentToUninstall.RequiredDiscSpace.Count > 0)
                {
                    foreach (var discSpace in componentToUninstall.RequiredDiscSpace)
                    {
                        if (selectedVersion.InstalledLanguages != null && selectedVersion.InstalledLanguages.Contains(discSpace.Language))
                        {
                            exactDiscSpace -= discSpace;
                        }
                    }
                }
                else
                {
                    exactDiscSpace -= EstimateNecessaryDiskSpace(componentToUninstall);
                }          
            }

            return exactDiscSpace;
        }

        /// <summary>
        /// Resolves each location entry to a drive root from the product configuration and sums the
        /// sizes per upper-cased root; a null configured path falls back to the system folder.
        /// </summary>
        private static Dictionary<string, long> ConvertToSpacePerDrive(DiscSpace space, InstallerProductConfiguration version)
        {
            var distSpacePerDrive = new Dictionary<string, long>();

            foreach (var diskSpaceLocation in space.Locations)
            {
                // Location kinds the switch does not handle keep this empty name, so their size is
                // totaled under an empty key.
                var driveName = string.Empty;

                switch (diskSpaceLocation.Location)
                {
                    // If any component of the version is x64, every install-type location goes to
                    // the InstallDirX64 drive; otherwise all of them go to the InstallDirX86
                    // drive.
                    case DiscSpaceLocationType.ProgFilesX64:
                    case DiscSpaceLocationType.ProgFilesX86:
                    case DiscSpaceLocationType.ComUserDir:
                    case DiscSpaceLocationType.ComAppDir:
                    case DiscSpaceLocationType.InstallDir:
                        // Note: for install directories we need to check if version InstallDirX64 and InstallDirX86 versions are set (either/or depending on component x64 or x86)
                        if (version.Components?.Count(x => x.Architecture != null && x.Architecture.Equals("x64")) > 0)
                            driveName = Path.GetPathRoot(version.InstallDirX64 ?? SpecialFolders.SystemPath.FullName);
                        else
                            driveName = Path.GetPathRoot(version.InstallDirX86 ?? SpecialFolders.SystemPath.FullName); 
                        break;
                    case DiscSpaceLocationType.OnlineHelpDir:
                        driveName = Path.GetPathRoot(version.OnlineHelpDownloadPath ?? SpecialFolders.SystemPath.FullName);
                        break;
                    case DiscSpaceLocationType.AdditionalComponentsDrive:
                        driveName = Path.GetPathRoot(version.InstallationDriveAdditionalComponents ?? SpecialFolders.SystemPath.FullName);
                        break;
                }
                
                // add up space
                if (distSpacePerDrive.Keys.Contains(driveName.ToUpper(CultureInfo.CurrentCulture)))
                {
                    distSpacePerDrive[driveName.ToUpper(CultureInfo.CurrentCulture)] += diskSpaceLocation.Size;
                }
                else
                {
                    distSpacePerDrive[driveName.ToUpper(CultureInfo.CurrentCulture)] = diskSpaceLocation.Size;
                }
            }

            return distSpacePerDrive;
        }

        /// <summary>
        /// Fallback for components without per-location data: one entry at the component's own
        /// location type, sized at 1.5 times its uncompressed size (200 gives 300).
        /// </summary>
        private static DiscSpace EstimateNecessaryDiskSpace(ComponentInfo component)
        {
            var exactDiscSpace = new DiscSpace();
            var diskSpaceLocation = new DiscSpaceLocation
            {
                Location = component.InstallationLocationType,
                Size = (long) (component.UncompressedSize*1.5)
            };
            exactDiscSpace.Locations.Add(diskSpaceLocation);

            return exactDiscSpace;
        }

        /// <summary>
        /// Holds no resources; disposing only sets the flag, and a call with disposing false
        /// changes nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
                if (disposing)
                {
                    _isDisposed = true;
                }
        }

        /// <summary>
        /// Calls after the flag is set do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
