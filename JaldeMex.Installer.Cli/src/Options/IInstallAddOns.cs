/*
 * The shape shared by add-on install options: product details plus the add-ons and the two ignore
 * switches.
 */
using System.Collections.Generic;

namespace JaldeMex.Installer.Cli.Options
{
    public interface IInstallAddOns: IProductDetails
    {
        IEnumerable<string> AddOns { get; set; }

        bool IgnoreWrongChecksumOrSignatures { get; set; }

        bool IgnorePendingActions { get; set; }
    }
}
