/*
 * Converts between bytes and text in a custom 32-character alphabet, five bits per character,
 * reading the low bits of each byte first. AESencryption and Signing use it to carry keys and
 * ciphertext as text.
 */
using System;
using System.Linq;
using System.Text;

namespace JaldeMex.Installer.Cryptography {
    public class Base32 {
        private static string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";

        /// <summary>
        /// Produces ceil(8n/5) characters. For example, {0xFF} first gives index 31 from its low
        /// five bits. It then gives index 7 from its top three bits, with no next byte to merge,
        /// for two characters in all.
        /// </summary>
        public static string ToBase32String(byte[] bytes) {
            StringBuilder sb = new StringBuilder();
            byte index;
            int hi = 5;
            int i = 0;

            while (i < bytes.Length) {
                if (hi > 8) {
                    index = (byte)(bytes[i++] >> (hi - 5));
                    if (i != bytes.Length) {
                        index = (byte)((byte)(bytes[i] << (16 - hi)) >> 3 | index);
                    }
                    hi -= 3;
                }
                else if (hi == 8) {
                    index = (byte)(bytes[i++] >> 3);
                    hi -= 3;
                }
                else {
                    index = (byte)((byte)(bytes[i] << (8 - hi)) >> 3);
                    hi += 5;
                }

                sb.Append(ValidChars[index]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// mi holds the pending bits and offset counts them, refilled five bits per character
        /// whenever fewer than eight remain. Leftover bits that do not fill a byte are dropped. So
        /// characters 31 and 7 give 31|7&lt;&lt;5 = 0xFF. The input needs at least two characters.
        /// </summary>
        public static byte[] FromBase32String(string str) {
            byte[] bytes = new byte[str.Length * 5 / 8];
            str = str.ToUpper();
            if (str.Length < 3) {
                bytes[0] = (byte)(ValidChars.IndexOf(str[0]) | (ValidChars.IndexOf(str[1]) << 5));
                return bytes;
            }

            int mi = ValidChars.IndexOf(str[0]) | (ValidChars.IndexOf(str[1]) << 5);
            int si;
            int i;

            int offset = 10;
            si = 2;

            for (i = 0; i < bytes.Length; i++) {
                bytes[i] = (byte)mi;
                mi >>= 8;
                offset -= 8;
                for (; offset < 8 && si < str.Length; offset += 5) {
                    mi |= ValidChars.IndexOf(str[si++]) << offset;
                }
            }

            return bytes;
        }
    }
}
