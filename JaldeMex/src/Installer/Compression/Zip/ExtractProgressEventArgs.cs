using System;

namespace JaldeMex.Installer.Compression.Zip
{
    /// <summary>
    /// The steps of an extraction reported by <see cref="ZipFile.ExtractProgress"/>.
    /// </summary>
    public enum ZipProgressEventType
    {
        Extracting_BeforeExtractAll,
        /// <summary>
        /// Raised after each buffer is written, with the running total for the entry. Cancel set on
        /// this step has no effect.
        /// </summary>
        Extracting_EntryBytesWritten,
        /// <summary>
        /// BytesTransferred is the entry's uncompressed size, even when an existing file was kept
        /// rather than written.
        /// </summary>
        Extracting_AfterExtractEntry,
        Extracting_AfterExtractAll,
        Extracting_ExtractEntryWouldOverwrite
    }

    /// <summary>
    /// Reports the progress of an extraction.
    /// </summary>
    public class ExtractProgressEventArgs : EventArgs
    {
        internal ExtractProgressEventArgs(ZipProgressEventType eventType, ZipEntry currentEntry, long bytesTransferred)
        {
            EventType = eventType;
            CurrentEntry = currentEntry;
            BytesTransferred = bytesTransferred;
        }

        public ZipProgressEventType EventType { get; }

        /// <summary>
        /// Gets the entry being extracted; null before and after all entries.
        /// </summary>
        public ZipEntry CurrentEntry { get; }

        /// <summary>
        /// Gets the bytes of the current entry written so far.
        /// </summary>
        public long BytesTransferred { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the extraction stops after the current step.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
