namespace JaldeMex.Installer.Manifest.VersionSpecification
{
    using ProductList;

    /// <summary>
    /// The product list entry a selected version was read from, written back into the product list of an offline medium.
    /// </summary>
    public class ProductXmlData
    {
        /// <summary>
        /// Null until a product entry is assigned.
        /// </summary>
        public Product Product { get; set; }
    }
}
