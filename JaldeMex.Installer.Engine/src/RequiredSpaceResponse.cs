/*
 * Immutable result of a disk-space check: whether installation can go ahead, and the required
 * amounts keyed by drive name and by DiscSpaceType. The constructor keeps the dictionaries it is
 * given rather than copies, so a caller that later edits them also changes this response.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine
{
    public class RequiredSpaceResponse
    {
        public RequiredSpaceResponse(bool isInstallationPossible, Dictionary<string, long> requiredDiskSpacePerDrive, Dictionary<DiscSpaceType, long> requiredDiskSpacePerType)
        {
            IsInstallationPossible = isInstallationPossible;
            RequiredDiskSpacePerDrive = requiredDiskSpacePerDrive;
            RequiredDiskSpacePerType = requiredDiskSpacePerType;
        }

        public bool IsInstallationPossible { get; }
        public Dictionary<string, long> RequiredDiskSpacePerDrive { get; }
        public Dictionary<DiscSpaceType, long> RequiredDiskSpacePerType { get; }
    }
}
