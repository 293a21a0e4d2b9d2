using System.Collections.Generic;
using JaldeMex.Installer.Manifest.SecoPackage;

namespace JaldeMex.RepositoryService.Client.SecoExtensions
{
    /// <summary>
    /// Finds the installation items in one top-level folder of an unpacked SECO package.
    /// </summary>
    internal interface ISecoExtension
    {
        /// <summary>
        /// path is the folder to search. The implementations shown return an empty sequence when it
        /// does not exist.
        /// </summary>
        IEnumerable<InstallationItem> FindInstallationItems(string path);
    }

    /// <summary>
    /// Metadata of an exported <see cref="ISecoExtension"/>: the name of the folder it handles.
    /// </summary>
    public interface ISecoExtensionData
    {
        /// <summary>
        /// Read by MEF as the metadata view of an export. This property name must equal
        /// SecoExtensionAttribute.ExtensionName for the value to be found.
        /// </summary>
        string ExtensionName { get; }
    }
}
