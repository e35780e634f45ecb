/*
 * Button flags for a message box, one bit each, so sets such as YesNo combine with OR.
 */
using System;

namespace Base.UI.MessageBox
{
    [Flags]
    public enum MessageBoxButtons
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Retry = 4,
        Abort = 8,
        Ignore = 16,
        Yes = 32,
        No = 64,
        OKCancel = OK | Cancel,
        RetryCancel = Retry | Cancel,
        AbortRetryIgnore = Abort | Retry | Ignore,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel,
        /// <summary>
        /// Shares No's value, the highest single bit.
        /// </summary>
        LastButton =  No
    }
}
