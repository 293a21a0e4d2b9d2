/*
 * The add-on uninstall shape: product id, version, add-on list and pending-actions switch.
 */
using System.Collections.Generic;

  namespace JaldeMex.Installer.Cli.Options
  {
    public interface IUnInstallAddOns:IUninstallDetails
    {
        IEnumerable<string> AddOns { get; set; }

        bool IgnorePendingActions { get; set; }
    }
  }
