namespace JaldeMex.Installer.Compression.Zip
{
    /// <summary>
    /// What extracting does with a file that already exists.
    /// </summary>
    public enum ExtractExistingFileAction
    {
        OverwriteSilently,
        /// <summary>
        /// Leaves an existing file untouched and skips the entry without raising an error.
        /// </summary>
        DoNotOverwrite
    }
}
