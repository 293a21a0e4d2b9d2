using System;
using System.IO;
using System.Xml;

namespace Evberen.XO.Seco
{
    /// <summary>
    /// Represents an SECO package file. The respective SECO file must not be changed for the lifetime of this SecoFile instance.
    /// If you need to access the content of an SECO file, call Open() and close the returned instance after usage.
    /// </summary>
    public class SecoFile
    {
        /// <summary>
        /// Looked up through OpenSecoFile, so any casing of this path in the zip matches.
        /// </summary>
        private const String MANIFEST_FILE_NAME = "META-INF/manifest.xml";

        private SecoMetaInformation metaInformation;
        private String filePath;

        /// <summary>
        /// The manifest is read and parsed eagerly. A missing file, a bad zip, a missing manifest
        /// or malformed XML all fail construction with ArgumentOutOfRangeException.
        /// </summary>
        public SecoFile(String filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath - must not be null");

            if (!File.Exists(filePath))
                throw new ArgumentOutOfRangeException("filePath - file doesn't exist");

            this.filePath = filePath;

            XmlDocument doc = ReadManifestXmlDocumentFromSeco();
            this.metaInformation = new SecoMetaInformation(doc);
        }

        private XmlDocument ReadManifestXmlDocumentFromSeco()
        {
            XmlDocument doc;
            
            // The zip is opened only long enough to read the manifest. Each later Open() creates a
            // separate handle.
            using(OpenSecoFile openSecoFile = new OpenSecoFile(this.filePath))
            {
                if (!openSecoFile.ContainsArtifact(MANIFEST_FILE_NAME))
                    throw new ArgumentOutOfRangeException("filePath - no manifest found in file");

                using (System.IO.Stream stream = openSecoFile.GetArtifact(MANIFEST_FILE_NAME).GetContentStream())
                {
                    doc = new XmlDocument();
                    try
                    {
                        // Load reads the whole stream, so doc stays usable after the stream and
                        // zip are disposed.
                        doc.Load(stream);
                    }
                    catch (Exception e)
                    {
                        throw new ArgumentOutOfRangeException("filePath - manifest is not a valid xml", e);
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Gets the meta information stored within this SECO file.
        /// </summary>
        public SecoMetaInformation MetaInformation
        {
            get { return this.metaInformation; }
        }

        public String FilePath
        {
            get { return this.filePath; }
        }

        /// <summary>
        /// The caller owns the returned instance and must dispose it.
        /// </summary>
        public OpenSecoFile Open()
        {
            return new OpenSecoFile(this.filePath);
        }

        public Boolean HasSamePackageIdentification(SecoFile other)
        {
            // A null other is simply not the same package.
            if(other == null)
                return false;

            return this.metaInformation.Identification == other.metaInformation.Identification;
        }
    }
}
