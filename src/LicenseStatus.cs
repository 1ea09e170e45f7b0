namespace O365Audit
{
    /// <summary>
    /// Status of license like valid/expired
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// The statuses are bit values, so several can be held at once, e.g. LicenseExpired |
        /// SupportExpired = 34.
        /// </summary>
        LicenseValid = 1,
        LicenseExpired = 2,
        EnabledUsersExceedLicCount = 4,
        LicenseTempered = 8,
        NoLicenseFound = 16,
        SupportExpired = 32,
        TrialExpired = 64,

    }
}
