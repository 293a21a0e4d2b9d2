using System.Collections.Generic;

namespace HelpStandardizationBrick
{
    public class HelpLanguageInstallState
    {
        public string Language { get; set; }

        /// <summary>
        /// True if all help books of the language are installed, false if none, null if some.
        /// </summary>
        public bool? InstallationStatus { get; set; }

        /// <summary>
        /// Names of the installed help books of Language; null until set.
        /// </summary>
        public List<string> InstalledHelpBooks { get; set; }
    }
}
