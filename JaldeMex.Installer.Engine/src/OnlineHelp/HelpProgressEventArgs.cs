using System;

namespace JaldeMex.Installer.Engine.OnlineHelp
{
    /// <summary>
    /// This type contains the event arguments for the progress of the help installation
    /// </summary>
    public class HelpProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Type of the running progress
        /// </summary>
        public string ProgressType { get; set; }

        /// <summary>
        /// Progress in percent
        /// </summary>
        public double ProgressInPercent { get; set; }

        /// <summary>
        /// Total number of books
        /// </summary>
        public int TotalBookCount { get; set; }

        /// <summary>
        /// Language that is currently processed
        /// </summary>
        public string CurrentLanguage { get; set; }

        /// <summary>
        /// Number of the book that is currently processed
        /// </summary>
        public int CurrentBookNumber { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public HelpProgressEventArgs()
        {
        }
    }
}
