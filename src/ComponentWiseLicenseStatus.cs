/*
 * Pairs a LicensedComponent value with a LicenseStatus value, both publicly settable.
 */
namespace O365Audit
{
  public class ComponentWiseLicenseStatus
  {
    public LicensedComponent ComponentName { get; set; }
    public LicenseStatus ReasonForInvalid { get; set; }
  }   
}
