namespace JaldeMex.Installer.Manifest.VersionSpecification
{
    using System.Collections.Generic;
    using ProductVersionList;

    /// <summary>
    /// The version list entry of a selected version and the local copies of its specification files,
    /// copied to an offline medium.
    /// </summary>
    public class VersionXmlData
    {
        public ProductVersion Version { get; set; }

        public string VersionSpecificationXmlPath { get; set; }

        public string AddOnXmlPath { get; set; }

        /// <summary>
        /// Starts empty rather than null, so callers can add add-on entries without creating the
        /// list first.
        /// </summary>
        public List<AddOnXmlData> AddOnListContent { get; set; } = new List<AddOnXmlData>();
    }
}
