/*
 * Collects installation items from an unpacked package folder by handing each top-level
 * subdirectory to the extension whose metadata name matches that subdirectory's name. The
 * constructor must run first. It composes the MEF exports found in the executing assembly into
 * secoExtensions, which GetSecoExtension then searches for each directory.
 */
using JaldeMex.Installer.Manifest.SecoPackage;
using JaldeMex.RepositoryService.Client.SecoExtensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;

namespace JaldeMex.RepositoryService.Client
{
    internal sealed class InstallationItemFinder
    {
        [ImportMany]
        internal IEnumerable<Lazy<ISecoExtension, ISecoExtensionData>> secoExtensions;

        public InstallationItemFinder()
        {
            var container = new CompositionContainer(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
            container.ComposeParts(this);
        }

        public InstallationItems FindCandidates(string unpackedSecoFilePath)
        {
            var candidates = new InstallationItems();

            // Only immediate subdirectories are visited. A directory with no matching extension
            // contributes nothing, so a folder of unknown names yields an empty result.
            foreach (string directory in Directory.EnumerateDirectories(unpackedSecoFilePath))
            {
                string extensionName = Path.GetFileName(directory);

                ISecoExtension secoExtension = GetSecoExtension(extensionName);
                if (secoExtension != null)
                {
                    IEnumerable<InstallationItem> items = secoExtension.FindInstallationItems(directory);
                    candidates.AddRange(items);
                }
            }

            return candidates;
        }

        internal ISecoExtension GetSecoExtension(string extensionName)
        {
            foreach (Lazy<ISecoExtension, ISecoExtensionData> item in secoExtensions)
            {
                // Names match case-insensitively, and if two exports share a name, the first one
                // enumerated wins.
                if (StringComparer.InvariantCultureIgnoreCase.Equals(item.Metadata.ExtensionName, extensionName))
                {
                    // Value creates the extension instance only on first access.
                    return item.Value;
                }
            }

            return null;
        }
    }
}
