using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Carries a message of Windows Installer that asks the user for an answer.
    /// </summary>
    public class MsiProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Result stays None until a handler writes the user's answer. Option tells the handler
        /// which buttons to offer.
        /// </summary>
        public MsiProgressEventArgs(string message, MsiProgressEventType progressEventType, MessageBoxOption option)
        {
            Message = message;
            ProgressEventType = progressEventType;
            Option = option;
        }

        public string Message { get; }

        public MsiProgressEventType ProgressEventType { get; }

        public MessageBoxOption Option { get; }

        /// <summary>
        /// Gets or sets the answer of the user.
        /// </summary>
        public MessageBoxResult Result { get; set; }
    }
}
