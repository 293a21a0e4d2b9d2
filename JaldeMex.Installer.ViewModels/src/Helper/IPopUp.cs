using JaldeMex.Installer.Utilities;
using JaldeMex.Platform.DigitalSignatures.Common;

namespace JaldeMex.Installer.Helper
{
    /// <summary>
    /// The message boxes and file dialogs of the installer window; the window hands in the implementation.
    /// </summary>
    public interface IPopUp
    {
        /// <summary>
        /// The option selects the buttons shown, and the result tells which one was chosen, so
        /// callers compare it with a button they asked for, such as Retry or Yes.
        /// </summary>
        MessageBoxResult Info(string message, MessageBoxOption option = MessageBoxOption.Ok);

        MessageBoxResult Warning(string message, MessageBoxOption option = MessageBoxOption.Ok);

        MessageBoxResult Error(string message, MessageBoxOption option = MessageBoxOption.Ok);

        /// <summary>
        /// Shows a warning whose buttons carry the given names (null: the default name); true when the first button was chosen.
        /// </summary>
        bool WarningWithButtonName(string message, string okButtonName, string cancelButtonName, MessageBoxOption option);

        MessageBoxResult Custom(string message, string title, MessageBoxOption option);

        /// <summary>
        /// Unlike WarningWithButtonName, this returns the MessageBoxResult of the chosen button
        /// instead of a bool.
        /// </summary>
        MessageBoxResult OpenDialog(string message, string title, string okButtonName, string cancelButtonName);

        /// <summary>
        /// Tells the user that files of the installer are not verified, and offers to save the verification log.
        /// </summary>
        void OpenDialogForDigitalSigniture(IDigitalSignaturesService digitalSignaturesService, int unverifiedFiles, int numberOfFiles);

        /// <summary>
        /// The file dialogs return the chosen path, or an empty string when the user cancels.
        /// </summary>
        string FormsFolderBrowserDialog();

        string FormsSaveFileDialog();

        /// <summary>
        /// The dialog proposes defaultFileName, and the result is still empty when the user
        /// cancels.
        /// </summary>
        string FormsSaveFileDialogJson(string defaultFileName);

        string FormsOpenFileDialog();

        string FormsOpenFileDialogWithParameters(string defaultExtension, string filter);
    }
}
