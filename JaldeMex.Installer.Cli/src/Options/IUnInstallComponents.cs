/*
 * The component uninstall shape: product id, version, component list and pending-actions switch.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Cli.Options
{
    public interface IUnInstallComponents:IUninstallDetails
    {
        IEnumerable<string> Components { get; set; }
        bool IgnorePendingActions { get; set; }
    }
}
