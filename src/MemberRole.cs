namespace O365Audit
{
    /// <summary>
    /// Role code of a Teams member in audit records.
    /// </summary>
    public enum MemberRole
    {
        Member = 0,
        Owner = 1,
        Guest = 2
    }
}
