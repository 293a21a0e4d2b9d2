/*
 * Gives ElementWithFile a distinct type for the AddOnSpecificationFile element, adding no members.
 */
namespace JaldeMex.Installer.Manifest.AddOn
{
    public class AddOnSpecificationFile : ElementWithFile
    {
    }
}
