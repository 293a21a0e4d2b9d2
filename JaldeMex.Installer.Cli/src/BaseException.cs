/*
 * Defines a serializable exception type that carries only a caller-supplied message.
 */
using System;

namespace JaldeMex.Installer.Cli
{
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message) { }
    }

}
