using System;

namespace O365Audit
{
    /// <summary>
    /// Selects log to search in 
    /// </summary>
    [Flags]
    public enum AuditLogScope
    {
        /// <summary>
        /// Online is 0, which cannot be tested as a flag: HasFlag(Online) is always true.
        /// </summary>
        Online = 0,
        Onprem = 1,
    }
}
