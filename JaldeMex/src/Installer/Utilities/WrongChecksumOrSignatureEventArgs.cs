using System;

namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// Asks whether a component with a wrong checksum or signature may still be used.
    /// </summary>
    public class WrongChecksumOrSignatureEventArgs : EventArgs
    {
        /// <summary>
        /// IsSignatureIgnoredByUser starts false and stays so unless a handler sets it after asking
        /// the user.
        /// </summary>
        public WrongChecksumOrSignatureEventArgs(string componentName)
        {
            ComponentName = componentName;
        }

        public string ComponentName { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the user accepts the wrong checksum or signature.
        /// </summary>
        public bool IsSignatureIgnoredByUser { get; set; }
    }
}
