using System;

namespace MELSALIO.Help
{
    /// <summary>
    /// HELP's brick logger.
    /// Provides access to four methods to plug-in log methods from the Brick base framework.
    /// </summary>
    public class HelpBrickLogger
    {
        /// <summary>
        /// Only code with internal access to this assembly can create an instance.
        /// </summary>
        internal HelpBrickLogger(){}
            
        /// <summary>
        /// Method delegate that can handle log messages similiar to log-level like info, error, warn, and fatal
        /// </summary>
        /// <param name="msg">Message to log.</param>
         public delegate void LogMethod(String msg);

        /// <summary>
        /// Gets or sets a log method that has been registered for warning messages.
        /// </summary>
        public LogMethod WarnLogger{ get; set; }
        /// <summary>
        /// Gets or sets a log method that has been registered for error messages.
        /// </summary>
        public LogMethod ErrorLogger{ get; set; }
        /// <summary>
        /// Gets or sets a log method that has been registered for information messages.
        /// </summary>
        public LogMethod InfoLogger{ get; set; }
        /// <summary>
        /// Gets or sets a log method that has been registered for fatal messages.
        /// </summary>
        public LogMethod FatalLogger{ get; set; }

        /// <summary>
        /// Method to use a provided log extension to handle warning messages from within IHelpManagement.
        /// </summary>
        /// <param name="msg">Warning message.</param>
        public void Warn(String msg) {
            // A level without a registered method drops the message silently, with no exception
            // and no fallback to another level.
            if(WarnLogger != null) {
                WarnLogger(msg);
            }
        }

        /// <summary>
        /// Method to use a provided log extension to handle error messages from within IHelpManagement.
        /// </summary>
        /// <param name="msg">Error message.</param>
        public void Error(String msg) {
            // Same rule as Warn: nothing is logged while ErrorLogger is null.
            if(ErrorLogger != null) {
                ErrorLogger(msg);
            }
        }

        /// <summary>
        /// Method to use a provided log extension to handle info messages from within IHelpManagement.
        /// </summary>
        /// <param name="msg">Info message.</param>
        public void Info(String msg) {
            // Same rule as Warn: nothing is logged while InfoLogger is null.
            if(InfoLogger != null) {
                InfoLogger(msg);
            }
        }

        /// <summary>
        /// Method to use a provided log extension to handle fatal messages from within IHelpManagement.
        /// </summary>
        /// <param name="msg">Fatal message.</param>
        public void Fatal(String msg) {
            // Same rule as Warn: nothing is logged while FatalLogger is null.
            if(FatalLogger != null) {
                FatalLogger(msg);
            }
        }

    }
}
