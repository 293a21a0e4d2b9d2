/*
 * Selection mode values, where Selectable is zero because no explicit numbers are given, so it is
 * the default.
 */
namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public enum SelectionMode
    {
        Selectable,
        Dependency,
        ReverseDependency,
    }
}
