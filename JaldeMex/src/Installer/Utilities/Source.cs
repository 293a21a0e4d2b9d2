namespace JaldeMex.Installer.Utilities
{
    /// <summary>
    /// An installation source: the download server, or a local or network folder holding a product list.
    /// </summary>
    public class Source
    {
        /// <summary>
        /// LocalPath starts as an empty string, never null, so callers can test it by length.
        /// </summary>
        public Source(string name, SourceMode sourceModeType)
        {
            Name = name;
            SourceModeType = sourceModeType;
            LocalPath = string.Empty;
        }

        /// <summary>
        /// Both constructors set Name and the mode the same way; only LocalPath differs.
        /// </summary>
        public Source(string name, SourceMode sourceModeType, string localPath)
            : this(name, sourceModeType)
        {
            LocalPath = localPath;
        }

        public string Name { get; }

        public SourceMode SourceModeType { get; }

        /// <summary>
        /// Folder of the product list; empty when none was given (the download server).
        /// </summary>
        public string LocalPath { get; }
    }
}
