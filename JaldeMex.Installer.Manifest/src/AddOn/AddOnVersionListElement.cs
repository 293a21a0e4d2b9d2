/*
 * Gives ElementWithFile a distinct type for the AddOnVersionList element, adding no members.
 */
namespace JaldeMex.Installer.Manifest.AddOn
{
    public class AddOnVersionListElement : ElementWithFile
    {
    }
}
