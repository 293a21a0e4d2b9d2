using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Xml;

namespace JaldeMex.Platform.Templates.Installation
{
    /// <summary>
    /// Installs a template library by splitting one source document into three deflate-compressed
    /// files (.templateinfo, .templatelib, .templateprop) under the repository root. Uninstalling
    /// deletes those three files.
    /// </summary>
    public static class TemplateInstaller
    {
        #region " File Common Functions "

        /// <summary>
        /// Read a file as an XML document
        /// </summary>
        /// <param name="filePath">
        /// path name for the file
        /// </param>
        /// <returns>
        /// XML Document, or nothing if the file is not valid XML
        /// </returns>
        private static XmlDocument ReadFileAsXmlDocument(string filePath)
        {
            // attempt to read the file as an ordinary XML file
            try
            {
                // Any failure here, including a missing or unreadable file, yields null rather
                // than an exception. The caller therefore cannot tell a missing file from
                // compressed content.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(filePath);
                return xmlDoc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Read a library file as an XML Document
        /// </summary>
        /// <param name="filePath">
        /// Path name for the file
        /// </param>
        /// <returns>
        /// XML DOcument read from the file
        /// </returns>
        /// <remarks>
        /// This is required because some files are stored as simple text XML, others are Deflated binary
        /// </remarks>
        private static XmlDocument ReadLibraryFile(string filePath)
        {
            // attempt to read the file as an ordinary XML file
            XmlDocument xmlDoc = ReadFileAsXmlDocument(filePath);
            // A null result is taken to mean deflated content. If the deflate read also fails, its
            // exception reaches the caller, and a missing file surfaces here as the FileStream
            // exception.
            if (xmlDoc == null)
            {
                // if that failed, attempt to read the file as a deflated stream of XML
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // leaveOpen is false, so disposing the deflate stream also closes the file
                    // stream. The outer using then disposes it a second time, which FileStream
                    // tolerates.
                    using (DeflateStream deflateStream = new DeflateStream(fileStream, CompressionMode.Decompress, false))
                    {
                        xmlDoc = new XmlDocument();
                        xmlDoc.Load(deflateStream);
                    }
                }
            }
            return xmlDoc;
        }

        /// <summary>
        /// Write an XML document to a file, compressing it using deflate
        /// </summary>
        /// <param name="xmlDoc">
        /// XML Document to write to the file
        /// </param>
        /// <param name="filePath">
        /// Path name of the file
        /// </param>
        private static void WriteLibraryFile(XmlDocument xmlDoc, string filePath)
        {
            // write the file
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                // The deflate stream must be disposed before the file stream so its final
                // compressed block is written, and the nested usings give that order. leaveOpen is
                // true, so the outer using closes the file.
                using (DeflateStream deflateStream = new DeflateStream(fileStream, CompressionMode.Compress, true))
                {
                    xmlDoc.Save(deflateStream);
                }
            }
        }

        /// <summary>
        /// Delete a template library file, unlocking it first if it is locked.
        /// </summary>
        /// <param name="filePath">
        /// Path name of the file to delete
        /// </param>
        private static void DeleteLibraryFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                // File.Delete refuses read-only files, so the read-only flag is cleared first and
                // the other attributes are kept. A file that does not exist is skipped silently.
                FileAttributes fa = File.GetAttributes(filePath);
                File.SetAttributes(filePath, fa & ~FileAttributes.ReadOnly);
                File.Delete(filePath);
            }
        }

        #endregion


        #region " Install / Uninstall Functions "

        /// <summary>
        /// Generate the full pathname for a .templatelib file given the folder and library name
        /// </summary>
        /// <param name="outputFolder">
        /// Folder the file will be created in
        /// </param>
        /// <param name="libraryName">
        /// Name of the library whose file we want
        /// </param>
        /// <returns>
        /// The final installed pathname of the file
        /// </returns>
        private static string MakeLibraryFilePath(string outputFolder, string libraryName)
        {
            return CombineWithinFolder(outputFolder, libraryName + ".templatelib");
        }

        /// <summary>
        /// Combine a folder and a file name, making sure the result stays inside the folder
        /// </summary>
        private static string CombineWithinFolder(string folder, string fileName)
        {
            // Path.Combine returns fileName alone when it is rooted, and ".." segments can climb
            // out of the folder. The full-path check below rejects both.
            string filePath = Path.Combine(folder, fileName);
            string basePath = Path.GetFullPath(folder);
            // The trailing separator stops a sibling folder that shares the prefix from passing.
            // With folder C:\Lib, the path C:\LibX\a.templatelib must not match C:\Lib\.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            // The comparison ignores case, matching case-insensitive file systems. The combined
            // path is returned as built, not its full path.
            if (!Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Library file name " + fileName + " is not valid.");
            return filePath;
        }

        /// <summary>
        /// Generate the full pathname for a .templateprop file given the folder and library name
        /// </summary>
        /// <param name="outputFolder">
        /// Folder the file will be created in
        /// </param>
        /// <param name="libraryName">
        /// Name of the library whose file we want
        /// </param>
        /// <returns>
        /// The final installed pathname of the file
        /// </returns>
        private static string MakePropertyFilePath(string outputFolder, string libraryName)
        {
            return CombineWithinFolder(outputFolder, libraryName + ".templateprop");
        }

        /// <summary>
        /// Generate the full pathname for a .templateinfo file given the folder and library name
        /// </summary>
        /// <param name="outputFolder">
        /// Folder the file will be created in
        /// </param>
        /// <param name="libraryName">
        /// Name of the library whose file we want
        /// </param>
        /// <returns>
        /// The final installed pathname of the file
        /// </returns>
        private static string MakeInfoFilePath(string outputFolder, string libraryName)
        {
            return CombineWithinFolder(outputFolder, libraryName + ".templateinfo");
        }

        /// <summary>
        /// Strip a .templatelib XML Document down to the XML that will be written to the .templateinfo file
        /// </summary>
        /// <param name="xmlDoc">
        /// XML Document whose content will be modified
        /// </param>
        /// <param name="outputFolder">
        /// Folder for the final file to be written to
        /// </param>
        /// <param name="templateName">
        /// Name for the final file
        /// </param>
        private static void CreateInfoFile(XmlDocument xmlDoc, string outputFolder, string templateName)
        {
            // remove attributes and nodes that are not required by the .templateinfo file
            xmlDoc.DocumentElement.Attributes.RemoveNamedItem("helpId");
            // The matches are copied to a list before removal so deleting nodes does not disturb
            // the node list being iterated. Only propSet elements directly under the root are
            // removed here.
            foreach (XmlNode propSet in xmlDoc.DocumentElement.SelectNodes("propSet").Cast<XmlNode>().ToList())
                xmlDoc.DocumentElement.RemoveChild(propSet);
            // Setting IsEmpty drops every child of each template. The info file therefore keeps
            // only the root's and the templates' attributes, minus helpId.
            foreach (XmlNode template in xmlDoc.DocumentElement.SelectNodes("deviceTemplate | functionTemplate"))
            {
                template.Attributes.RemoveNamedItem("helpId");
                (template as XmlElement).IsEmpty = true;
            }

            // write the file
            WriteLibraryFile(xmlDoc, MakeInfoFilePath(outputFolder, templateName));
        }

        /// <summary>
        /// Strip a .templatelib XML Document down to the XML that will be written to the .templateprop file
        /// </summary>
        /// <param name="xmlDoc">
        /// XML Document whose content will be modified
        /// </param>
        /// <param name="outputFolder">
        /// Folder for the final file to be written to
        /// </param>
        /// <param name="templateName">
        /// Name for the final file
        /// </param>
        private static void CreatePropertyFile(XmlDocument xmlDoc, string outputFolder, string templateName)
        {
            // remove attributes and nodes that are not required by the .templateprop file
            foreach (XmlNode template in xmlDoc.DocumentElement.SelectNodes("deviceTemplate | functionTemplate"))
            {
                // The children are copied to a list before removal. Only element children are
                // examined, so text and comments remain, and root-level propSets and helpId
                // attributes stay in this file.
                foreach (XmlNode propSet in template.SelectNodes("*").Cast<XmlNode>().ToList())
                {
                    if (propSet.Name != "propSet")
                        template.RemoveChild(propSet);
                }
            }

            // write the file
            WriteLibraryFile(xmlDoc, MakePropertyFilePath(outputFolder, templateName));
        }

        /// <summary>
        /// Strip a .templatelib XML Document down to the XML that will be written to the .templatelib file
        /// </summary>
        /// <param name="xmlDoc">
        /// XML Document whose content will be modified
        /// </param>
        /// <param name="outputFolder">
        /// Folder for the final file to be written to
        /// </param>
        /// <param name="templateName">
        /// Name for the final file
        /// </param>
        private static void CreateLibraryFile(XmlDocument xmlDoc, string outputFolder, string templateName)
        {
            // remove attributes and nodes that are not required by the .templatelib file
            xmlDoc.DocumentElement.Attributes.RemoveNamedItem("helpId");
            foreach (XmlNode propSet in xmlDoc.DocumentElement.SelectNodes("propSet").Cast<XmlNode>().ToList())
                xmlDoc.DocumentElement.RemoveChild(propSet);
            foreach (XmlNode template in xmlDoc.DocumentElement.SelectNodes("deviceTemplate | functionTemplate"))
            {
                template.Attributes.RemoveNamedItem("helpId");
                // Removes the template-level propSets, the complement of what the property file
                // keeps.
                foreach (XmlNode propNode in template.SelectNodes("propSet").Cast<XmlNode>().ToList())
                    template.RemoveChild(propNode);
            }

            // write the file
            WriteLibraryFile(xmlDoc, MakeLibraryFilePath(outputFolder, templateName));
        }

        /// <summary>
        /// Fidn the output folder for the installed files, and create it if it doesn't exist
        /// </summary>
        /// <param name="rootFolder">
        /// Repository process root folder
        /// </param>
        /// <param name="isDeviceTemplate">
        /// True for device templates, false for function templates
        /// </param>
        /// <returns>
        /// Output folder path name
        /// </returns>
        private static string GetOutputFolder(string rootFolder, bool isDeviceTemplate)
        {
            // validate params
            if (!Directory.Exists(rootFolder))
                throw new ArgumentException("Repository Root Folder " + rootFolder + " not existing.");

            // create folders going down the tree as necessary
            string libraryFolder = Path.Combine(rootFolder, "Template Libraries");
            // Install and uninstall both call this, so uninstalling under a root without these
            // folders still creates them.
            if (!Directory.Exists(libraryFolder))
                Directory.CreateDirectory(libraryFolder);
            // Any value other than true selects function templates, and the two kinds never share
            // a folder.
            string typeFolder = isDeviceTemplate ? "Device Templates" : "Function Templates";
            string outputFolder = Path.Combine(libraryFolder, typeFolder);
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);
            return outputFolder;
        }

        /// <summary>
        /// Delete a template library's existing files.
        /// </summary>
        /// <param name="outputFolder">
        /// Main folder name
        /// </param>
        /// <param name="libraryName">
        /// Name of library
        /// </param>
        private static void DeleteLibraryFiles(string outputFolder, string libraryName)
        {
            // delete any existing library file
            string libraryFile = MakeLibraryFilePath(outputFolder, libraryName);
            // All three paths are built, and so validated, before any deletion. A library name
            // that escapes the folder therefore throws before any file is removed.
            string infoFile = MakeInfoFilePath(outputFolder, libraryName);
            string propertyFile = MakePropertyFilePath(outputFolder, libraryName);

            DeleteLibraryFile(infoFile);
            DeleteLibraryFile(libraryFile);
            DeleteLibraryFile(propertyFile);
        }

        /// <summary>
        /// Install a template library from a source file
        /// </summary>
        /// <param name="importFile">
        /// Full path name of the external template library file being imported
        /// </param>
        /// <param name="rootFolder">
        /// Repository root folder
        /// </param>
        /// <param name="libraryName">
        /// Name of the installed library - returned by reference
        /// </param>
        /// <param name="isDeviceTemplate">
        /// True for a device template, false for a function template - returned by reference
        /// </param>
        public static void InstallTemplateLibrary(string importFile, string rootFolder, out string libraryName, out bool isDeviceTemplate)
        {
            // validate params
            if (rootFolder == null)
                throw new ArgumentNullException("rootFolder");
            // The root folder's existence is not checked here. GetOutputFolder throws
            // ArgumentException for a missing root only after the source file has been read.
            if (importFile == null)
                throw new ArgumentNullException("importFile");

            // read the entire library file in
            XmlDocument xmlDoc = ReadLibraryFile(importFile);
            // Only the exact, case-sensitive value "Device" selects a device template, and any
            // other kind is a function template. A missing kind or name attribute throws
            // NullReferenceException.
            isDeviceTemplate = xmlDoc.DocumentElement.Attributes["kind"].Value == "Device";
            libraryName = xmlDoc.DocumentElement.Attributes["name"].Value;
            // Each Create method strips its document in place, so clones are taken before any
            // stripping. The original document is handed to CreatePropertyFile last.
            XmlDocument libraryXmlDoc = xmlDoc.Clone() as XmlDocument;
            XmlDocument infoXmlDoc = xmlDoc.Clone() as XmlDocument;

            // work out where our output folder will be and create it if required
            string outputFolder = GetOutputFolder(rootFolder, isDeviceTemplate);

            // delete any existing library file, info file and property file
            DeleteLibraryFiles(outputFolder, libraryName);

            // strip down the library file to just the info
            CreateInfoFile(infoXmlDoc, outputFolder, libraryName);

            //Create library file
            CreateLibraryFile(libraryXmlDoc, outputFolder, libraryName);

            // strip down the library file to just the properties
            CreatePropertyFile(xmlDoc, outputFolder, libraryName);
        }

        /// <summary>
        /// Uninstall all files relating to a template library
        /// </summary>
        /// <param name="rootFolder">
        /// Repository root folder
        /// </param>
        /// <param name="libraryName">
        /// Library name
        /// </param>
        /// <param name="isDeviceTemplate">
        /// True for device tepmlates, false for function templates
        /// </param>
        public static void UninstallTemplateLibrary(string rootFolder, string libraryName, bool isDeviceTemplate)
        {
            // validate params
            if (rootFolder == null)
                throw new ArgumentNullException("rootFolder");
            if (libraryName == null)
                throw new ArgumentNullException("libraryName");

            // work out where our output folder will be and create it if required
            string outputFolder = GetOutputFolder(rootFolder, isDeviceTemplate);

            // unlock and delete any existing library file
            DeleteLibraryFiles(outputFolder, libraryName);
        }

        #endregion
    }
}
