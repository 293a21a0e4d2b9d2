/*
 * Translates message box choices between the installer's own MessageBoxOption and MessageBoxResult
 * enums and the WindowsApi User32 enums. GetWindowsApiOptions collapses a User32 flag set into a
 * single button set, and GetMessageOptions maps such a button set to the installer's option enum.
 * GetDefaultMessageBoxResult picks the answer assumed for a given installer button set, and
 * GetWindowsApiResult maps an installer result back to the User32 value of the same name. Each
 * mapping returns a fixed fallback for any value it does not list instead of throwing.
 */
using JaldeMex.Installer.Utilities;
using JaldeMex.Installer.WindowsApi;

namespace JaldeMex.Installer.Engine.Component
{
    public static class MessageBoxConverter
    {
        /// <summary>
        /// Maps each listed installer result to the User32 result of the same name; any other value
        /// becomes NoResult.
        /// </summary>
        internal static WindowsApi.WindowsApi.User32.MessageBoxResult GetWindowsApiResult(MessageBoxResult messageBox)
        {
            switch (messageBox)
            {
                case MessageBoxResult.Ok:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Ok;
                case MessageBoxResult.No:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.No;
                case MessageBoxResult.Help:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Help;
                case MessageBoxResult.Ignore:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Ignore;
                case MessageBoxResult.Abort:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Abort;
                case MessageBoxResult.Yes:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Yes;
                case MessageBoxResult.Cancel:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Cancel;
                case MessageBoxResult.Retry:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Retry;
                case MessageBoxResult.Continue:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Continue;
                case MessageBoxResult.TryAgain:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.TryAgain;
                case MessageBoxResult.Ignored:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.Ignored;
                default:
                    return WindowsApi.WindowsApi.User32.MessageBoxResult.NoResult;
            }
        }

        /// <summary>
        /// Picks the result assumed for a button set: the affirmative button for Ok, OkCancel,
        /// YesNo and YesNoCancel, Cancel for CancelTryContinue and RetryCancel, and Abort for
        /// AbortRetryIgnore. Unlisted options fall back to Ok.
        /// </summary>
        public static MessageBoxResult GetDefaultMessageBoxResult(MessageBoxOption messageBoxOption)
        {
            switch (messageBoxOption)
            {
                case MessageBoxOption.Ok:
                    return MessageBoxResult.Ok;
                case MessageBoxOption.OkCancel:
                    return MessageBoxResult.Ok;
                case MessageBoxOption.CancelTryContinue:
                    return MessageBoxResult.Cancel;
                case MessageBoxOption.RetryCancel:
                    return MessageBoxResult.Cancel;
                case MessageBoxOption.YesNo:
                    return MessageBoxResult.Yes;
                case MessageBoxOption.YesNoCancel:
                    return MessageBoxResult.Yes;
                case MessageBoxOption.AbortRetryIgnore:
                    return MessageBoxResult.Abort;
                default:
                    return MessageBoxResult.Ok;
            }
        }

        /// <summary>
        /// Maps a User32 button set to the installer enum name for name; unlisted values become Ok,
        /// the same fallback GetWindowsApiOptions uses.
        /// </summary>
        internal static MessageBoxOption GetMessageOptions(WindowsApi.WindowsApi.User32.MessageBoxOptions installerEngineMessageBoxOptions)
        {
            switch (installerEngineMessageBoxOptions)
            {
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.Ok:
                    return MessageBoxOption.Ok;
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.AbortRetryIgnore:
                    return MessageBoxOption.AbortRetryIgnore;
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.OkCancel:
                    return MessageBoxOption.OkCancel;
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.RetryCancel:
                    return MessageBoxOption.RetryCancel;
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.YesNo:
                    return MessageBoxOption.YesNo;
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.YesNoCancel:
                    return MessageBoxOption.YesNoCancel;
                case WindowsApi.WindowsApi.User32.MessageBoxOptions.CancelTryContinue:
                    return MessageBoxOption.CancelTryContinue;
                default:
                    return MessageBoxOption.Ok;
            }
        }

        /// <summary>
        /// Reduces a flag set to one button set by testing the flags in a fixed order, so the first
        /// one set wins: with both YesNo and YesNoCancel set, the result is YesNo. With none of the
        /// tested flags set, it returns Ok.
        /// </summary>
        internal static WindowsApi.WindowsApi.User32.MessageBoxOptions GetWindowsApiOptions(WindowsApi.WindowsApi.User32.MessageBoxFlags messageBoxFlags)
        {
            if (messageBoxFlags.AbortRetryIgnore)
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.AbortRetryIgnore;
            }
            else if (messageBoxFlags.CancelTryContinue)
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.CancelTryContinue;
            }
            else if (messageBoxFlags.OkCancel)
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.OkCancel;
            }
            else if (messageBoxFlags.RetryCancel)
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.RetryCancel;
            }
            else if (messageBoxFlags.YesNo)
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.YesNo;
            }
            else if (messageBoxFlags.YesNoCancel)
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.YesNoCancel;
            }else
            {
                return WindowsApi.WindowsApi.User32.MessageBoxOptions.Ok;
            }

        }

    }
}
