/*
 * Event data with settable progress details: a type label, a percentage, total and current book
 * numbers, the current language and a book status.
 */
using System;

namespace MELSALIO.Help
{
    public class HelpProgressEventArgs : EventArgs
    {
        public string ProgressType { get; set; }
        public double ProgressInPercent { get; set; }
        public int TotalBookCount { get; set; }
        public string CurrentLanguage { get; set; }
        public HelpBookStatus ProgressedHelpBookStatus { get; set; }
        public int CurrentBookNumber { get; set; }
    }
}
