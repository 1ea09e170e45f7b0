using System;
using System.Collections.Generic;
using System.Linq;
using CommonLicenseMgrCs;
using Microsoft.Win32;
using Xunit;

namespace O365Audit.Tests
{
    /// <summary>
    /// The licence refusal reasons and the support-expiry check. Only refusal texts are written,
    /// never a value that makes a component licensed.
    /// </summary>
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// It uses the same root as Common.RegistryDefaultSpDomainsList, under Wow6432Node on
        /// 64-bit Windows.
        /// </summary>
        private static readonly string m_strLicenceKey = (Environment.Is64BitOperatingSystem ? "SOFTWARE\\Wow6432Node" : "Software") + "\\SysazoAuditor Suite\\SysazoAuditor Suite\\LCILPEL";
        private static readonly string[] m_strErrNames = { "Azure Active Directory_Err", "Skype For Business_Err", "OneDrive_Err", "MS Teams_Err" };
        private readonly ErrorAndLog m_log = new ErrorAndLog(DateTime.Now, false);

        internal static void WriteRefusal(string strName, string strText)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_strLicenceKey))
            {
                // The value is stored with EncryptStringNew, the licence pair, not with the
                // settings pair.
                key.SetValue(strName, Common.EncryptStringNew(strText));
            }
        }

        public void Dispose()
        {
            ClearRefusals();
        }

        internal static void ClearRefusals()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(m_strLicenceKey))
            {
                foreach (string strName in m_strErrNames)
                {
                    // Passing false means that deleting a value that is absent is not an error, so
                    // clearing twice is harmless.
                    key.DeleteValue(strName, false);
                }
            }
        }

        private List<ComponentWiseLicenseStatus> Reasons()
        {
            // The boolean result is ignored; only the list of reasons is checked, and "any" serves
            // as the tenant name.
            RegistryUtility.HasValidLicense("any", m_log, out List<ComponentWiseLicenseStatus> reasons);
            return reasons;
        }

        [Fact]
        public void WithNoLicenceDataNoComponentIsLicensedAndNoSettingsAreRead()
        {
            // Values can be left by an earlier run, so this test clears them first rather than
            // relying on Dispose.
            ClearRefusals();
            Assert.Empty(Reasons());
            using (var tenant = new TestTenant())
            {
                // The settings are not read when no licence data exists, so ClientID and
                // SqlConnectionString stay null.
                SourceDomainInfo info = RegistryUtility.GetSourceDomainInfo(tenant.Name, m_log, false);
                Assert.Null(info.ClientID);
                Assert.Null(info.SqlConnectionString);
            }
        }

        [Fact]
        public void ComponentRefusalsAreReadPerComponent()
        {
            WriteRefusal("Azure Active Directory_Err", "No license found");
            WriteRefusal("MS Teams_Err", "Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users");
            var reasons = Reasons();
            // Each refusal text maps to its own reason: "No license found" gives NoLicenseFound,
            // and the user-count warning gives EnabledUsersExceedLicCount.
            Assert.Equal(2, reasons.Count);
            Assert.Contains(reasons, r => r.ComponentName == LicensedComponent.AzureAD && r.ReasonForInvalid == LicenseStatus.NoLicenseFound);
            Assert.Contains(reasons, r => r.ComponentName == LicensedComponent.Teams && r.ReasonForInvalid == LicenseStatus.EnabledUsersExceedLicCount);
        }

        [Fact]
        public void AnExpiryOnAzureADStandsForTheWholeTenant()
        {
            WriteRefusal("Azure Active Directory_Err", "Trial has expired");
            WriteRefusal("OneDrive_Err", "No license found");
            var reasons = Reasons();
            // An expiry text on Azure AD collapses all the reasons into one, with ComponentName
            // None, so the OneDrive refusal is not listed.
            Assert.Single(reasons);
            Assert.Equal(LicensedComponent.None, reasons[0].ComponentName);
            Assert.Equal(LicenseStatus.TrialExpired, reasons[0].ReasonForInvalid);

            // Writing the value again replaces it, and the support text maps to SupportExpired.
            WriteRefusal("Azure Active Directory_Err", "Support has expired");
            Assert.Equal(LicenseStatus.SupportExpired, Reasons().Single().ReasonForInvalid);
        }

        [Fact]
        public void SupportReadsAsExpiredWithTheLicenceStandIn()
        {
            Assert.True(RegistryUtility.GetIfSupportExpired(new LicenseAccessor()));
        }
    }
}
