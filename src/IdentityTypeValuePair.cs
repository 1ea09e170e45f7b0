/*
 * Pairs a string ID with an IdentityType value as plain settable properties.
 */
namespace O365Audit
{
    public class IdentityTypeValuePair
    {
        public string ID { get; set; }
        public IdentityType Type { get; set; }
    }
}
