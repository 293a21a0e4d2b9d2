/*
 * Serialized by member name, so XML must use these lowercase spellings, with unknown as zero.
 */
namespace JaldeMex.Installer.Manifest.SecoPackage
{
    public enum RequiresType
    {
        unknown,
        any,
        all,
    }
}
