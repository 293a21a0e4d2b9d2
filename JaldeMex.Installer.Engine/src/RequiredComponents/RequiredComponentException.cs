using System;

namespace JaldeMex.Installer.Engine.RequiredComponents
{
    /// <summary>
    /// A system component that selected components require is missing.
    /// </summary>
    public class RequiredComponentException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception.
        /// </summary>
        public RequiredComponentException(string message) : base(message)
        {
        }
    }
}
