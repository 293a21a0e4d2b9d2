using System;
using JaldeMex.Installer.Utilities;

namespace JaldeMex.Installer.WindowPopUp
{
    /// <summary>
    /// The button a dialog was closed with.
    /// </summary>
    public class DialogStatus : EventArgs
    {
        public DialogStatus(MessageBoxResult result)
        {
            Result = result;
        }

        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        public MessageBoxResult Result { get; }
    }

    /// <summary>
    /// A dialog model that tells its window when a button closes it.
    /// </summary>
    public interface IDialogStatus
    {
        /// <summary>
        /// Raised with the button that closed the dialog.
        /// </summary>
        event EventHandler<DialogStatus> DialogStatus;
    }
}
