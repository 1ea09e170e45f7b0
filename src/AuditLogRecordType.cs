/*
 * Numeric codes for the kinds of audit record. The values are fixed and have gaps: 5, 7, 16, 17,
 * 19 and 21–23 have no name. Casting one of those integers gives an unnamed value.
 */
namespace O365Audit
{
    /// <summary>
    /// Records type
    /// </summary>
    public enum AuditLogRecordType
    {
        ExchangeAdmin = 1,
        ExchangeItem = 2,
        ExchangeItemGroup = 3,
        SharePoint = 4,
        /// <summary>
        /// Value 5 is skipped before this member.
        /// </summary>
        SharePointFileOperation = 6,
        AzureActiveDirectory = 8,
        AzureActiveDirectoryAccountLogonv = 9,
        DataCenterSecurityCmdlet = 10,
        ComplianceDLPSharePoint = 11,
        Sway = 12,
        ComplianceDLPExchange = 13,
        SharePointSharingOperation = 14,
        AzureActiveDirectoryStsLogon = 15,
        SecurityComplianceCenterEOPCmdlet = 18,
        PowerBIAudit = 20,
        Discovery = 24,
        MicrosoftTeams = 25,
        MicrosoftTeamsAddOns = 26,
        MicrosoftTeamsSettingsOperation = 27,
    }
}
