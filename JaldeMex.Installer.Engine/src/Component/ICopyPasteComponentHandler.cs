using JaldeMex.Installer.Data.Structures;

namespace JaldeMex.Installer.Engine.Component
{
    /// <summary>
    /// Handles the Copy paste action for both install and uninstall using the copy paste metadata.
    /// </summary>
    public interface ICopyPasteComponentHandler
    {
        /// <summary>
        /// Installs the Seco using the copyPaste method.
        /// </summary>
        /// <param name="selectedVersion">The currently selected version.</param>
        /// <param name="component">The component to install by copy paste.</param>
        /// <returns>True if the installation is successful, false if not.</returns>
        bool InstallCopyPasteItems(InstallerProductConfiguration selectedVersion, ComponentInfo component);

        /// <summary>
        /// Uninstalls all copy-pasted files in the given seco and associated source and destination rules.
        /// </summary>
        /// <param name="selectedVersion">The current selected version.</param>
        /// <param name="component">The component to install by copy paste.</param>
        /// <returns>True if the installation is successful, false if not.</returns>
        bool UninstallCopyPasteItems(InstallerProductConfiguration selectedVersion, ComponentInfo component);

        /// <summary>
        /// Extract the files from CopyPaste folder in the <paramref name="unzippedPath"/> to the destination path <paramref name="destinationPath"/>.
        /// </summary>
        /// <param name="unzippedPath">The unzipped path of the extracted copy paste files.</param>
        /// <param name="destinationPath">The destination path where needs to be copy pasted.</param>
        /// <returns>True if the operation was successful. False otherwise.</returns>
        bool MoveItemsToLocation(string unzippedPath, string destinationPath);

        /// <summary>
        /// Resolves the target path for the copy paste operation.
        /// </summary>
        /// <param name="copyPasteTarget">The copy paste target.</param>
        /// <param name="productConfiguration">The product information.</param>
        string ResolveCopyPasteTargetPath(string copyPasteTarget, InstallerProductConfiguration productConfiguration);
    }
}
