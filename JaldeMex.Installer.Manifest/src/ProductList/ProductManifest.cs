/*
 * Root of a ProductList document; each Product child becomes one list item, and the constructor
 * starts the list empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductList
{
    [System.Serializable]
    [XmlRoot("ProductList")]
    public class ProductManifest
    {
        public ProductManifest()
        {
            ProductList = new List<Product>();
        }

        [XmlElement("Product")]
        public List<Product> ProductList { get; set; }
    }
}
