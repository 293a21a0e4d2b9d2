using System;

namespace HelpStandardizationBrick
{
    /// <summary>
    /// Interface for displaying help. This also handles written perameters in Url. See Main_Help_Update Brick for an example handling.
    /// </summary>
    public interface IHelpConnect
    {
        /// <summary>
        /// Display a site in the standardized help framework.
        /// </summary>
        /// <param name="url">An absolute System.uri object containing the url of the site.</param>
        void DisplayUrl(Uri url);

        /// <summary>
        /// Display a helpbook.
        /// </summary>
        /// <param name="helpBook">The id of the HelpBook you want to display.</param>
        void DisplayHelpBook(string helpBook);

        /// <summary>
        /// Display a landing page. This page displays all buttons for help in the standardized framework. It can be accessed by the main_help_update_landingpage.htm present in the interface folder.
        /// </summary>
        void DisplayLandingPage();

        /// <summary>
        /// Display a topic from a HelpBook.
        /// </summary>
        /// <param name="helpBook">The id of the HelpBook you want to display.</param>
        /// <param name="helpTopicId">the reference to the topic file you want to refer to - help topic should exist in SimpleTOC!</param>
        void DisplayHelpBookTopic(string helpBook, string helpTopicId);

        /// <summary>
        /// Display an Index within a help book
        /// Index should exist in Mindmap Filter!
        /// </summary>
        /// <param name="helpIndex">The Index-Element you have assigned in the MindMap</param>
        /// /// <param name="helpBook">The helpbook the topic should show up in</param>       
        void DisplayHelpBookIndex(string helpBook, string helpIndex);

        /// <summary>
        /// Display an index-filter defined in the Mindmap. 
        /// This will display the index filter in the Help Browser which shows all Topics with the given index-filter.
        /// </summary>
        /// <param name="helpIndex">The Index-Element you have assigned in the MindMap</param>
        void DisplayHelpBookIndex(string helpIndex);

        /// <summary>
        /// Display a Virtual Landing page in Info-Center
        /// </summary>
        /// <param name="vLpPath">Landing page path</param>
        void DisplayVirtualLandingPage(string vLpPath);

        /// <summary>
        /// Get the Url of the landing page.
        /// </summary>
        /// <returns>Url of the landing Page</returns>
        Uri GetLandingPageUrl();

        /// <summary>
        /// Get the url for a vLp.
        /// </summary>
        /// <param name="vLpPath">the path to the vLp in the standardized help</param>
        /// <returns>Url of vLp</returns>
        Uri GetVirtualLandingPageUrl(string vLpPath);

        /// <summary>
        /// Get the url from a HelpBooks overview page.
        /// </summary>
        /// <param name="helpBook">The id of the HelpBook you want to get.</param>
        /// <returns>the Url to a HelpBooks overview.</returns>
        Uri GetHelpBookUrl(string helpBook);

        /// <summary>
        /// Get the url to a specific HelpBook's files.
        /// </summary>
        /// <param name="helpBook">The id of the HelpBook you want to get.</param>
        /// <param name="helpTopicId">the reference to the topic file you want to refer to - help topic should exist in SimpleTOC!</param>
        /// <returns>the Url to a topic within a HelpBook.</returns>
        Uri GetHelpBookTopicUrl(string helpBook, string helpTopicId);

        /// <summary>
        /// Get the url to an index within a HelpBook.
        /// </summary>
        /// <param name="helpBook">The id of the HelpBook you want to get.</param>
        /// <param name="helpIndex">The Index-Element you have assigned in the MindMap</param>
        /// <returns>the Url to an index of a HelpBook.</returns>
        Uri GetHelpBookIndexUrl(string helpBook, string helpIndex);

        /// <summary>
        /// Get the Url to an index-filter containing all topics of the index-filter.
        /// </summary>
        /// <param name="helpIndex">The Index-Element you have assigned in the MindMap</param>
        /// <returns>the Url to an index-filter.</returns>
        Uri GetHelpBookIndexUrl(string helpIndex);
    }
}
