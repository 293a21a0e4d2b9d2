namespace JaldeMex.Installer.Data.Structures
{
    using System.Collections.Generic;
    using Manifest;

    /// <summary>
    /// A product of the product list.
    /// </summary>
    public class ProductInfo
    {
        public string Id { get; set; }

        public TranslatableElement Name { get; set; }

        /// <summary>
        /// Name and DisplayName are independent; AvailableLanguages starts empty rather than null,
        /// so entries can be added without a check.
        /// </summary>
        public TranslatableElement DisplayName { get; set; }

        /// <summary>
        /// Language tag to installer parameter.
        /// </summary>
        public Dictionary<string, string> AvailableLanguages { get; set; } = new Dictionary<string, string>();
    }
}
