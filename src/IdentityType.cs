/*
 * Plain enum of identity kinds, numbered 0 to 5 in declaration order.
 */
namespace O365Audit
{
    public enum IdentityType
    {
        Claim,
        Name,
        Other,
        PUID,
        SPN,
        UPN
    }
}
