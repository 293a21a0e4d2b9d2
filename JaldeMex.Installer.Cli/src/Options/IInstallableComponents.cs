/*
 * The shape shared by component install options: product details plus languages, components,
 * ignore switches, install paths for the application and help, a drive for additional components,
 * and offline help languages.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Cli.Options
{
    public interface IInstallableComponents:IProductDetails
    {
        IEnumerable<string> Languages { get; set; }

        IEnumerable<string> Components { get; set; }

        bool IgnoreWrongChecksumOrSignatures { get; set; }

        bool IgnorePendingActions { get; set; }

        string InstallationPathApplication { get; set; }
        string InstallationPathOlh { get; set; }
        string InstallationDriveAdditionalComponents { get; set; }
        IEnumerable<string> OfflineHelpLanguages { get; set; }

    }
}
