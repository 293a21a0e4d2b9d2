/*
 * Event data with a success flag and a caught exception, which stays null unless set.
 */
using System;

namespace MELSALIO.Help
{
    public class HelpProgressFinishedEventArgs : EventArgs
    {
        public Exception ExceptionCaughtDuringHelpProgressing { get; set; }
        public bool HelpProgressingFinishedSuccessfully { get; set; }
    }
}
