using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HelpStandardizationBrick.HelpManagement.MergeHelp
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Turns a string into a short, identifier-like token with all three cleanups applied.
        /// </summary>
        public static string Shorten(this string str) => str.EncodeMd5Base64(true, true, true);

        /// <summary>
        /// Encodes a String with MD5 algorithm and return a Base64-String-Representation of it.
        /// </summary>
        /// <param name="removeTrailingEquals">A Base64 encoded string with optional trailing equal signs</param>
        /// <param name="replaceSpecialChars">Replace '+' with '-' and '/' with '_'</param>
        /// <param name="replaceLeadingDigits">Replace leading digit with a letter.</param>
        public static string EncodeMd5Base64(this string str, bool removeTrailingEquals, bool replaceSpecialChars, bool replaceLeadingDigits)
        {
            // Non-ASCII characters are encoded as '?' before hashing.
            string result = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(str)));

            // An MD5 digest is 16 bytes, so its Base64 form is 24 characters ending in "==";
            // trimming leaves 22.
            if (removeTrailingEquals)
                result = result.TrimEnd('=');

            if (replaceSpecialChars)
                result = result.Replace("+", "-").Replace(@"\", "_").Replace(@"/", "_");

            // Adding 17 maps '0'-'9' to 'A'-'J', so '3' becomes 'D'.
            if (replaceLeadingDigits && !string.IsNullOrEmpty(result) && char.IsNumber(result.FirstOrDefault()))
                result = (char)(result[0] + 17) + result.Substring(1);

            return result;
        }
    }
}
