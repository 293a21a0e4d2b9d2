using System.Collections.Generic;
using Newtonsoft.Json;

namespace MELSALIO.Help
{
    /// <summary>
    /// Contains objects of all available collections on one level.
    /// </summary>
    internal class AllCollectionsStructure
    {
        /// <summary>
        /// Contains objects of BookStructure class.
        /// </summary>
        [JsonProperty("BookData")]
        internal BookStructure[] BookData { get; set; }
        /// <summary>
        /// Contains objects of GroupStructure class.
        /// </summary>
        [JsonProperty("GroupData")]
        internal GroupStructure[] GroupData { get; set; }
        /// <summary>
        /// Contains objects of ProductStructure class.
        /// </summary>
        [JsonProperty("ProductData")]
        internal ProductStructure[] ProductData { get; set; }
        /// <summary>
        /// Contains objects of ProductVersionStructure class.
        /// </summary>
        [JsonProperty("ProductVersionData")]
        internal ProductVersionStructure[] ProductVersionData { get; set; }
        /// <summary>
        /// Contains objects of VirtualBookStructure class.
        /// </summary>
        [JsonProperty("VirtualBookData")]
        internal VirtualBookStructure[] VirtualBookData { get; set; }
    }

    /// <summary>
    /// Base class for collection structure classes.
    /// Includes most general fields.
    /// </summary>
    public class MainStructure
    {        
        /// <summary>
        /// Contains a Urls class object with current urls of item.
        /// </summary>
        [JsonProperty("urls")]
        internal Urls Urls { get; set; }        
        /// <summary>
        /// Contains a Header class object with revision information.
        /// </summary>
        [JsonProperty("header")]
        internal Header Header { get; set; }
        /// <summary>
        /// Contains the unique generic ID of item.
        /// </summary>
        [JsonProperty("nodeId")]
        internal string NodeId { get; set; }
        /// <summary>
        /// Contains the unique specific ID of item.
        /// </summary>
        [JsonProperty("nodeName")]
        internal string NodeName { get; set; }
        /// <summary>
        /// Contains an array of AssignedTo class objects to assign products to a collection.
        /// </summary>
        [JsonProperty("assignedTo")]
        internal AssignedTo[] AssignedTo { get; set; }
        /// <summary>
        /// Contains an array of Files class objects with files in the collection.
        /// </summary>
        [JsonProperty("files")]
        internal Files[] Files { get; set; }
        /// <summary>
        /// Contains an Signatures class object with the md5 hash.
        /// </summary>
        [JsonProperty("signatures")]
        internal Signatures Signatures { get; set; }
    }

    /// <summary>
    /// Contains the index items name and link.
    /// </summary>
    internal class IndexStructure
    {
        /// <summary>
        /// Contains the unique index ID.
        /// </summary>
        [JsonProperty("_id")]
        internal string id { get; set; }
        /// <summary>
        /// Contains a IndexData class object with link and name information of the index.
        /// </summary>
        [JsonProperty("data")]
        internal IndexData Data { get; set; }
        /// <summary>
        /// Contains an array of AssignedTo class objects to assign products to a collection.
        /// </summary>
        [JsonProperty("assignedTo")]
        internal AssignedTo[] AssignedTo { get; set; }
        /// <summary>
        /// Contains an array of TopicStructure class objects.
        ///</summary>
        [JsonProperty("topicData")]
        internal TopicStructure[] TopicData { get; set; }
    }

    /// <summary>
    /// Contains the topic items name and link.
    /// </summary>
    internal class TopicStructure
    {
        /// <summary>
        /// Contains the unique topic ID.
        /// </summary>
        [JsonProperty("_id")] 
        internal string id { get; set; }
        /// <summary>
        /// Contains a TopicData class object with link and name information of the topic.
        /// </summary>
        [JsonProperty("data")]
        internal TopicData Data { get; set; }
    }

    /// <summary>
    /// Object of a topic in the metadata-file.
    /// </summary>
    internal class TopicData
    {
        /// <summary>
        /// Contains the path to the file or url of the topic.
        /// </summary>
        [JsonProperty("url")]
        internal string Url { get; set; }
        /// <summary>
        /// Contains a Description class object with the name of the topic.
        /// </summary>
        [JsonProperty("displayName")]
        internal Description DisplayName { get; set; }
    }

    /// <summary>
    /// Object of am index in the metadata-file. Contain the index and links to the files.
    /// </summary>
    internal class IndexData
    {
        /// <summary>
        /// Contains Index key for the index entry.
        /// </summary>
        [JsonProperty("indexKey")]
        internal string IndexKey { get; set; }
        /// <summary>
        /// Contains the path to the file or url of the index.
        /// </summary>
        [JsonProperty("url")]
        internal string Url { get; set; }
        /// <summary>
        /// Contains the path to the help link.
        /// </summary>
        [JsonProperty("helplink")]
        internal string HelpLink { get; set; }       
        /// <summary>
        /// CONTAINS THE TYPE OF THIS OBJECT.
        /// </summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a Description class object with the name of the index.
        /// </summary>
        [JsonProperty("displayName")]
        internal Description DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object. The default description is empty.
        /// </summary>
        [JsonProperty("description")]
        internal Description Description { get; set; }
    }

    /// <summary>
    /// Derived from main structure for csh structure class.
    /// </summary>
    public class CshStructure : MainStructure
    {
        /// <summary>
        /// Contains the CshData class with detailed information of the csh entry.
        /// </summary>
        [JsonProperty("data")]
        public CshData Data { get; set; }
    }

    /// <summary>
    /// Object of a csh entry in the metadata-file. Contain the entry and links to the files.
    /// </summary>
    public class CshData
    {
        /// <summary>
        /// Contains cshKey for globally used index entry.
        /// </summary>
        [JsonProperty("cshKey")]
        internal string CshKey { get; set; }
        /// <summary>
        /// Contains the path to the file or url of the help book.
        /// </summary>
        [JsonProperty("url")]
        internal string Url { get; set; }
        /// <summary>
        /// Contains the path to the help link.
        /// </summary>
        [JsonProperty("helplink")]
        internal string HelpLink { get; set; }       
        /// <summary>
        /// Contains the type of this object.
        /// </summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a DisplayName class object.
        /// </summary>
        [JsonProperty("displayName")]
        public DisplayName DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object. The default description is empty.
        /// </summary>
        [JsonProperty("description")]
        public Description Description { get; set; }
    }

    /// <summary>
    /// Derived from main structure for book structure class.
    /// </summary>
    public class BookStructure : MainStructure
    {
        /// <summary>
        /// Contains the BookData class with detailed information of the book.
        /// </summary>
        [JsonProperty("data")]
        public BookData Data { get; set; }
    }

    /// <summary>
    /// Derived from main structure for product structure class.
    /// </summary>
    internal class ProductStructure : MainStructure
    {
        /// <summary>
        /// Contains a ProductData class for the product.
        ///</summary>
        [JsonProperty("data")]
        internal ProductData Data { get; set; }
    }

    /// <summary>
    /// Derived from main structure for productVersion structure class.
    /// </summary>
    internal class ProductVersionStructure : MainStructure
    {
        /// <summary>
        /// Contains a ProductVersionData class object for the productVersion.
        ///</summary>
        [JsonProperty("data")]
        internal ProductVersionData Data { get; set; }
    }

    /// <summary>
    /// Derived from main structure for virtualBook structure class.
    /// </summary>
    internal class VirtualBookStructure : MainStructure
    {
        /// <summary>
        /// Contains a VirtualBookData class object for the virtualBook.
        ///</summary>
        [JsonProperty("data")]
        internal VirtualBookData Data { get; set; }
    }

    /// <summary>
    /// Derived from main structure for group structure class.
    /// </summary>
    internal class GroupStructure : MainStructure
    {
        /// <summary>
        /// Contains a group class for the product.
        ///</summary>
        [JsonProperty("data")]
        internal GroupData Data { get; set; }
    }

    /// <summary>
    /// Contains general information about the revision of the file.
    /// </summary>
    internal class Header
    {
        /// <summary>
        /// Contains a Revision class object with revision and state information.
        ///</summary>
        [JsonProperty("revision")]
        internal Revision Revision { get; set; }
    }

    /// <summary>
    /// Contains revision and state information.
    /// </summary>
    internal class Revision
    {
        /// <summary>
        /// Contains the revision ID.
        ///</summary>
        [JsonProperty("revisionId")]
        internal string RevisionId { get; set; }
        /// <summary>
        /// Contains the change ID.
        ///</summary>
        [JsonProperty("changeId")]
        internal string ChangeId { get; set; }
        /// <summary>
        /// Contains the unix epoch timestamp.
        ///</summary>
        [JsonProperty("timestamp")]
        internal string Timestamp { get; set; }
        /// <summary>
        /// Contains the state of the revision.
        ///</summary>
        [JsonProperty("state")]
        internal string State { get; set; }
    }

    /// <summary>
    /// Contains the display name of the element.
    ///</summary>
    public class DisplayName
    {
        /// <summary>
        /// Default name for the file.
        /// </summary>
        [JsonProperty("default")]
        public string Name;
        /// <summary>
        /// Contains the path/display name separated by ">>" for the file.
        /// </summary>
        [JsonProperty("pathName")]
        public string PathName { get; set; }
    }

    /// <summary>
    /// Contains a description for Brick Apps.
    ///</summary>
    public class Description

    {
        /// <summary>
        /// Contains a default description text.
        ///</summary>
        [JsonProperty("default")]
        public string Default { get; set; }
    }

    /// <summary>
    /// Level for assign products to a collection.
    ///</summary>
    internal class AssignedTo
    { 
        /// <summary>
        /// Contains the type of the collection.
        /// </summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a Target class object with product, productVersion, collection and in case of a group the id.
        /// </summary>
        [JsonProperty("target")]
        internal Target Target { get; set; }
    }

    /// <summary>
    /// For target product/productVersion.
    /// </summary>
    internal class Target
    {
        /// <summary>
        /// Contains the unique ID of the group.
        ///</summary>
        [JsonProperty("nodeId")]
        internal string NodeId { get; set; }
        /// <summary>
        /// Contains the collection.
        ///</summary>
        [JsonProperty("collection")]
        internal string Collection { get; set; }
        /// <summary>
        /// Contains the type of the target.
        ///</summary> 
        [JsonProperty("type")]
        internal string Type { get; set; }
    }

    /// <summary>
    /// Just for migration reasons - do not use this.
    /// </summary>
    internal class Files
    {}

    /// <summary>
    /// Contains itself for migration reasons.
    /// </summary>
    internal class Urls
    { }

    /// <summary>
    /// Contains itself for migration reasons.
    /// </summary>
    internal class Signatures
    { }

    /// <summary>
    /// Contains available translations in requested language.
    /// </summary>
    internal class NestedHelpIndices
    {
        /// <summary>
        /// Contains the name of the virtual landing page.
        /// </summary>
        [JsonProperty("name")]
        internal string Name { get; set; }
        /// <summary>
        /// Contails the path of the landing page.
        /// </summary>
        [JsonProperty("helplink")]
        internal string Helplink { get; set; }
        /// <summary>
        /// Contains a displayName for the vLP.
        /// </summary>
        [JsonProperty("title")]
        internal string Title { get; set; }
        /// <summary>
        /// Contains objects of NestedHelpIndices class.
        /// </summary>
        [JsonProperty("entry")]
        internal NestedHelpIndices[] Entry { get; set; }
    }

    /// <summary>
    /// Contains the path to the helpIndex.xml. Format available from HSP availability service.
    /// </summary>
    internal class HelpIndexUrl{ }

    /// <summary>
    /// Contains the name of the helpIndex.xml. Format available from HSP availability service.
    /// </summary>
    internal class HelpIndexTitle{ }

    /// <summary>
    /// Contains the url to the helpTopic. Format available from HSP availability service.
    /// </summary>
    internal class HelpTopicUrl{ }

    /// <summary>
    /// Contains getHelpLibraryAvailabilityInfo data for every language.
    ///</summary>
    internal class AvailableLanguages
    {
        /// <summary>
        /// Contains an available language for the product version.
        /// </summary>
        [JsonProperty("availableLanguages")]
        internal string[] Languages { get; set; }
    }

	/// <summary>
    /// Contains detailed information to display help (content, data;ist) info
    ///</summary>
    internal class ProductData
    {
        /// <summary>
        /// Contains the version of the product.
        ///</summary>
        [JsonProperty("version")]
        internal string Version { get; set; }
        /// <summary>
        /// Contains the type of the product.
        ///</summary>
        [JsonProperty("productType")]
        internal string ProductType { get; set; }
        /// <summary>
        /// Contains the type of the collection.
        ///</summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a DisplayName class object with the name and pathName of the collection.
        ///</summary>
        [JsonProperty("displayName")]
        internal DisplayName DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object .
        ///</summary>
        [JsonProperty("description")]
        internal Description Description { get; set; }
    }

    /// <summary>
    /// Contains detailed information to display help (content, data;ist) info
    ///</summary>
    internal class ProductVersionData
    {
        /// <summary>
        /// Contains the delivery version.
        ///</summary>
        [JsonProperty("deliveryVersion")]
        internal string DeliveryVersion { get; set; }
        /// <summary>
        /// Contains the authoring party.
        ///</summary>
        [JsonProperty("authoringParty")]
        internal string AuthoringParty { get; set; }
        /// <summary>
        /// Contains the custom tag.
        ///</summary>
        [JsonProperty("customTag")]
        internal string CustomTag { get; set; }
        /// <summary>
        /// Contains the type of the collection.
        ///</summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a DisplayName class object with the name and pathName of the collection.
        /// </summary>
        [JsonProperty("displayName")]
        internal DisplayName DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object .
        /// </summary>
        [JsonProperty("description")]
        internal Description Description { get; set; }
    }

    /// <summary>
    /// Contains detailed information to display help (content, data;ist) info
    /// </summary>
    public class BookData
    {
        /// <summary>
        /// Contains the language.
        ///</summary>
        [JsonProperty("language")]
        public string Language { get; set; }
        /// <summary>
        /// Contains the size.
        ///</summary>
        [JsonProperty("size")]
        internal string Size { get; set; }
        /// <summary>
        /// Contains the size compressed.
        ///</summary>
        [JsonProperty("sizeCompressed")]
        internal string SizeCompressed { get; set; }
        /// <summary>
        /// Contains the file type.
        ///</summary>
        [JsonProperty("fileType")]
        internal string FileType { get; set; }
        /// <summary>
        /// Contains the type of the collection.
        ///</summary>
        [JsonProperty("type")]
        internal string Type { get; set; }

        /// <summary>
        /// Contains a DisplayName class object with the name and pathName of the collection.
        ///</summary>
        [JsonProperty("displayName")]
        public DisplayName DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object .
        ///</summary>
        [JsonProperty("description")]
        public Description Description { get; set; }
    }

    /// <summary>
    /// Contains detailed information to display help (content, data;ist) info
    ///</summary>
    internal class VirtualBookData
    {
        /// <summary>
        /// Contains available languages for the vlp.
        /// </summary>
        [JsonProperty("availableLanguages")]
        internal string[] AvailableLanguages { get; set; }
        /// <summary>
        /// Contains the type of the element.
        ///</summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a DisplayName class object with the name and pathName of the element.
        /// </summary>
        [JsonProperty("displayName")]
        internal DisplayName DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object .
        /// </summary>
        [JsonProperty("description")]
        internal Description Description { get; set; }
    }

    /// <summary>
    /// Contains group specific information to display Brick App icons.
    ///</summary>
    internal class GroupData
    {
        
        /// <summary>
        /// Contains a icon name (SAP icon font) for the tile.
        ///</summary>
        [JsonProperty("iconName")]
        internal string IconName { get; set; }
        /// <summary>
        /// Contains the type of the element.
        ///</summary>
        [JsonProperty("type")]
        internal string Type { get; set; }
        /// <summary>
        /// Contains a DisplayName class object with the name and pathName of the element.
        /// </summary>
        [JsonProperty("displayName")]
        internal DisplayName DisplayName { get; set; }
        /// <summary>
        /// Contains a Description class object .
        /// </summary>
        [JsonProperty("description")]
        internal Description Description { get; set; }
    }

    /// <summary>
    /// Contains data to update a book from an online source.
    ///</summary>
    internal class BookUpdateData
    {   
        /// <summary>
        /// Id of the product.
        ///</summary>
        [JsonProperty("product")]
        internal string Product { get; set; }

        /// <summary>
        /// Id of the productVersion.
        ///</summary>
        [JsonProperty("productVersion")]
        internal string ProductVersion { get; set; }

        /// <summary>
        /// Contains the 2-digit language code of the help book.
        ///</summary>
        [JsonProperty("language")]
        internal string Language { get; set; }

        /// <summary>
        /// Contains the path to the help book (product -> productVersion -> language -> book -> virtualBook).
        ///</summary>        
        [JsonProperty("bookHierarchy")]
        internal string BookHierarchy { get; set; }

        /// <summary>
        /// Contains the name of the virtual landingpage (if book is assigned to a vLp).
        ///</summary>
        [JsonProperty("virtualBookName")]
        internal string VirtualBookName { get; set; }

        /// <summary>
        /// Contains the descriptions of the book.
        ///</summary>
        [JsonProperty("bookDescription")]
        internal string BookDescription { get; set; }

        /// <summary>
        /// Contains the nodeId of the book to update.
        ///</summary>
        [JsonProperty("oldBookNodeId")]
        internal string OldBookNodeId { get; set; }

        /// <summary>
        /// Contains the nodeId of the new book.
        ///</summary>
        [JsonProperty("newbookNodeId")]
        internal string NewBookNodeId { get; set; }
    }

    /// <summary>
    /// Request object to get size values for all collections.
    ///<param name="product">Path of product id -> (group?) -> product</param>
    ///<param name="productVersion">Path of product version -> (group?) -> productVersion</param>
    ///<param name="lang">Language code</param>
    ///<param name="localBookIds">List of all available book nodeIds in this collection</param>
    ///</summary>
    internal class AllCollectionsRequest
    {       
        /// <summary>
        /// Path of product id -> (group?) -> product.
        ///</summary>
        [JsonProperty("product")]
        internal string Product { get; set; }

        /// <summary>
        /// Path of product version -> (group?) -> productVersion.
        ///</summary>
        [JsonProperty("productVersion")]
        internal string ProductVersion { get; set; }

        /// <summary>
        /// Language code.
        ///</summary>
        [JsonProperty("lang")]
        internal string HelpLanguage { get; set; }

        /// <summary>
        /// List of all available book IDs in the product version.
        ///</summary>
        [JsonProperty("localBookIds")]
        internal List<string> LocalBookIDs { get; set; }
    }

    /// <summary>
    /// Object to request the size values from the Index Manager.
    ///</summary>
    internal class HelpBookSizeRequest
    {  
        /// <summary>
        /// Size value.
        ///</summary>
        [JsonProperty("size")]
        internal string Size { get; set; }

        /// <summary>
        /// Compressed size value.
        ///</summary>
        [JsonProperty("sizeCompressed")]
        internal string SizeCompressed { get; set; }
    }
}
