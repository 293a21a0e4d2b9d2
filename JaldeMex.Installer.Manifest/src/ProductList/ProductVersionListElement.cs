/*
 * Type of Product's ProductVersionList element; all its content comes from ElementWithFile.
 */
using System.Xml.Serialization;

namespace JaldeMex.Installer.Manifest.ProductList
{
  public class ProductVersionListElement : ElementWithFile {}
}
