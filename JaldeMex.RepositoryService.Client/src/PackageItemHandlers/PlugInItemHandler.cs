/*
 * Copies a plug-in assembly from an unpacked CDS package to a path under "%AP_PLUGINS%", and
 * deletes it on uninstall. Install stores that unexpanded path as the item's UniqueId. Uninstall
 * resolves the same UniqueId through the inherited ExpandEnvironmentVariables, so UniqueId must be
 * set before Uninstall runs. Unlike the SECO file handlers, it works on File and Directory
 * directly.
 */
using System;
using System.IO;
using JaldeMex.Installer.Manifest.CDSPackage;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService.Client.PackageItemHandlers
{
    /// <summary>
    ///     Installs a plug-in assembly of a CDS package into the plug-ins of the automation platform.
    ///     The plug-in cache is reset when the package handler is disposed.
    /// </summary>
    internal class PlugInItemHandler : IOItemHandler, IPackageItemHandler
    {
        /// <summary>
        /// Its Path gives the source file inside the package, and its UniqueId is written by
        /// Install.
        /// </summary>
        private readonly PackageComponentItemsPlugIn plugInItem;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public PlugInItemHandler(PackageComponentItemsPlugIn plugInItem, TargetConfiguration targetConfiguration) :
            base(targetConfiguration)
        {
            if (plugInItem == null) throw new ArgumentNullException("plugInItem", "plugInItem is null.");
            this.plugInItem = plugInItem;
        }

        public RemotingResult Install(string tempDirPath, Package package)
        {
            string sourceFileName = Path.Combine(tempDirPath, plugInItem.Path);
            // A missing source returns FileNotFound, and nothing is copied.
            if (!File.Exists(sourceFileName))
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            // Write uid info into package item.
            plugInItem.UniqueId = Path.Combine("%AP_PLUGINS%", Path.GetFileName(sourceFileName));

            // Source "bin\Foo.dll" gives the UniqueId "%AP_PLUGINS%\Foo.dll". Only the file name
            // is kept, so subfolders are flattened.
            string targetFileName = ExpandEnvironmentVariables(plugInItem.UniqueId);
            Directory.CreateDirectory(Path.GetDirectoryName(targetFileName));
            // An existing file of the same name is overwritten.
            File.Copy(sourceFileName, targetFileName, true);
            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }

        public RemotingResult Uninstall(Package package)
        {
            string targetFileName = ExpandEnvironmentVariables(plugInItem.UniqueId);
            // If the file is gone, the method returns FileNotFound and deletes nothing.
            if (!File.Exists(targetFileName))
            {
                return new RemotingResult(RepositoryActionResult.FileNotFound, string.Empty, string.Empty);
            }

            File.Delete(targetFileName);
            return new RemotingResult(RepositoryActionResult.Ok, string.Empty, string.Empty);
        }
    }
}
