/*
 * Plain data holder for a help book's language, hierarchy path, internal name and display name.
 */
namespace HelpStandardizationBrick
{
    public class HelpBook
    {
        public string Language { get; set; }
        public string HelpBookHierarchyPath { get; set; }
        public string HelpBookInternalName { get; set; }
        public string HelpBookDisplayName { get; set; }
    }
}
