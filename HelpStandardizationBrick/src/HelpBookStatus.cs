/*
 * Mutable record of one help book's download: its name, source URI, destination path, progress
 * number, success flags and any exception caught while processing.
 */
using System;

namespace HelpStandardizationBrick
{
    public class HelpBookStatus
    {
        public string NameOfHelpBook { get; set; }

        public Uri DownloadUri { get; set; }

        public string DestinationPath { get; set; }        

        public int DownloadProgressOfHelpBook { get; set; }

        public bool SuccessfullyDownloaded { get; set; }

        public bool SuccessfullyProgressed { get; set; }

        public Exception ExceptionCaughtDuringProgressing { get; set; }
    }
}
