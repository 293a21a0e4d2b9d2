/*
 * Source modes whose names serve as option defaults; Online is the only member.
 */
namespace JaldeMex.Installer.Cli.Options
{
    public enum SourceMode
    {
        Online
    }
}
