namespace JaldeMex.Installer.Data
{
    using System;
    using System.IO;

    /// <summary>
    /// Names derived from the catalogue: product labels (ProductId_Version_Build, like seco labels) and install folders.
    /// </summary>
    public static class Converters
    {
        /// <summary>
        /// The label of a product version is the name of its product specification file without extension.
        /// </summary>
        public static string CreateProductLabel(string productSpecificationFile)
        {
            return Path.GetFileNameWithoutExtension(productSpecificationFile);
        }

        public static string GetProductId(string productLabel)
        {
            // A null label gives null. A label without '_' is returned whole.
            return productLabel?.Split('_')[0];
        }

        /// <summary>
        /// V followed by major and minor version, e.g. V2.1 for 2.1.3.0.
        /// </summary>
        public static string GetCustomInstallFolder(string versionId)
        {
            // Throws unless the id parses as 2 to 4 numeric parts. Build and revision are dropped.
            var version = new Version(versionId);
            return "V" + version.Major + "." + version.Minor;
        }
    }
}
