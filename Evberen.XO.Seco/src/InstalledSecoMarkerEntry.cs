/*
 * Read-only record that pairs a package identification with the name and version of the tool that
 * installed it. The marker file's reader creates these records, and its AddEntry method takes
 * them.
 */
using System;

namespace Evberen.XO.Seco
{
    public class InstalledSecoMarkerEntry
    {
        private SecoIdentification identification;
        private string installedByTool;
        private Version installedByVersion;

        public InstalledSecoMarkerEntry(SecoIdentification identification, string installedByTool, Version installedByVersion)
        {
            if (identification == null)
                throw new ArgumentNullException("identification", "must not be null");

            // The exclusive-or is true only when exactly one of the two is null. A tool name
            // without a version, or a version without a name, is rejected. Both null means no
            // installer info, and the marker file then writes no InstalledBy element.
            if ((installedByTool == null) ^ (installedByVersion == null))
                throw new ArgumentNullException("installedByTool, installedByVersion - must either both be null or both be not null");

            this.identification = identification;
            this.installedByTool = installedByTool;
            this.installedByVersion = installedByVersion;
        }

        public SecoIdentification Identification
        {
            get { return this.identification; }
        }

        public string InstalledByTool
        {
            get { return this.installedByTool; }
        }

        public Version InstalledByVersion
        {
            get { return this.installedByVersion; }
        }
    }
}
