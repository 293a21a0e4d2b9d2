using System.Collections.Generic;

namespace JaldeMex.Installer.Utilities.CommandLineParser.Options
{
    /// <summary>
    /// Represents the command line command option to show command line help
    /// </summary>
    public class Helper
    {
        /// <summary>
        /// Both lists start empty rather than null, so a help object with no options can be
        /// enumerated or appended to directly. The public setters can still replace either list
        /// with null.
        /// </summary>
        public Helper()
        {
            Options = new List<string>();
            OptionDescriptions = new List<string>();
        }

        /// <summary>
        /// Gets or sets the help information.
        /// </summary>
        /// <value>The help information.</value>
        public string HelpInformation { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the sub title.
        /// </summary>
        /// <value>The sub title.</value>
        public string SubTitle { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public List<string> Options { get; set; }

        /// <summary>
        /// Gets or sets the option descriptions.
        /// </summary>
        /// <value>The option descriptions.</value>
        public List<string> OptionDescriptions { get; set; }
    }
}
