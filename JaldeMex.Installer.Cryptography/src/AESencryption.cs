/*
 * Encrypts and decrypts byte tokens with 128-bit AES in CBC mode with PKCS7 padding, carrying
 * ciphertext as Base32 text, and tests decrypted bytes for set bits. Each key argument is a Base32
 * string that decodes to UTF-8 text of the form "IV,Key", and each of those two parts is again
 * Base32. UserFunctions decrypts tokens with IDKey or CodeKey, then passes the bytes to
 * ValidateBit or IsBitInCode.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JaldeMex.Installer.Cryptography {
    /// <summary>
    /// Provides the cryptographic services using Rijndael for Encryption and Decryption
    /// </summary>
    public class AESencryption {
        #region Variables

        internal static string IDKey = "<ID_KEY_BASE32>"; // IV + Key Base32-encoded
        internal static string CodeKey = "<CODE_KEY_BASE32>"; // IV + Key Base32-encoded
        internal static int keySize = 128;

        #endregion

        #region Helpers

        /// <summary>
        /// Compares only the overlapping prefix of the two arrays and returns true at the first
        /// index where the bytes share a set bit. For example, ID {0x01,0x04} and Code {0x02} check
        /// only index 0, where 0x01&amp;0x02 is 0, so the result is false. An empty array on either
        /// side gives false.
        /// </summary>
        internal static bool IsBitInCode(byte[] ID, byte[] Code) {
            int lengthToCheck = ID.Length;
            if (lengthToCheck > Code.Length) {
                lengthToCheck = Code.Length;
            }
            var IDANDCODE = new byte[ID.Length];
            ID.CopyTo(IDANDCODE, 0);
            for (int i = 0; i < lengthToCheck; i++) {
                if ((IDANDCODE[i] & Code[i]) != 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Masking with 255 leaves each byte unchanged, so this returns true when any byte is
        /// nonzero. An empty or all-zero array gives false.
        /// </summary>
        internal static bool ValidateBit(byte[] obj) {
            var IDANDCODE = new byte[obj.Length];
            obj.CopyTo(IDANDCODE, 0);
            for (int i = 0; i < obj.Length; i++) {
                if ((IDANDCODE[i] &= 255) != 0) {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Encryption

        /// <summary>
        /// The IV and the key come from parts 0 and 1 of the same comma split, and key text with no
        /// comma throws IndexOutOfRangeException. Because PKCS7 always pads, 5 input bytes become
        /// one 16-byte block, which Base32 renders as 26 characters.
        /// </summary>
        internal static string Encrypt(byte[] plainText, string Key) {

            RijndaelManaged RijndaelManagedIn = new RijndaelManaged {
                KeySize = keySize,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = Base32.FromBase32String(Encoding.UTF8.GetString(Base32.FromBase32String(Key)).Split(',')[0]),
                Key = Base32.FromBase32String(Encoding.UTF8.GetString(Base32.FromBase32String(Key)).Split(',')[1])
            };

            ICryptoTransform ICryptoTransformIn = RijndaelManagedIn.CreateEncryptor();
            // Return the encrypted bytes
            return Base32.ToBase32String(ICryptoTransformIn.TransformFinalBlock(plainText, 0, plainText.Length));
        }

        #endregion

        #region Decryption

        /// <summary>
        /// Parses the IV and key the same way as Encrypt, fills plainText with the raw bytes and
        /// returns the same bytes as UTF-8 text. An empty plaintext returns "", which UserFunctions
        /// treats as invalid.
        /// </summary>
        internal static string Decrypt(string encryptedText, string Key, out byte[] plainText) {

            var result = "";

            RijndaelManaged RijndaelManagedIn = new RijndaelManaged {
                KeySize = keySize,
                BlockSize = 128
            };
            try {
                 RijndaelManagedIn.Mode = CipherMode.CBC;
                RijndaelManagedIn.Padding = PaddingMode.PKCS7;
                RijndaelManagedIn.IV = Base32.FromBase32String(Encoding.UTF8.GetString(Base32.FromBase32String(Key)).Split(',')[0]);
                RijndaelManagedIn.Key = Base32.FromBase32String(Encoding.UTF8.GetString(Base32.FromBase32String(Key)).Split(',')[1]);
            
                ICryptoTransform ICryptoTransformIn = RijndaelManagedIn.CreateDecryptor();

                byte[] encryptedBytes = Base32.FromBase32String(encryptedText);
                plainText = ICryptoTransformIn.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
                result = Encoding.UTF8.GetString(ICryptoTransformIn.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length));
                return result;
            }
            catch (Exception) {
                plainText = null;
                throw;
            }
        }

        #endregion
    }
}
