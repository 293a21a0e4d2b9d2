/*
 * Parses a package manifest XmlDocument into identification, description, tool relevance, artifact
 * descriptions and requirements. The constructor reads the required fields from the SecoPackage
 * root element. It wraps any failure, from a missing element to a bad version or boolean, into one
 * ArgumentOutOfRangeException. Relevance for a given tool and version is decided by testing each
 * RelevantFor entry in turn. Artifact descriptions are read leniently, keeping good entries when
 * others fail, and an absent Requirements element becomes an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Evberen.XO.Seco.MetaInformation;

namespace Evberen.XO.Seco
{
    public class SecoMetaInformation
    {
        private SecoIdentification identification;
        private String description;
        private bool isProgrammingSytemRelevant;
        /// <summary>
        /// Initialized at declaration so the constructor can append the RelevantFor entries and the
        /// fallback entry directly.
        /// </summary>
        private List<SecoMetaInformationRelevantForEntry> relevantForEntries = new List<SecoMetaInformationRelevantForEntry>();

        public SecoMetaInformation(XmlDocument manifestXmlDocument)
        {
            if (manifestXmlDocument == null)
                throw new ArgumentNullException("manifestXmlDocument - must not be null");

            try
            {
                // The indexers return null for a missing element. A manifest without SecoPackage,
                // or without any of Name, Version, Vendor, Category, Description or
                // IsProgrammingSystemRelevant, therefore throws a NullReferenceException here,
                // which the catch below rewraps.
                XmlElement doc = manifestXmlDocument["SecoPackage"];

                String name = doc["Name"].InnerText;
                Version version = ParseVersion(doc["Version"].InnerText);
                String vendor = doc["Vendor"].InnerText;
                String category = doc["Category"].InnerText;
                this.identification = new SecoIdentification(name, version, vendor, category);

                this.description = doc["Description"].InnerText;
                // Boolean.Parse accepts only "true" or "false" in any letter case, with
                // surrounding whitespace allowed; "1" or "yes" fail the whole manifest.
                this.isProgrammingSytemRelevant = Boolean.Parse(doc["IsProgrammingSystemRelevant"].InnerText);

                // GetElementsByTagName searches all descendants, so RelevantFor elements are found
                // at any depth below SecoPackage. Tool is required. MinVersion and MaxVersion are
                // optional, but when present they must parse as a System.Version without the
                // leading 'v' that ParseVersion allows.
                foreach (XmlNode node in doc.GetElementsByTagName("RelevantFor"))
                {
                  
                    XmlAttribute toolAttr = node.Attributes["Tool"];
                    XmlAttribute minVersionAttr = node.Attributes["MinVersion"];
                    XmlAttribute maxVersionAttr = node.Attributes["MaxVersion"];
                    SecoMetaInformationRelevantForEntry entry = new SecoMetaInformationRelevantForEntry(toolAttr.Value, minVersionAttr != null ? new Version(minVersionAttr.Value) : null, maxVersionAttr != null ? new Version(maxVersionAttr.Value) : null);
                    this.relevantForEntries.Add(entry);
                }

                // If there are no RelevantFor elements but the relevance flag is set, one
                // unbounded entry for a fixed default tool is added, so IsRelevantFor answers true
                // for that tool at any version. If the flag is false and there are no elements,
                // the list stays empty and IsRelevantFor always returns false.
                if (this.relevantForEntries.Count == 0 && this.isProgrammingSytemRelevant)
                {
                    SecoMetaInformationRelevantForEntry entry = new SecoMetaInformationRelevantForEntry("SoMM", null, null);
                    this.relevantForEntries.Add(entry);
                }

                // Both calls run inside the try, so an exception from either one also becomes the
                // wrapped manifest-format error.
                ReadArtifactDescriptions(doc);
                ReadRequirements(doc);
            }
            catch (Exception e)
            {
                throw new ArgumentOutOfRangeException("filePath - unknown format of manifest xml", e);
            }
        }

        private void ReadRequirements(XmlElement secoPackageNode)
        {
            XmlNode node = secoPackageNode.SelectSingleNode("Requirements");
            if (node == null)
            {
                // Requirements is never left null after construction; an absent element gives an
                // empty item list.
                this.Requirements = new MetaInformation.Requirements() { Items = new List<Requires>() };    
                return;
            }

            this.Requirements = MetaInformation.Requirements.CreateRequirementsFromRequirementsNode(node);            
        }

        /// <summary>
        /// Accepts an optional leading 'v' or 'V', so "v1.2" becomes "1.2" and "V 1.2.3" becomes
        /// "1.2.3" after the trim. A lone "v" throws FormatException and empty text throws
        /// ArgumentNullException. What remains must have two to four numeric components, so "1"
        /// fails.
        /// </summary>
        private static Version ParseVersion(String versionString)
        {
            if (String.IsNullOrEmpty(versionString))
                throw new ArgumentNullException("versionString");

            if (versionString.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                if (versionString.Length < 2)
                    throw new FormatException("versionString");
                versionString = versionString.Substring(1).Trim();
            }   

            return new Version(versionString);
        }

        public String Name
        {
            get { return this.identification.Name; }
        }

        public String Vendor
        {
            get { return this.identification.Vendor; }
        }

        public Version Version
        {
            get { return this.identification.Version; }
        }

        public String Category
        {
            get { return this.identification.Category; }
        }

        public String Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// Describes the artifacts in the package
        /// </summary>
        public SecoMetaInformationArtifactDescription[] ArtifactDescriptions { get; private set; }

        [Obsolete("Use RelevantForEntries instead")]
        public Boolean IsProgrammingSytemRelevant
        {
            get { return this.isProgrammingSytemRelevant; }
        }

        public IList<SecoMetaInformationRelevantForEntry> RelevantForEntries
        {
            // Returns a read-only wrapper over the live list, not a copy.
            get { return this.relevantForEntries.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the SECO package identification.
        /// </summary>
        public SecoIdentification Identification
        {
            get { return this.identification; }
        }

        public Seco.MetaInformation.Requirements Requirements { get; private set; }

        /// <summary>
        /// Returns true, if the SECO package is relevant for the tool with ID <paramref name="toolID" />
        /// and the specified version <paramref name="toolVersion" />.
        /// Otherwise false is returned.
        /// </summary>
        /// <param name="toolID">"SoMM" or "LMD"</param>
        /// <param name="toolVersion">The version of <paramref name="toolID" /></param>
        public Boolean IsRelevantFor(String toolID, Version toolVersion)
        {
            if (toolID == null)
                throw new ArgumentNullException("toolID", "must not be null");
            if (toolVersion == null)
                throw new ArgumentNullException("toolVersion", "must not be null");

            // One matching entry is enough; with no entries the result is false.
            foreach (SecoMetaInformationRelevantForEntry entry in this.relevantForEntries)
            {
                if (entry.Matches(toolID, toolVersion))
                    return true;
            }
            return false;
        }

        private void ReadArtifactDescriptions(XmlElement secoPackageNode)
        {
            if (secoPackageNode == null)
                throw new ArgumentNullException("secoPackageNode - must not be null");

            // SelectSingleNode with a bare name looks only at direct children of SecoPackage.
            XmlNode node = secoPackageNode.SelectSingleNode("ArtifactDescriptions");
            if (node == null)
            {
                this.ArtifactDescriptions = Array.Empty<SecoMetaInformationArtifactDescription>();
                return;
            }

            List<SecoMetaInformationArtifactDescription> artifactDescriptions = new List<SecoMetaInformationArtifactDescription>();

            foreach (XmlNode entryNode in node.SelectNodes("SingleArtifact"))
            {
                // Each entry has its own try, so an entry that fails, such as one with an
                // unparsable version, is dropped and the loop moves on to the next.
                try
                {
                    XmlAttribute typeAttr = entryNode.Attributes["type"];
                    XmlAttribute artifactPathAttr = entryNode.Attributes["artifactPath"];
                    XmlAttribute versionAttr = entryNode.Attributes["version"];
                    XmlAttribute descriptionAttr = entryNode.Attributes["description"];
                    XmlAttribute matchingReferencesAttr = entryNode.Attributes["matchingReferences"];

                    SecoMetaInformationArtifactDescription desc;
                    // The two constructor calls differ only in whether MatchingReferences is set;
                    // without the attribute it stays null.
                    if (matchingReferencesAttr != null)
                    {
                        // Each missing attribute becomes null; only the version attribute goes
                        // through ParseVersion and can throw.
                        desc = new SecoMetaInformationArtifactDescription(typeAttr != null ? typeAttr.InnerText : null,
                            artifactPathAttr != null ? artifactPathAttr.InnerText : null,
                            versionAttr != null ? ParseVersion(versionAttr.InnerText) : null,
                            descriptionAttr != null ? descriptionAttr.InnerText : null,
                            matchingReferencesAttr != null ? matchingReferencesAttr.InnerText : null);
                    }
                    else
                    {
                        desc = new SecoMetaInformationArtifactDescription(typeAttr != null ? typeAttr.InnerText : null,
                            artifactPathAttr != null ? artifactPathAttr.InnerText : null,
                            versionAttr != null ? ParseVersion(versionAttr.InnerText) : null,
                            descriptionAttr != null ? descriptionAttr.InnerText : null);
                    }
                    artifactDescriptions.Add(desc);
                }
                catch
                {
                    // Some fields might be wrong, but we still try to get the other ones
                }
            }

            // Always an array, empty if every entry failed or none exist.
            this.ArtifactDescriptions = artifactDescriptions.ToArray();
        }
    }
}
