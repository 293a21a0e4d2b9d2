namespace JaldeMex.Installer.Utilities.DigitalSignature
{
    /// <summary>
    /// The digital signature check shared by the whole application.
    /// </summary>
    public static class Singletons
    {
        /// <summary>
        /// The public key that a key store of allowed certificates must be signed with. Generated for this build
        /// (the private key was not kept), so no key store is accepted and no certificate is allowed beyond the machine's trusted roots.
        /// </summary>
        public const string PUBLIC_KEY_XML = "<RSAKeyValue><Modulus>hUIBYjEJ02W2Q0MGVlJ39j178kf1AT0QdgDNUi8IQxiLjqptzSkJ+PS7VS2n0uXa1c8nsJE1+5qiAphYXyV2XCEB0iDlSHNNVIiK48+PTpak1z97vA+M+ptJcQ5WmGj/htiZJ59mRcDPj/nIXh/mdNYwtOZ/sMrp1w3UGRoOvl9veLoTgcLHjWwmUFa1HbaBMGLnwONEXI7MWi+YSSH34WBFyKSHrbWZIHPNXbn//gRb7ffjX+TkTh6uYUkvHaOt8CQyZ7byQ08pidYcxR9mpwKIkh+Sfm/nNFy5fqUwfhtdoOZOB5Cc8emsrSIBCmCo2+nUNqvOW1LuSAA5pJ6VbQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// A single logger shared by every signature check, created when the type is first used.
        /// </summary>
        public static DigitalSignaturesLoggerWrapper Logger { get; } = new DigitalSignaturesLoggerWrapper();

        /// <summary>
        /// Null until the application assigns it; nothing here creates or disposes it, so readers
        /// must check for null.
        /// </summary>
        public static DigitalSignatureVerificationWpf DigitalSignatureVerification { get; set; }
    }
}
