namespace JaldeMex.DownloadBrick
{
    /// <summary>
    /// How a <see cref="DownloadChannel"/> treats a file that already exists at the destination.
    /// </summary>
    public enum ReactOnExistingFileMode
    {
        /// <summary>Download the whole file again and replace the existing one.</summary>
        OverwriteExistingFile,

        /// <summary>Keep the existing file and use it as it is.</summary>
        DoNotStartNewDownload,

        /// <summary>Treat the existing file as the start of the download and fetch only the rest.</summary>
        TryToContinueTransfer
    }
}
