using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Progress of the extraction, installation or removal of a component.
    /// </summary>
    public class InstallerProgressEventArgs : EventArgs
    {
        /// <summary>
        /// isActionCompleted defaults to false, so callers that report an intermediate step can
        /// leave it out.
        /// </summary>
        public InstallerProgressEventArgs(int progressValue, InstallerAction currentAction, bool isActionCompleted = false)
        {
            ProgressValue = progressValue;
            CurrentAction = currentAction;
            IsActionCompleted = isActionCompleted;
        }

        public int ProgressValue { get; }

        public InstallerAction CurrentAction { get; }

        public bool IsActionCompleted { get; }
    }
}
