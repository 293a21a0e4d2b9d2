/*
 * Carries an integer progress value and a completion flag for MSI events raised by
 * MsiServiceHandler; both are fixed at construction.
 */
using System;

namespace JaldeMex.Installer.Engine.MsiSeviceHandler
{
    /// <summary>
    ///     Eventargs for msi events <see cref="MsiServiceHandler"/> .
    /// </summary>
    internal class MsiEventArgs : EventArgs
    {
        public MsiEventArgs(int progress, bool isActionCompleted)
        {
            Progress = progress;
            IsActionCompleted = isActionCompleted;
        }

        public bool IsActionCompleted { get; }
        public int Progress { get; }
    }
}
