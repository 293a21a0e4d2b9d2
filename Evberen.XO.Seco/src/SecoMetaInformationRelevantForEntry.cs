/*
 * States which tool a package applies to, within optional version bounds. Matches tests a given
 * tool name and version against that.
 */
using System;

namespace Evberen.XO.Seco
{
    public class SecoMetaInformationRelevantForEntry
    {
        private String toolID;
        private Version minVersion;
        private Version maxVersion;

        public SecoMetaInformationRelevantForEntry(String toolID, Version minVersion, Version maxVersion)
        {
            if (toolID == null)
                throw new ArgumentNullException("toolID", "must not be null");

            this.toolID = toolID;
            this.minVersion = minVersion;
            this.maxVersion = maxVersion;
        }

        public String ToolID
        {
            get { return this.toolID; }
        }

        public Version MinVersion
        {
            get { return this.minVersion; }
        }

        public Version MaxVersion
        {
            get { return this.maxVersion; }
        }

        public Boolean Matches(String toolID, Version toolVersion)
        {
            if (toolID == null)
                throw new ArgumentNullException("toolID", "must not be null");
            if (toolVersion == null)
                throw new ArgumentNullException("toolVersion", "must not be null");

            if (toolID != this.toolID)
                return false;

            if (this.minVersion != null && toolVersion < this.minVersion)
                return false;

            if (this.maxVersion != null && toolVersion > this.maxVersion)
                return false;

            return true;
        }
    }
}
