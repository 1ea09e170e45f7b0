using System;

namespace O365Audit
{
    /// <summary>
    /// Type of log
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Error is 0, so a LogType that was never set reads as Error.
        /// </summary>
        Error,
        Informational
    }
}
