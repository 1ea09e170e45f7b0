// Stand-in for the licence manager (CommonLicenseMgrCs). It always refuses: it holds no licence,
// so SupportExpiry gives no valid date and support reads as expired.
namespace CommonLicenseMgrCs
{
    public class LicenseAccessor
    {
        public string SupportExpiry()
        {
            return string.Empty;
        }
    }
}
