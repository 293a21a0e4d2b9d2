/*
 * Value type that pairs a language string with an observable collection of help structure items.
 */
using System.Collections.ObjectModel;

namespace HelpStandardizationBrick.SiteMapHelpers
{
    internal struct LanguageCollectionOfHelpStructs
    {
        public string Language { get; set; }

        public ObservableCollection<HelpStructItem> HelpStruct { get; set; }
    }
}
