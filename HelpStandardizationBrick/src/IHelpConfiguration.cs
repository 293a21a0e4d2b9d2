using System;
using System.Net;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Interface defining the Control and real time change of Configuration of Help Updater
    /// </summary>
    public interface IHelpConfiguration
    {
        /// <summary>
        /// OnLine Mode
        /// </summary>
        bool OnlineMode { get; set; }

        /// <summary>
        /// Online Help will be opened if Help is not available offline
        /// </summary>
        bool Fallback2Local { get; set; }

        /// <summary>
        /// Set true, if you want to use the offline help in the case that no online-Help is available (no internet).
        /// </summary>
        bool Fallback2Online { get; set; }

        /// <summary>
        /// Set help Language for Interface. Please note that this value is treated as a label to offer multi language interface.(optional)
        /// </summary>
        string HelpLanguage { get; set; }

        /// <summary>
        /// Set product you want help for.
        /// </summary>
        string Product { get; set; }

        /// <summary>
        /// Set Version of help you want to have.
        /// </summary>
        string ProductVersion { get; set; }

        /// <summary>
        /// Set Web Uri of Help Server.
        /// </summary>
        Uri BaseWebUri { get; set; }

        /// <summary>
        /// Set the file Uri the offline help is installed in.
        /// </summary>
        Uri BaseFileUri { get; set; }

        /// <summary>
        /// Set Proxy credentials for downloading sitemap file from webserver.
        /// </summary>
        NetworkCredential NetworkCredentials { get; set; }

        /// <summary>
        /// Shows configuration Dialog    
        /// </summary>
        void ConfigDialogShow();
    }
}
