using System;

namespace MELSALIO.Help
{
    /// <summary>
    /// Interface to HELPs runtime configuration.
    /// This interface uses keyword products common in Brick Apps.
    /// However, it only uses specific subkeywords of that scope.
    /// </summary>
    public interface IHelpConfiguration
    {
        /// <summary>
        /// Gets information about whether https was configured as used protocol.
        /// </summary>
        bool UsingHttps { get; }

        /// <summary>
        /// Gets or sets target product for the following interaction.
        /// </summary>
        string Product { get; set; }

        /// <summary>
        /// Gets or sets target productVersion for the following interaction.
        /// </summary>
        string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets target language for the following interaction.
        /// </summary>
        string HelpLanguage { get; set; }

        /// <summary>
        /// Gets the target file system uri for following interactions.
        /// </summary>
        Uri BaseFileUri { get; }

        /// <summary>
        /// Gets the target source directory for further interactions.
        /// </summary>
        Uri SourceDir { get; }
    }
}
