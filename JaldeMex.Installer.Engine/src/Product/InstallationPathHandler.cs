using System;
using System.IO;
using System.Management;
using JaldeMex.Installer.Engine.MsiSeviceHandler;
using JaldeMex.Installer.Logging;
using JaldeMex.Installer.WindowsApi;

namespace JaldeMex.Installer.Engine.Product
{
    using Environment = System.Environment;

    /// <summary>
    ///     Static class that provides methods to handle the installation path of products
    /// </summary>
    public static class InstallationPathHandler
    {
        /// <summary>
        ///     Gets the current install directory x86.
        /// </summary>
        /// <returns>install directory</returns>
        public static string GetInstallDirX86(string productName, bool isVersionInstalled, string upgradeCode)
        {
            bool isUpgradeCodeNew;

            string installDirectory;

            // A null or malformed upgradeCode makes new Guid throw, and any failure of the check
            // counts as false.
            try
            {
                isUpgradeCodeNew =
                    MsiHandler.IsUpgradeCodeInstalled(new Guid(upgradeCode), out var _);
            }
            catch (Exception)
            {
                isUpgradeCodeNew = false;
            }
            // Default
            var programFilesDir = Environment.Is64BitOperatingSystem
                ? Environment.GetEnvironmentVariable("ProgramFiles(x86)")
                : Environment.GetEnvironmentVariable("ProgramFiles");

            // This is the fallback when the environment variable is unset or empty.
            if (string.IsNullOrEmpty(programFilesDir)) programFilesDir = JaldeMex.Installer.Environment.SpecialFolders.Folder(Environment.SpecialFolder.ProgramFilesX86).FullName;

            var pathDefault = Path.Combine(programFilesDir, "JaldeMex", productName);
            // The default folder is returned only when neither flag is set. For example,
            // "C:\Program Files (x86)" with productName "P" gives "C:\Program Files
            // (x86)\JaldeMex\P".
            if (!(isVersionInstalled || isUpgradeCodeNew))
                return pathDefault;
            // According to screen M7 the installation path of the installed version shall be preferred to the current installation path

            try
            {
                // Any failure reading the installed location falls back to the default folder.
                installDirectory = MsiHandlerUtilityMethods.GetInstallationLocation(upgradeCode);
            }
            catch (Exception)
            {
                installDirectory = pathDefault;
            }

            return installDirectory;
        }

        /// <summary>
        ///     Gets the current install directory x64.
        /// </summary>
        /// <returns>install directory</returns>
        public static string GetInstallDirX64(string productName, bool isVersionInstalled, string upgradeCode)
        {
            bool isUpgradeCodeNew;

            string installDirectory;
            try
            {
                isUpgradeCodeNew =
                    MsiHandler.IsUpgradeCodeInstalled(new Guid(upgradeCode), out var _);
            }
            catch (Exception)
            {
                isUpgradeCodeNew = false;
            }

            // Default
            var programFilesDir = Environment.Is64BitOperatingSystem
                ? Environment.GetEnvironmentVariable("ProgramW6432")
                : Environment.GetEnvironmentVariable("ProgramFiles");

            // On a 64-bit system ProgramW6432 names the 64-bit Program Files folder even inside a
            // 32-bit process. The fallback covers an unset or empty variable.
            if (string.IsNullOrEmpty(programFilesDir)) programFilesDir = JaldeMex.Installer.Environment.SpecialFolders.Folder(Environment.SpecialFolder.ProgramFiles).FullName;

            var pathDefault = Path.Combine(programFilesDir, "JaldeMex", productName);
            if (!(isVersionInstalled || isUpgradeCodeNew))
                return pathDefault;
            // According to screen M7 the installation path of the installed version shall be preferred to the current installation path

            try
            {
                installDirectory = MsiHandlerUtilityMethods.GetInstallationLocation(upgradeCode);
            }
            catch (Exception)
            {
                installDirectory = pathDefault;
            }

            return installDirectory;
        }

        /// <summary>
        ///     Gets the current installation drive for additional components.
        /// </summary>
        /// <returns>drive</returns>
        public static string GetInstallationDriveAdditionalComponents(bool isVersionInstalled, string upgradeCode)
        {
            // This returns a drive root such as "C:\". When nothing is installed, or reading the
            // installed location fails, it is the root of the system folder.
            bool isUpgradeCodeNew;
            string installationDirectory;
            try
            {
                isUpgradeCodeNew =
                    MsiHandler.IsUpgradeCodeInstalled(new Guid(upgradeCode), out var unused);
            }
            catch (Exception)
            {
                isUpgradeCodeNew = false;
            }

            // default
            if (!(isVersionInstalled || isUpgradeCodeNew))
                return Path.GetPathRoot(JaldeMex.Installer.Environment.SpecialFolders.SystemPath.FullName);
            // According to screen M7 the installation path of the installed version shall be preferred to the current installation path

            try
            {
                installationDirectory = Path.GetPathRoot(MsiHandlerUtilityMethods.GetInstallationLocation(upgradeCode));
            }
            catch (Exception)
            {
                installationDirectory = Path.GetPathRoot(JaldeMex.Installer.Environment.SpecialFolders.SystemPath.FullName);
            }

            return installationDirectory;
        }

        /// <summary>
        ///     Validates the installation path.
        /// </summary>
        /// <param name="installDir">The install dir.</param>
        /// <param name="maxLength">The max length.</param>
        /// <exception cref="System.ArgumentException">Thrown when path is invalid or exceeds the max length</exception>
        public static void ValidateInstallationPath(string installDir, int maxLength)
        {
            if (string.IsNullOrEmpty(installDir))
                throw new ArgumentException(Properties.Resources.PathCanNotBeNullOrEmpty);

            try
            {
                // will throw exception for incorrect paths
                var normalizedPath = Path.GetFullPath(installDir);

                // GetFullPath must return the input unchanged, so the path has to be absolute and
                // already normalized. "C:\A\..\B" or "C:/B" is rejected because it normalizes to
                // "C:\B".
                if (!normalizedPath.Equals(installDir))
                    throw new ArgumentException(Properties.Resources.PathIsNoValidDirectory);
            }
            catch (Exception)
            {
                // This also catches the ArgumentException thrown above, so every malformed path
                // gives the same message.
                throw new ArgumentException(Properties.Resources.PathIsNoValidDirectory);
            }

            // A maxLength of 0 turns the length check off. The limit is appended to the message.
            if ((maxLength != 0) && installDir.Length > maxLength)
                throw new ArgumentException(Properties.Resources.PathTooLong + maxLength);
        }

        /// <summary>
        ///     Validates the installation drive for additional components.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <param name="availableDrives"></param>
        /// <exception cref="System.ArgumentException">Thrown when drive is invalid</exception>
        public static void ValidateInstallationDriveAdditionalComponents(string drive, DriveInfo[] availableDrives)
        {
            if (string.IsNullOrEmpty(drive))
                throw new ArgumentException(Properties.Resources.DriveCanNotBeNullOrEmpty);

            // DriveInfo.ToString gives the drive name, such as "C:\". The match is exact and
            // case-sensitive, so "C:" or "c:\" is rejected.
            if (!Array.Exists(availableDrives, x => x.ToString().Equals(drive)))
                throw new ArgumentException(Properties.Resources.DriveNotValid);
        }
    }
}
