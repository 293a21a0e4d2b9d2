using System;

namespace JaldeMex.Installer.Engine.DiskSpace
{
    /// <summary>
    /// There is not enough disk space for the selected actions.
    /// </summary>
    public class DiskSpaceException : Exception
    {
        /// <summary>
        /// Raised with a message only, since there is no underlying exception.
        /// </summary>
        public DiskSpaceException(string message) : base(message)
        {
        }
    }
}
