/*
 * Read-only description of one package artifact, taken from a manifest SingleArtifact element's
 * attributes; any field is null when its attribute is missing.
 */
using System;

namespace Evberen.XO.Seco
{
    public class SecoMetaInformationArtifactDescription
    {
        public SecoMetaInformationArtifactDescription(String type, String artifactPath, Version version, String description)
        {
            Type = type;
            ArtifactPath = artifactPath;
            Version = version;
            Description = description;
        }


        /// <summary>
        /// Chains to the four-argument constructor and then sets MatchingReferences, which
        /// otherwise stays null.
        /// </summary>
        public SecoMetaInformationArtifactDescription(String type, String artifactPath, Version version, String description, String matchingReferences)
            : this(type, artifactPath, version, description)
        {
            MatchingReferences = matchingReferences;
        }

        public String Type { get; private set; }
        public String ArtifactPath { get; private set; }
        public Version Version { get; private set; }
        public String Description { get; private set; }

        public String MatchingReferences { get; private set; }
    }
}
