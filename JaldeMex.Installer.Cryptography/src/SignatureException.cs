/*
 * Exception that Signing.IsPublicKeyValid throws to reject a key string. It offers the usual
 * constructors plus the serialization constructor that [Serializable] types need.
 */
using System;
using System.Runtime.Serialization;

namespace JaldeMex.Installer.Cryptography {
    [Serializable]
    public class SignatureException : Exception {
        public SignatureException() {
        }

        public SignatureException(string message)
            : base(message) {}

        public SignatureException(string message, Exception inner)
            : base(message, inner) {}

        protected SignatureException(SerializationInfo info, StreamingContext context)
            : base(info, context) {}
    }
}
