/*
 * Extends ProductInformation with the product's version list reference, supported languages and
 * custom registry keys, each read from its own child element.
 */
namespace JaldeMex.Installer.Manifest.ProductList
{
  using System.Xml.Serialization;

  public class Product: ProductInformation
  {
    [XmlElement("ProductVersionList")]
    public ProductVersionListElement ProductVersionList { get; set; }

    [XmlElement("SupportedLanguages")]
    public ProductLanguages SupportedLanguages { set; get; }

    [XmlElement("CustomRegistryKeys")]
    public CustomRegistryKeys CustomRegistryKeys { set; get; }
  }
}
