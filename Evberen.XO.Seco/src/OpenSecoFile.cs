using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Evberen.XO.Seco
{
    /// <summary>
    /// Represents an open SECO file, in which its structure can be read.
    /// The respective SECO file must not modified while OpenSecoFile instance is usable.
    /// </summary>
    public class OpenSecoFile : IDisposable
    {
        private ZipFile zipFile;
        private List<SecoArtifact> artifacts;
        private Dictionary<String, SecoArtifact> artifactsByPath;
        
        /// <summary>
        /// Both a missing file and a file ZipFile cannot open raise ArgumentOutOfRangeException. In
        /// the second case the zip error is the inner exception.
        /// </summary>
        public OpenSecoFile(String filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath - must not be null");

            if (!File.Exists(filePath))
                throw new ArgumentOutOfRangeException("filePath - file doesn't exist");

            try
            {
                this.zipFile = new ZipFile(filePath);
            }
            catch(Exception e)
            {
                throw new ArgumentOutOfRangeException("filePath - file is not a valid zip file", e);
            }

            InitArtifacts();
        }

        private void InitArtifacts()
        {
            this.artifacts = new List<SecoArtifact>();
            this.artifactsByPath =  new Dictionary<String, SecoArtifact>();
            // Keys are upper-invariant paths, so lookups ignore case. Two entries that differ only
            // in case make Dictionary.Add throw, which fails construction.
            foreach (ZipEntry entry in this.zipFile)
            {
                // Every artifact is given the shared ZipFile, so reading content depends on it
                // staying open until Dispose.
                SecoArtifact artifact = new SecoArtifact(this.zipFile, entry);
                this.artifacts.Add(artifact);
                this.artifactsByPath.Add(artifact.ArtifactPath.ToUpperInvariant(), artifact);
            }
        }

        /// <summary>
        /// Order follows the order in which ZipFile enumerates its entries.
        /// </summary>
        public IList<SecoArtifact> Artifacts
        {
            get { return this.artifacts; }
        }

        /// <summary>
        /// Returns true, if this SECO file contains artifact with <paramref name="artifactPath"/>.
        /// Otherwise it returns false.
        /// </summary>
        /// <param name="artifactPath">The path to the artifact.</param>
        /// <returns></returns>
        public Boolean ContainsArtifact(String artifactPath)
        {
            // The lookup is case-insensitive: "meta-inf/MANIFEST.xml" finds
            // "META-INF/manifest.xml".
            return artifactsByPath.ContainsKey(artifactPath.ToUpperInvariant());
        }
        /// <summary>
        /// Returns the SECO artifact with the specific <paramref name="artifactPath"/>.
        /// KeyNotFoundException is thrown, if no such artifact exists.
        /// </summary>
        /// <param name="artifactPath">The path to the artifact.</param>
        /// <returns></returns>
        public SecoArtifact GetArtifact(String artifactPath)
        {
            return artifactsByPath[artifactPath.ToUpperInvariant()];
        }

        /// <summary>
        /// Closing the zip ends access to artifact content obtained from this instance.
        /// </summary>
        public void Dispose()
        {
            if(this.zipFile != null)
            {
                this.zipFile.Close();
            }
        }
    }
}
