namespace MELSALIO.Help
{
    /// <summary>
    /// Interface for UI integrations.
    /// </summary>
    public interface IHelpConnect
    {
        /// <summary>
        /// Displays HELP user assistance landing page.
        /// </summary>
        void DisplayLandingPage();
        /// <summary>
        /// Displays a specific help book/collection.
        /// A help book / collection usually represents a document or a virtual landing page that carries many more documents structured in style of the typical SAP user assistance mapping to several products, productVersions and languages.
        /// </summary>
        /// <param name="helpBook">
        /// Specify the following information:
        /// <br/><c>"&lt;{product}&gt;/&lt;{productVersion}&gt;/&lt;{language}&gt;/&lt;{bookName}&gt;"</c>
        /// </param>
        void DisplayHelpBook(string helpBook);
        /// <summary>
        /// Displays a specific helpp book/collection at the position the internal index is pointing at.
        /// </summary>
        /// <param name="helpIndex">
        /// Specify the following information:
        /// <br/><c>"&lt;{product}&gt;/&lt;{productVersion}&gt;/&lt;{language}&gt;/&lt;{bookName}&gt;/&lt;{indexName}&gt;"</c>
        ///</param>
        void DisplayHelpBookIndex(string helpIndex);
        /// <summary>
        /// Displays a specific helpp book/collection at the position the internal index is pointing at.
        /// </summary>
        /// <param name="helpBook">
        /// Specify the following information:
        /// <br/><c>"&lt;{product}&gt;/&lt;{productVersion}&gt;/&lt;{language}&gt;/&lt;{bookName}&gt;"</c>
        /// </param>
        /// <param name="helpIndex">
        /// Specify the index like in <see cref="DisplayHelpBookIndex(string)">DisplayHelpBookIndex</see>(string).
        ///</param>
        void DisplayHelpBookIndex(string helpBook, string helpIndex);
        /// <summary>
        /// Displays a specific helpp book/collection at the position the topic is referencing to.
        /// </summary>
        /// <param name="helpBook">
        /// Specify the following information:
        /// <br/><c>"&lt;{product}&gt;/&lt;{productVersion}&gt;/&lt;{language}&gt;/&lt;{bookName}&gt;"</c>
        /// </param>
        /// <param name="helpTopicId">
        /// Topic reference of a help book/collection.
        /// </param>
        void DisplayHelpBookTopic(string helpBook, string helpTopicId);
        /// <summary>
        /// Displays a specific virtual landing page.
        /// A vLP is the place HELP helps collecting all related help and is guideing the user for each composition of language, product and productVersion. Each book may be assigned to one/many vLPs.
        /// </summary>
        /// <param name="vLpPath">Specify a vLP as follows: "<c>&lt;{product}&gt;/&lt;{productVersion}&gt;/&lt;{language}&gt;/&lt;{vLpName}&gt;</c>".</param>
        void DisplayVirtualLandingPage(string vLpPath);
    }
}
