using System.Collections.ObjectModel;

namespace HelpStandardizationBrick.SiteMapHelpers
{
    /// <summary>
    /// Node of the help structure of a site map: product, version, language, folder or help book.
    /// </summary>
    internal class HelpStructItem
    {
        internal enum ItemType
        {
            Folder,
            HelpBook
        }

        /// <summary>
        /// Creates the item as a child of the parent item.
        /// </summary>
        internal HelpStructItem(HelpStructItem parent)
        {
            // A null parent makes the item a root. The item joins its parent's list before any of
            // its properties are set.
            parent?.HelpStructItemChilds.Add(this);
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string RelativePath { get; set; }

        public string Id { get; set; }

        public bool IsChecked { get; set; }

        public bool IsUpdateAvailable { get; set; }

        public bool IsDownloaded { get; set; }

        public long Size { get; set; }

        public ItemType HelpItemType { get; set; }

        /// <summary>
        /// Created with each item so that a child's constructor can add itself to the list at once;
        /// the observable collection reports every added child.
        /// </summary>
        public ObservableCollection<HelpStructItem> HelpStructItemChilds { get; set; } = new ObservableCollection<HelpStructItem>();
    }
}
