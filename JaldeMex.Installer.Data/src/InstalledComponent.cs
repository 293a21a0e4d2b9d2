namespace JaldeMex.Installer.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// An installed basic item: the components it came from and the products it was installed into.
    /// </summary>
    public class InstalledComponent
    {
        /// <summary>
        /// Both lists are exposed read-only, so only the Add methods change them. Entries keep
        /// insertion order, and duplicates are not filtered.
        /// </summary>
        private readonly List<string> _sourceComponents = new List<string>();
        private readonly List<string> _targetProducts = new List<string>();

        public string UniqueId { get; set; }

        public string SourceItem { get; set; }

        public IReadOnlyList<string> SourceComponents => _sourceComponents;

        public IReadOnlyList<string> TargetProducts => _targetProducts;

        public void AddSourceComponent(string componentLabel)
        {
            _sourceComponents.Add(componentLabel);
        }

        public void AddTargetProducts(string productLabel)
        {
            _targetProducts.Add(productLabel);
        }
    }
}
