namespace JaldeMex.Installer.Cryptography {
    /// <summary>
    /// High-Level methods
    /// </summary>
    public class UserFunctions {

        /// <summary>
        /// This method is used for decryption of the KeyPair token string.
        /// </summary>
        public static bool ValidateID(string ID) {
            byte[] ByteID;
            // Decryption errors surface as exceptions, and only a zero-byte payload returns false
            // here.
            if (AESencryption.Decrypt(ID, AESencryption.IDKey, out ByteID) == "") {
                return false;
            }
            // Valid only when the payload has at least one nonzero byte.
            return AESencryption.ValidateBit(ByteID);
        }

        /// <summary>
        /// This method is used for decryption of the code / signature token string.
        /// </summary>
        public static bool ValidateCode(string Code) {
            byte[] ByteCode;
            if (AESencryption.Decrypt(Code, AESencryption.CodeKey, out ByteCode) == "") {
                return false;
            }
            return AESencryption.ValidateBit(ByteCode);
        }

        /// <summary>
        /// This method is used for comparing a KeyPair token and a code token.
        /// </summary>
        public static bool IsIDInCode(string ID, string Code) {
            // Each token is decrypted with its own key, and they match when they share a set bit.
            byte[] ByteID, ByteCode;
            if (AESencryption.Decrypt(ID, AESencryption.IDKey, out ByteID) == "") {
                return false;
            }
            if (AESencryption.Decrypt(Code, AESencryption.CodeKey, out ByteCode) == "") {
                return false;
            }
            return AESencryption.IsBitInCode(ByteID, ByteCode);
        }
    }
}
