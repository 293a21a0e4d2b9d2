/*
 * Keeps a list of installed packages in an XML file whose root holds Package elements. Each has
 * Name, Version, Vendor and Category, plus an optional InstalledBy element with Tool and Version
 * attributes. Every public operation first reloads the file into the shared xmlDocument field, so
 * each call sees the file as it is on disk at that moment. AddEntry either appends a new Package
 * element or rewrites the InstalledBy child of the one whose identification matches, then saves
 * the whole document back. Enumeration parses each Package element into an entry.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Evberen.XO.Seco
{
    public class InstalledSecoMarkerFile : IEnumerable<InstalledSecoMarkerEntry>
    {
        private String filePath;
        /// <summary>
        /// Replaced on every LoadDocument call and shared by AddEntry and enumeration, so it only
        /// holds the state of the most recent load.
        /// </summary>
        private XmlDocument xmlDocument;

        public InstalledSecoMarkerFile(String filePath)
		{
            if (filePath == null)
                throw new ArgumentNullException("filePath", "must not be null");

            this.filePath = filePath;
        }

        /// <summary>
        /// A missing file yields an empty in-memory document holding just the root element, so the
        /// first AddEntry creates the file. Load failures on a file that exists, such as malformed
        /// XML or denied access, are rethrown unchanged.
        /// </summary>
        private void LoadDocument()
        {
            xmlDocument = new  XmlDocument();
            try
            {
                xmlDocument.Load(filePath);
            }
            catch
            {
                if (System.IO.File.Exists(filePath))
                    throw;
                // Only the root's child Package elements are read later, so the root name itself
                // is never checked on load.
                XmlNode emptyRoot = xmlDocument.CreateNode(XmlNodeType.Element, "InstalledComponentPackages", null);
                xmlDocument.AppendChild(emptyRoot);
            }
        }

        /// <summary>
        /// Reload, lookup, change and save all happen in this one call; nothing keeps the file
        /// locked between the load and the save.
        /// </summary>
        public void AddEntry(InstalledSecoMarkerEntry entry)
        {
            LoadDocument();

            XmlNode rootNode = xmlDocument.DocumentElement;

            XmlNode entriesNode = null;
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                // Each existing Package node is fully parsed so identifications can be compared
                // with the SecoIdentification == operator. A Package node missing Name, Version,
                // Vendor or Category makes ReadEntry throw, which aborts the add before anything
                // is saved.
                if (this.IsPackageNode(node) && ReadEntry(node).Identification == entry.Identification)
                {
                    entriesNode = node;
                    break;
                }
            }

            if (entriesNode == null)
            {
                CreatePackageNode(rootNode, entry);
            }
            else
            {
                // For an existing package only the installer info is replaced; the Name, Version,
                // Vendor and Category children stay as written. If the new entry has no installer
                // version, the old InstalledBy is removed and nothing replaces it, so later reads
                // report the fallback tool.
                XmlNode installedByNode = entriesNode["InstalledBy"];
                if (installedByNode != null)
                {
                    entriesNode.RemoveChild(installedByNode);
                }
                AddInstalledByInfoToPackageNode(entriesNode, entry);
            }

            // Save rewrites the whole file from the in-memory document, including the entries that
            // were only read.
            xmlDocument.Save(filePath);
        }

        private void CreatePackageNode(XmlNode parent, InstalledSecoMarkerEntry entry)
        {
            XmlNode node = AddChildXmlTag(parent, "Package", null);
            AddChildXmlTag(node, "Name", entry.Identification.Name);
            AddChildXmlTag(node, "Version", entry.Identification.Version.ToString());
            AddChildXmlTag(node, "Vendor", entry.Identification.Vendor);
            AddChildXmlTag(node, "Category", entry.Identification.Category);
            AddInstalledByInfoToPackageNode(node, entry);
        }

        private void AddInstalledByInfoToPackageNode(XmlNode packageNode, InstalledSecoMarkerEntry entry)
        {
            if(entry.InstalledByVersion != null)
            {
                XmlNode installedByNode = AddChildXmlTag(packageNode, "InstalledBy", null);
                AddAttribute(installedByNode, "Tool", entry.InstalledByTool);
                AddAttribute(installedByNode, "Version", entry.InstalledByVersion.ToString());
            }
        }

        private XmlNode AddChildXmlTag(XmlNode parent, String tagName, String tagContentText)
        {
            XmlNode xmlTag = xmlDocument.CreateNode(XmlNodeType.Element, tagName, null);
            XmlNode addedTag = parent.AppendChild(xmlTag);
            // A null tagContentText leaves the element empty, which is how the Package container
            // element is created.
            addedTag.InnerText = tagContentText;
            return addedTag;
        }

        private XmlAttribute AddAttribute(XmlNode tag, String attributeName, String attributeValue)
        {
            XmlAttribute attribute = xmlDocument.CreateAttribute(attributeName);
            attribute.Value = attributeValue;
            tag.Attributes.Append(attribute);
            return attribute;
        }

        private InstalledSecoMarkerEntry ReadEntry(XmlNode node)
        {
            if (!IsPackageNode(node))
                throw new ArgumentOutOfRangeException("node", "not a valid entry");

            // Each indexer returns null when the child element is missing, so the InnerText access
            // then throws. The Version text must parse as a System.Version, for example "2.1.0".
            String name = node["Name"].InnerText;
            Version version = new Version(node["Version"].InnerText);
            String vendor = node["Vendor"].InnerText;
            String category = node["Category"].InnerText;

            String installedByTool;
            Version installedByVersion;
            XmlNode installedByNode = node["InstalledBy"];
            // Package nodes without InstalledBy are read with a fixed fallback tool name and
            // version instead of nulls. When InstalledBy exists, both its Tool and Version
            // attributes must be present.
            if (installedByNode == null)
            {
                installedByTool = "SoMM";
                installedByVersion = new Version(1, 32, 0, 0);
            }
            else
            {
                installedByTool = installedByNode.Attributes["Tool"].Value;
                installedByVersion = new Version(installedByNode.Attributes["Version"].Value);
            }
            SecoIdentification identification = new SecoIdentification(name, version, vendor, category);
            return new InstalledSecoMarkerEntry(identification, installedByTool, installedByVersion);
        }

        private bool IsPackageNode(XmlNode node)
        {
            return node.NodeType == XmlNodeType.Element && node.Name == "Package";
        }

        #region IEnumerable<InstalledSecoMarkerEntry> Members

        /// <summary>
        /// This is an iterator, so the file is loaded only when enumeration starts at the first
        /// MoveNext, and each new enumeration reloads it. Non-element children such as comments are
        /// skipped by IsPackageNode.
        /// </summary>
        public IEnumerator<InstalledSecoMarkerEntry> GetEnumerator()
        {
            this.LoadDocument();

            XmlNode rootNode = xmlDocument.DocumentElement;
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (IsPackageNode(node))
                    yield return ReadEntry(node);
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
