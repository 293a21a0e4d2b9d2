/*
 * Install summary for one help language, holding its overall status, installed book names, and
 * total and installed counts, all set only within this assembly.
 */
using System.Collections.Generic;

namespace MELSALIO.Help
{
    public class HelpLanguageInstallState
    {
        public string Language { get; internal set; }
        public bool InstallationStatus { get; internal set; }
        public List<string> InstalledHelpBooks { get; internal set; }
        public int TotalHelpBooks { get; internal set; }
        public int InstalledHelpBooksCount { get; internal set; }

        /// <summary>
        /// Formats all fields on one line; string.Join throws ArgumentNullException if
        /// InstalledHelpBooks was never set.
        /// </summary>
        public override string ToString()
        {
            return $"Language: {Language}, InstallationStatus: {InstallationStatus}, TotalHelpBooks: {TotalHelpBooks}, InstalledHelpBooksCount: {InstalledHelpBooksCount}, InstalledHelpBooks: [{string.Join(", ", InstalledHelpBooks)}]";
        }
    }
}
