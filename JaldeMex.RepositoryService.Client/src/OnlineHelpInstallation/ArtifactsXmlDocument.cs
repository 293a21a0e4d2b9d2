/*
 * Wraps an XML document of Artifact elements, each with a file name and an integer Revision
 * attribute, and keeps a dictionary from file name to revision in step with it. The constructor
 * builds the dictionary once from the document. SetArtifact and RemoveArtifact then edit both the
 * XML nodes and the dictionary, so queries never reparse the XML. Load reads a file into a new
 * instance, and Save writes the wrapped document back with any edits made since loading.
 */
using System.Collections.Generic;
using System.Xml;

namespace JaldeMex.RepositoryService.Client.OnlineHelpInstallation
{
    internal sealed class ArtifactsXmlDocument
    {
        /// <summary>
        /// Shared with the caller that passed it in, so edits made here change that same
        /// XmlDocument object.
        /// </summary>
        private XmlDocument xmlDoc;
        /// <summary>
        /// Cache of file name to revision that every query reads, so each edit updates it together
        /// with the XML.
        /// </summary>
        private Dictionary<string, int> revisionsByArtifact;

        public ArtifactsXmlDocument(XmlDocument xmlDoc)
        {
            // Do not use XmlDocument.Clone here! (as a performance improvement) Instead it is necessary to save the xmlDocument
            // after another change is made and create a new ArtifactsXmlDocument using new XmlDocument(<path>).Load(<path>)
            this.xmlDoc = xmlDoc;
            Init();
        }

        /// <summary>
        /// Matches the attribute name case-insensitively, so "FileName" and "filename" both count.
        /// An element without the attribute yields an empty string, which then acts as an ordinary
        /// key.
        /// </summary>
        private string GetFileName(XmlNode ArtifactNode)
        {
            foreach (XmlAttribute Attribute in ArtifactNode.Attributes)
            {
                if (Attribute.Name.ToLower() == "filename")
                {
                    return Attribute.Value;
                }
            }
            return string.Empty;
        }

        private void Init()
        {
            this.revisionsByArtifact = new Dictionary<string, int>();

            // Searches all descendants named Artifact, not only direct children. A repeated file
            // name makes Add throw, and a missing or non-numeric Revision attribute makes parsing
            // throw, so such a document cannot be wrapped.
            foreach (XmlNode artifactItem in this.xmlDoc.DocumentElement.GetElementsByTagName("Artifact"))
            {
                var fileName = GetFileName(artifactItem);
                var revision = int.Parse(artifactItem.Attributes["Revision"].Value);
                this.revisionsByArtifact.Add(fileName, revision);
            }
        }

        public IEnumerable<string> ArtifactFilenames => this.revisionsByArtifact.Keys;
        public bool ExistsArtifact(string artifactFilename) => this.revisionsByArtifact.ContainsKey(artifactFilename);
        public int GetArtifactRevision(string artifactFilename) => this.revisionsByArtifact[artifactFilename];

        public int ArtifactCount => this.revisionsByArtifact.Count;

        public void SetArtifact(string artifactName, int artifactRevision)
        {
            bool matchingArtifactFound = false;
            // Updates the first element whose file name matches. If none does, the code below
            // appends a new Artifact element under the root with FileName and Revision attributes.
            foreach (XmlNode artifactItem in this.xmlDoc.DocumentElement.GetElementsByTagName("Artifact"))
            {
                if (this.GetFileName(artifactItem) == artifactName)
                {
                    artifactItem.Attributes["Revision"].Value = artifactRevision.ToString();
                    matchingArtifactFound = true;
                    break;
                }
            }

            if (!matchingArtifactFound)
            {
                var newItemNode = this.xmlDoc.CreateNode(XmlNodeType.Element, "Artifact", null);
                var nameAttribute = this.xmlDoc.CreateAttribute("FileName");
                var revisionAttribute = this.xmlDoc.CreateAttribute("Revision");

                nameAttribute.Value = artifactName;
                revisionAttribute.Value = artifactRevision.ToString();

                newItemNode.Attributes.Append(nameAttribute);
                newItemNode.Attributes.Append(revisionAttribute);

                this.xmlDoc.DocumentElement.AppendChild(newItemNode);
            }
            // Indexer assignment adds or overwrites, so the cache matches the XML in both
            // branches.
            this.revisionsByArtifact[artifactName] = artifactRevision;
        }

        public void RemoveArtifact(string artifactName)
        {
            var xmlNode = this.xmlDoc.DocumentElement;
            bool matchingArtifactFound = false;
            // Breaks right after removing, so the loop does not keep walking the node list it just
            // changed. An absent name throws before the cache is touched.
            foreach (XmlNode artifactItem in xmlNode.GetElementsByTagName("Artifact"))
            {
                if (this.GetFileName(artifactItem) == artifactName)
                {
                    xmlNode.RemoveChild(artifactItem);
                    matchingArtifactFound = true;
                    break;
                }
            }
            if (!matchingArtifactFound)
            {
                throw new System.ArgumentOutOfRangeException("no such item");
            }
            this.revisionsByArtifact.Remove(artifactName);
        }

        public static ArtifactsXmlDocument Load(string filename)
        {
            var doc = new XmlDocument();
            doc.Load(filename);
            return new ArtifactsXmlDocument(doc);
        }

        public static void Save(ArtifactsXmlDocument doc, string filename)
        {
            doc.xmlDoc.Save(filename);
        }
    }
}
