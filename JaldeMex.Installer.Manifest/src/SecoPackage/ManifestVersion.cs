/*
 * Pairs a product version with a build version so they can be printed, ordered, compared and
 * range-checked. CompareTo orders by Version first and uses Build only to break ties.
 * IsSameVersion and IsInRange look at Version alone. ToString and CompareTo dereference both
 * parts, so both must be non-null when they are called.
 */
using System;

namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public class ManifestVersion : IComparable<ManifestVersion>
    {
        public ManifestVersion(Version version, Version build)
        {
            Version = version;
            Build = build;
        }

        public Version Version { get; set; }
        public Version Build { get; set; }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}-{4}.{5}.{6}.{7}", Version.Major, Version.Minor, Version.Build, Version.Revision, Build.Major, Build.Minor, Build.Build, Build.Revision);
        }

        public int CompareTo(ManifestVersion other)
        {
            int result = 0;
            // A null other sorts below this instance.
            if (other == null)
            {
                result = 1;
            }
            else
            {
                result = Version.CompareTo(other.Version);
                if (result == 0)
                {
                    result = Build.CompareTo(other.Build);
                }
            }
            return result;
        }

        public bool IsSameVersion(ManifestVersion other)
        {
            if (Version.Major == other.Version.Major
                && Version.Minor == other.Version.Minor
                && Version.Build == other.Version.Build)
            {
                return true;
            }
            return false;
        }

        public bool IsLowerVersion(ManifestVersion other)
        {
            // True when other is older than this instance: either other has a smaller Version, or
            // the Versions are equal and other has a smaller Build.
            if( 
                other.Version < Version ||
                (other.Version == Version && other.Build < Build)
                )
            {
                return true;
            }
            return false;
        }

        public bool IsInRange(String minVersion, String maxVersion)
        {
            System.Version parsedMinVersion;
            if (!System.Version.TryParse(minVersion, out parsedMinVersion))
            {
                parsedMinVersion = new System.Version(0, 0, 0, 0);
            }

            System.Version parsedMaxVersion;
            if (!System.Version.TryParse(maxVersion, out parsedMaxVersion))
            {
                parsedMaxVersion = new System.Version(99, 99, 99, 99);
            }
            return IsInRange(parsedMinVersion, parsedMaxVersion);
        }

        public bool IsInRange(System.Version minVersion, System.Version maxVersion)
        {
            if(null == minVersion)
            {
                minVersion = new Version(0, 0, 0, 0);
            }
            if(null == maxVersion)
            {
                maxVersion = new Version(99, 99, 99, 99);
            }
            if(Version >= minVersion && Version <= maxVersion)
            {
                return true;
            }
            return false;
        }
    }
}
