using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace O365Audit.Tests
{
    /// <summary>
    /// Auditing one tenant through AuditSite, against the API stand-in and the sign-in stand-in.
    /// </summary>
    public class AuditSiteTests : IDisposable
    {
        /// <summary>
        /// A new name for each instance means that a test which adds or breaks record files changes
        /// only its own copy; Dispose deletes the whole folder.
        /// </summary>
        private readonly string m_strRecords = Path.Combine(Path.GetTempPath(), "o365records" + Guid.NewGuid().ToString("N"));
        private readonly StandIn m_api;
        private readonly TestTenant m_tenant;
        private readonly ErrorAndLog m_log = new ErrorAndLog(DateTime.Now, false);

        public AuditSiteTests()
        {
            // Only the file's own folder name is kept, so stubs/records/Audit.General/a.json is
            // copied to <temp>/Audit.General/a.json, and any deeper nesting collapses to its last
            // folder.
            foreach (string strFile in Directory.GetFiles(Path.Combine(StandIn.StubsFolder, "records"), "*.json", SearchOption.AllDirectories))
            {
                string strTarget = Path.Combine(m_strRecords, Path.GetFileName(Path.GetDirectoryName(strFile)), Path.GetFileName(strFile));
                Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                File.Copy(strFile, strTarget);
            }
            // The records path is quoted because the temporary folder may contain spaces; a page
            // size of 2 is what lets a few extra blobs spill onto further pages.
            m_api = new StandIn("o365_api.py", "--page-size 2 --records \"" + m_strRecords + "\"");
            m_tenant = new TestTenant();
        }

        public void Dispose()
        {
            m_api.Dispose();
            m_tenant.Dispose();
            Directory.Delete(m_strRecords, true);
        }

        /// <summary>
        /// change runs after ApiHost is set, so a test can alter any setting, including the host.
        /// The list is read as soon as AuditOffice365 returns.
        /// </summary>
        private List<AuditFinishEventArgs> Audit(Action<SourceDomainInfo> change = null)
        {
            SourceDomainInfo info = m_tenant.DomainInfo(m_log);
            info.ApiHost = "localhost:" + m_api.Port;
            change?.Invoke(info);
            var events = new List<AuditFinishEventArgs>();
            var auditSite = new AuditSite(info, m_log);
            auditSite.AuditComplete += (sender, e) => events.Add(e);
            auditSite.AuditOffice365();
            return events;
        }

        private static List<string> RecordTypes(IEnumerable<AuditFinishEventArgs> batches)
        {
            // Single throws when a batch mixes record types or is empty, so this also asserts one
            // type per batch, and callers must leave out the final event, whose collection is
            // empty.
            return batches.Select(e => e.AuditDataJSONCollection.Select(r => (string)JObject.Parse(r)["RecordType"]).Distinct().Single()).ToList();
        }

        [Fact]
        public void OneRunPostsABatchPerRecordTypeThenAFinalEventAndASecondRunPostsNone()
        {
            var events = Audit();
            // Every event but the last is a batch of records.
            var batches = events.Take(events.Count - 1).ToList();
            Assert.All(batches, e => Assert.True(e.Success && e.IsPartial));
            Assert.Equal(new[] { "8", "15", "6", "4", "23", "25" }, RecordTypes(batches));
            Assert.Equal(2, batches[0].AuditDataJSONCollection.Count);
            AuditFinishEventArgs final = events.Last();
            Assert.True(final.Success && !final.IsPartial);
            Assert.Empty(final.AuditDataJSONCollection);
            foreach (string strValue in new[] { "AG_COMM_AD", "AG_COMM_OD", "AG_COMM_SKYPE", "AG_COMM_TEAMS" })
            {
                // A successful run writes a "Connection successful on : " entry for each of these
                // four workloads.
                Assert.StartsWith("Connection successful on : ", (string)m_tenant.Read("AG_COMM", strValue));
            }

            // A second run over the same tenant and records raises only the final event, because
            // nothing is posted again.
            Assert.Single(Audit());
        }

        [Fact]
        public void RecordsOfUserType3Or4NeverReachABatch()
        {
            // UserType is read through a string cast, so a numeric 3 in the JSON matches "3" as
            // well.
            var records = Audit().SelectMany(e => e.AuditDataJSONCollection).Select(JObject.Parse).ToList();
            Assert.Equal(9, records.Count);
            Assert.DoesNotContain(records, r => (string)r["UserType"] == "3" || (string)r["UserType"] == "4");
        }

        [Fact]
        public void AComponentLeftOutGetsNoBatch()
        {
            // ComponentsToAudit is a flags value; with only AzureAD and Teams, types 8, 15 and 25
            // arrive, and the OneDrive status value is never written.
            var events = Audit(info => info.ComponentsToAudit = ComponentToAudit.AzureAD | ComponentToAudit.Teams);
            Assert.Equal(new[] { "8", "15", "25" }, RecordTypes(events.Where(e => e.IsPartial)));
            Assert.Null(m_tenant.Read("AG_COMM", "AG_COMM_OD"));
        }

        [Fact]
        public void ARefusedSignInEndsInOneFailedEvent()
        {
            var events = Audit(info => info.SecretKey = "");
            AuditFinishEventArgs only = Assert.Single(events);
            Assert.False(only.Success);
            Assert.StartsWith("Connection failed on : ", only.ErrorString);
            Assert.Contains("invalid_client", (string)m_tenant.Read("AG_COMM", "AG_COMM_AD"));
        }

        [Fact]
        public void AnUnopenableProcessedDbOrARefusedBlobDoesNotStopTheRunButIsReported()
        {
            // A folder sits at the path of the tenant's Audit.SharePoint entry under ProcessedDb,
            // so that path can't be opened as a file.
            string strDb = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ProcessedDb", m_tenant.Name + "Audit.SharePoint");
            Directory.CreateDirectory(strDb);
            // A folder named like a record file sits in Audit.General; the run still yields all
            // six types and a successful final event, and "Not Found" is recorded under
            // AG_COMM_TEAMS.
            Directory.CreateDirectory(Path.Combine(m_strRecords, "Audit.General", "gone.json"));
            try
            {
                var events = Audit();
                Assert.Equal(new[] { "8", "15", "6", "4", "23", "25" }, RecordTypes(events.Where(e => e.IsPartial)));
                Assert.True(events.Last().Success);
                Assert.Contains("Not Found", (string)m_tenant.Read("AG_COMM", "AG_COMM_TEAMS"));
            }
            finally
            {
                // Only the ProcessedDb folder needs removing here, since Dispose removes the
                // records copy.
                Directory.Delete(strDb);
            }
        }

        [Fact]
        public void MoreBlobsThanOnePageAreAllFetched()
        {
            string strFolder = Path.Combine(m_strRecords, "Audit.AzureActiveDirectory");
            for (int n = 0; n < 5; n++)
            {
                // Each extra file holds one type 9 record with its own Id; at two per page, these
                // five blobs alone span three pages.
                File.WriteAllText(Path.Combine(strFolder, "extra-" + n + ".json"), "[{\"Id\": \"" + Guid.NewGuid() + "\", \"RecordType\": 9, \"UserType\": 0, \"Operation\": \"UserLoginFailed\", \"Workload\": \"AzureActiveDirectory\"}]");
            }
            var events = Audit(info => info.ComponentsToAudit = ComponentToAudit.AzureAD);
            // The batch with the failed logins must hold exactly these five records, so none was
            // lost between pages.
            Assert.Equal(5, events.Single(e => e.AuditDataJSONCollection.Any(r => r.Contains("UserLoginFailed"))).AuditDataJSONCollection.Count);
        }
    }
}
