/*
 * Licensed-component bit flags; None is bit 1, not 0, so it combines like the others.
 */
using System;

namespace O365Audit
{
    [Flags]
    public enum LicensedComponent
    {
        None = 1,
        OneDrive = 2,
        AzureAD = 4,
        Skype = 8,
        Teams = 16
    }
}
