namespace JaldeMex.Installer.Data.Structures
{
    using System;

    /// <summary>
    /// Where the file of a component was found or downloaded to, or why it is missing.
    /// </summary>
    public class ComponentFileResponse
    {
        /// <summary>
        /// Values are fixed here and cannot change later. IsFileExtracted is false unless passed.
        /// </summary>
        public ComponentFileResponse(bool isFileExisted, string path, Exception exception, bool isFileExtracted = false)
        {
            IsFileExisted = isFileExisted;
            Path = path;
            Exception = exception;
            IsFileExtracted = isFileExtracted;
        }

        public bool IsFileExisted { get; }

        public string Path { get; }

        public Exception Exception { get; }

        public bool IsFileExtracted { get; }
    }
}
