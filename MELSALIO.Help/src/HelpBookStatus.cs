/*
 * Progress record for one help book download. It holds the source URI, destination path, progress
 * value, download and processing flags, and any exception caught while processing, all set only
 * within this assembly.
 */
using System;

namespace MELSALIO.Help
{
    public class HelpBookStatus
    {
        public string NameOfHelpBook { get; internal set; }
        public Uri DownloadUri { get; internal set; }
        public string DestinationPath { get; internal set; }
        public int DownloadProgressOfHelpBook { get; internal set; }
        public bool SuccessfullyDownloaded { get; internal set; }
        public bool SuccessfullyProgressed { get; internal set; }
        public Exception ExceptionCaughtDuringProgressing { get; internal set; }
    }
}
