using System;
using System.Collections.Generic;

namespace JaldeMex.Installer.Engine.Product
{
    /// <summary>
    /// Container class for method ExecuteLocalComponentsInstallation's exposed event
    /// </summary>
    public class InstallUpgradeComponentsEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InstallUpgradeComponentsEventArgs(string productLabel, IReadOnlyCollection<string> installableComponentsLabels)
        {
            // Neither argument is checked, so a null label or list is stored as given.
            ProductLabel = productLabel;
            // The collection is kept by reference, not copied, so later changes the caller makes
            // to it show through this property.
            InstallableComponentsLabels = installableComponentsLabels;
        }

        /// <summary>
        /// Name of the product we want to install the components of
        /// </summary>
        public string ProductLabel { get; }

        /// <summary>
        /// List of components that will attempt to install
        /// </summary>
        public IReadOnlyCollection<string> InstallableComponentsLabels { get; }

        /// <summary>
        /// Install Finished status (false until ExecuteLocalComponentsInstallation finishes)
        /// </summary>
        public bool IsInstallCompleted { get; set; }
    }
}
