/*
 * Checks the RegistryUtility readers against values written into HKLM. These are the tenant list
 * and per-tenant settings written by TestTenant, the thread count and wait interval kept in keys
 * beside the domain list, and the start of the audit window. WriteBeside reaches those keys by
 * swapping O365DomainsList in the domain-list path for another key name.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using Xunit;

namespace O365Audit.Tests
{
    /// <summary>
    /// The settings readers against Mono's registry.
    /// </summary>
    public class SettingsTests
    {
        private readonly ErrorAndLog m_log = new ErrorAndLog(DateTime.Now, false);

        /// <summary>
        /// A null strData deletes the value, and DeleteValue with false does not throw when the
        /// value is already absent, so resetting works on a clean registry. Example: strKey
        /// TOTAL_THREADS opens a TOTAL_THREADS key in place of O365DomainsList.
        /// </summary>
        private static void WriteBeside(string strKey, string strValue, string strData)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Common.RegistryDefaultSpDomainsList.Replace("O365DomainsList", strKey)))
            {
                if (strData == null)
                {
                    key.DeleteValue(strValue, false);
                }
                else
                {
                    key.SetValue(strValue, strData);
                }
            }
        }

        [Fact]
        public void TenantListAndTenantSettingsAreRead()
        {
            using (var tenant = new TestTenant("AzureAd Teams", "127.0.0.1,1500", "Db1"))
            {
                Assert.Contains(tenant.Name, RegistryUtility.GetDomainList(m_log));
                SourceDomainInfo info = tenant.DomainInfo(m_log);
                Assert.Equal("client-id", info.ClientID);
                Assert.Equal("secret", info.SecretKey);
                Assert.Equal("manage.office.com", info.ApiHost);
                Assert.Equal(ComponentToAudit.AzureAD | ComponentToAudit.Teams, info.ComponentsToAudit);
                // Parsed back with SqlConnectionStringBuilder so the check does not depend on key
                // order or quoting; the apostrophe in the password must survive.
                var bld = new System.Data.SqlClient.SqlConnectionStringBuilder(info.SqlConnectionString);
                Assert.Equal("127.0.0.1,1500", bld.DataSource);
                Assert.Equal("Db1", bld.InitialCatalog);
                Assert.Equal("pass'word", bld.Password);
                // Changing only the subscription type switches ApiHost, which DomainInfo reads
                // afresh.
                tenant.Write("Globaladmininfo", "SubscriptionType", "DoD government plan");
                Assert.Equal("manage.protection.apps.mil", tenant.DomainInfo(m_log).ApiHost);
            }
        }

        [Fact]
        public void ThreadsDefaultToTwoAndWaitIntervalIsClampedToFiveToThirty()
        {
            // With both values removed, the readers fall back to 2 threads and an interval of 5.
            WriteBeside("TOTAL_THREADS", "TOTAL_THREADS", null);
            WriteBeside("SpOnlineDomainsList", "m_strTimeIntervel", null);
            Assert.Equal(2, RegistryUtility.GetMaxDegreeOfParallelism(m_log));
            Assert.Equal(5, RegistryUtility.GetWaitInterval(m_log));

            WriteBeside("TOTAL_THREADS", "TOTAL_THREADS", "4");
            Assert.Equal(4, RegistryUtility.GetMaxDegreeOfParallelism(m_log));
            // 2 is raised to 5, 12 is kept and 45 is lowered to 30.
            WriteBeside("SpOnlineDomainsList", "m_strTimeIntervel", "2");
            Assert.Equal(5, RegistryUtility.GetWaitInterval(m_log));
            WriteBeside("SpOnlineDomainsList", "m_strTimeIntervel", "12");
            Assert.Equal(12, RegistryUtility.GetWaitInterval(m_log));
            WriteBeside("SpOnlineDomainsList", "m_strTimeIntervel", "45");
            Assert.Equal(30, RegistryUtility.GetWaitInterval(m_log));
            // Puts both values back at 2 and 5 for later tests; this only runs if every assertion
            // above passed.
            WriteBeside("TOTAL_THREADS", "TOTAL_THREADS", "2");
            WriteBeside("SpOnlineDomainsList", "m_strTimeIntervel", "5");
        }

        [Fact]
        public void AuditWindowStartsAtTheLastEndOrADayBack()
        {
            using (var tenant = new TestTenant())
            {
                DateTime dtStart = DateTime.ParseExact(RegistryUtility.GetStartDate(tenant.Name, m_log), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                // A new tenant with no stored end starts a day back, within a minute's tolerance.
                Assert.InRange(DateTime.Now.AddDays(-1) - dtStart, TimeSpan.Zero, TimeSpan.FromMinutes(1));

                string strOldEnd = DateTime.Now.AddDays(-3).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                // With a stored end three days back, the next window starts exactly at that end.
                RegistryUtility.SetStartAndEndDate(tenant.Name, strOldEnd, strOldEnd, m_log);
                Assert.Equal(strOldEnd, RegistryUtility.GetStartDate(tenant.Name, m_log));

                string strTodayEnd = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                RegistryUtility.SetStartAndEndDate(tenant.Name, strTodayEnd, strTodayEnd, m_log);
                // An end of right now is not reused as the next start; the test checks only that
                // the two differ.
                Assert.NotEqual(strTodayEnd, RegistryUtility.GetStartDate(tenant.Name, m_log));
            }
        }
    }
}
