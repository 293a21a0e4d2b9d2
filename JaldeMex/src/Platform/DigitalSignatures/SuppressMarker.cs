using System;

namespace JaldeMex.Platform.DigitalSignatures
{
    /// <summary>
    /// Allows the popup of an invalid verification result to be suppressed, read from the key store
    /// (DigitalCertificates/SuppressMarkers/SuppressMarker[@Text, @Type]).
    /// </summary>
    public class SuppressMarker
    {
        public enum MarkerType
        {
            /// <summary>
            /// The text is part of the file name.
            /// </summary>
            FileName,

            /// <summary>
            /// The text is part of the certificate subject.
            /// </summary>
            Subject
        }

        public SuppressMarker(string text, MarkerType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; private set; }

        public MarkerType Type { get; private set; }

        /// <summary>
        /// A case-insensitive substring match. A FileName marker compares the name only, without
        /// the folder. A Subject marker never matches a file without a certificate.
        /// </summary>
        internal bool Matches(VerificationResult result)
        {
            var value = Type == MarkerType.FileName ? result.FileInfo.Name : result.Certificate?.Subject;
            return value != null && value.IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
