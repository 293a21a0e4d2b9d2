namespace JaldeMex.Installer.Manifest.VersionSpecification
{
    /// <summary>
    /// The version list and specification files of one add-on of a version: local paths and paths relative to the product folder.
    /// </summary>
    public class AddOnXmlData
    {
        public string AddOnVersionListXmlPath { get; set; }

        /// <summary>
        /// Names the same file as AddOnVersionListXmlPath, but relative to the product folder.
        /// </summary>
        public string RelativeAddOnVersionListXmlPath { get; set; }

        public string AddOnSpecificationXmlPath { get; set; }

        public string RelativeAddOnSpecificationXmlPath { get; set; }
    }
}
