using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Tells whether an execution (installation, removal, repair) ended successfully.
    /// </summary>
    public class ActionCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The outcome is fixed at construction, so handlers cannot change it.
        /// </summary>
        public ActionCompletedEventArgs(bool isActionSuccessfully)
        {
            IsActionSuccessfully = isActionSuccessfully;
        }

        public bool IsActionSuccessfully { get; }
    }
}
