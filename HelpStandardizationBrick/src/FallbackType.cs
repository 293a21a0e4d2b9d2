/*
 * Declares two fallback kinds, HelpId and HelpIndex, with fixed numeric values.
 */
namespace HelpStandardizationBrick
{
    internal enum FallbackType
    {
        HelpId = 0,
        HelpIndex = 1,
    }
}
