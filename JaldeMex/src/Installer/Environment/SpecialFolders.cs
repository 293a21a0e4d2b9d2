using System.IO;
using SpecialFolder = System.Environment.SpecialFolder;

namespace JaldeMex.Installer.Environment
{
    /// <summary>
    /// The folders the installer and the products use.
    /// </summary>
    public static class SpecialFolders
    {
        private const string Vendor = "JaldeMex";

        /// <summary>
        /// Each access builds a new DirectoryInfo; nothing is cached and no folder is created.
        /// </summary>
        public static DirectoryInfo GlobalRepositoryPath => Folder(SpecialFolder.CommonApplicationData, Vendor, "GlobalRepository");

        public static DirectoryInfo CDSPackageRepositoryPath => Folder(SpecialFolder.CommonApplicationData, Vendor, "CDSPackageRepository");

        public static DirectoryInfo ReleaseDocumentationCDSPackagePath => Folder(SpecialFolder.CommonApplicationData, Vendor, "ReleaseDocumentation", "CDSPackages");

        public static DirectoryInfo TempPathAllUsers => Folder(SpecialFolder.CommonApplicationData, Vendor, "Temp");

        public static DirectoryInfo SystemPath => Folder(SpecialFolder.System);

        public static DirectoryInfo SoMachineInstallationPath => Folder(SpecialFolder.ProgramFiles, Vendor, "SoMachine");

        public static DirectoryInfo EcoStruxureMachineExpertInstallationPath => Folder(SpecialFolder.ProgramFiles, Vendor, "EcoStruxure Machine Expert");

        public static DirectoryInfo EcoStruxureAutomationExpertInstallationPath => Folder(SpecialFolder.ProgramFiles, Vendor, "EcoStruxure Automation Expert");

        /// <summary>
        /// ApplicationData is per user, unlike the CommonApplicationData folders above, which all
        /// users share.
        /// </summary>
        public static DirectoryInfo SoMachineUserSettingsPath => Folder(SpecialFolder.ApplicationData, Vendor, "SoMachine");

        /// <summary>
        /// Gets the settings folder of a product shared by all users.
        /// </summary>
        public static DirectoryInfo getProductSharedSettingsPath(string product) => Folder(SpecialFolder.CommonApplicationData, Vendor, product);

        /// <summary>
        /// Gets the public documents folder of a product.
        /// </summary>
        public static DirectoryInfo getProductDocumentsPath(string product) => Folder(SpecialFolder.CommonDocuments, Vendor, product);

        /// <summary>
        /// Combines a system folder with sub folders. A Windows folder that the platform does not know (Mono on Linux
        /// leaves ProgramFiles, System and CommonDocuments empty) is taken as a folder of that name in CommonApplicationData.
        /// </summary>
        public static DirectoryInfo Folder(SpecialFolder folder, params string[] subFolders)
        {
            var root = System.Environment.GetFolderPath(folder);
            if (string.IsNullOrEmpty(root))
            {
                // The enum name becomes the folder name. For example, an empty ProgramFiles gives
                // SoMachineInstallationPath as
                // CommonApplicationData/ProgramFiles/JaldeMex/SoMachine.
                root = Path.Combine(System.Environment.GetFolderPath(SpecialFolder.CommonApplicationData), folder.ToString());
            }

            // With no subfolders the inner Combine yields an empty string, so SystemPath is the
            // root itself. A rooted product name replaces the root, because Path.Combine keeps the
            // last rooted part.
            return new DirectoryInfo(Path.Combine(root, Path.Combine(subFolders)));
        }
    }
}
