/*
 * A class with no members, so it serializes as an empty element.
 */
namespace JaldeMex.Installer.Manifest.ProductComponentList
{
    public class Component
    {
    }
}
