using System;

namespace MELSALIO.Help
{
    /// <summary>
    /// Implements HELP's configuration interface.
    /// All settings that can be changed during lifetime of IHelpManagement and IHelpConfiguration instance can be found here.
    /// </summary>
    public class HelpConfiguration : IHelpConfiguration
    {
        /// <summary>
        /// Initializes a new instance of HelpConfiguration.
        /// </summary>
        /// <param name="language">Help language.</param>
        /// <param name="product">Product being help consumer.</param>
        /// <param name="productVersion">Product version that is used by help consumer.</param>
        /// <param name="sourcedir">Source directory for a specific library language.</param>
        /// <param name="usingHttps"><b>true</b> if https should be used. Otherwise <b>false</b>.</param>
        public HelpConfiguration(string language, string product, string productVersion, Uri sourcedir = null, bool usingHttps = true)
            : this(language, product, productVersion, null, sourcedir, usingHttps) {}

        /// <summary>
        /// Initializes a new instance of HelpConfiguration.
        /// </summary>
        /// <param name="language">Help language.</param>
        /// <param name="product">Product being help consumer.</param>
        /// <param name="productVersion">Product version that is used by help consumer.</param>
        /// <param name="baseFileUri">Base uri to local metadata, used together with baseUri in interface.</param>
        /// <param name="sourcedir">Source directory for a specific library language.</param>
        /// <param name="usingHttps"><b>true</b> if https should be used. Otherwise <b>false</b>.</param>
        public HelpConfiguration(string language, string product, string productVersion, Uri baseFileUri, Uri sourcedir, bool usingHttps = true)
        {
            // Values are stored exactly as given, with no null or format check. UsingHttps,
            // BaseFileUri and SourceDir have no setter, so they stay as set here for the lifetime
            // of the instance, while Product, ProductVersion and HelpLanguage can be replaced
            // later.
            HelpLanguage = language;
            Product = product;
            ProductVersion = productVersion;
            // The shorter constructor always passes null here, so a non-null BaseFileUri is only
            // possible through this overload.
            BaseFileUri = baseFileUri;
            SourceDir = sourcedir;
            // Defaults to true in both constructors; false has to be passed explicitly.
            UsingHttps = usingHttps;
        }

        /// <summary>
        /// Gets whether http or https is supposed to be used for requests.
        /// </summary>
        public bool UsingHttps{ get; }
        /// <summary>
        /// Gets or sets the product that is help consumer.
        /// May be changed dynamically during usage of IHelpManagement and/or IHelpConfiguration interface.
        /// </summary>        
        public string Product {get; set;}
        /// <summary>
        /// Gets or sets the productVersion that is used by the help consumer.
        /// May be changed dynamically during usage of IHelpManagement and/or IHelpConfiguration interface.
        /// </summary>
        public string ProductVersion {get; set;}
        /// <summary>
        /// Gets or sets the language that should be used.
        /// May be changed dynamically during usage of IHelpManagement and/or IHelpConfiguration interface.
        /// </summary>
        public string HelpLanguage {get; set;}
        /// <summary>
        /// Gets the uri to local metadata file.
        /// </summary>
        public Uri BaseFileUri {get;}
        /// <summary>
        /// Gets the uri to the source directory of the library that should be installed or is currently been installed.
        /// </summary>
        public Uri SourceDir { get; }
    }
}
