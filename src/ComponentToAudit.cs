/*
 * Combinable bit flags for components to audit; AzureAD | Teams equals 10.
 */
using System;

namespace O365Audit
{
    [Flags]
    public enum ComponentToAudit
    {
        OneDrive = 1,
        AzureAD = 2,
        Skype = 4,
        Teams = 8,
    }
}
