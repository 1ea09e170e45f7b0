using System;

namespace O365Audit
{
    /// <summary>
    /// Event type for Azure Active Directory
    /// </summary>
    [Serializable]
    [Flags]
    public enum AzureActiveDirectoryEventType
    {
        /// <summary>
        /// Bit flags: both event types together give 3.
        /// </summary>
        AccountLogon = 1,
        AzureApplicationAuditEvent = 2,
    }
}
