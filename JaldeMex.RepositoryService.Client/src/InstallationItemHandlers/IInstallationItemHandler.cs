using System.Xml;
using Seco.Common.RemotingTypes;

namespace JaldeMex.RepositoryService.Client.InstallationItemHandlers
{
    /// <summary>
    /// Installs, uninstalls and finds one item of a SECO package.
    /// </summary>
    internal interface IInstallationItemHandler
    {
        /// <summary>
        /// tempDirPath is the extracted package folder. Only some handlers read the manifest.
        /// </summary>
        RemotingResult Install(string tempDirPath, XmlDocument manifest);

        RemotingResult Uninstall();

        ItemAvailability CheckAvailability();
    }
}
