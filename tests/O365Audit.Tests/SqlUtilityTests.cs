/*
 * Each test gets its own tds_server.py process, started through StandIn, which keeps each table as
 * a .jsonl file under a temporary folder. Each test also gets a tenant pointing at a randomly
 * named database on that server. Record builds one audit record as JSON, and Dump writes a set of
 * records to a dump file through AddDataToXMLFile. Load validates the connection, loads that dump
 * with WriteXmlToSql and reads O365_MAIN back through Rows. Dispose stops the server before
 * removing the tenant and the data folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace O365Audit.Tests
{
    /// <summary>
    /// Loading dumps and purging old rows through SqlUtility, against the SQL Server stand-in.
    /// </summary>
    public class SqlUtilityTests : IDisposable
    {
        private readonly string m_strData = Path.Combine(Path.GetTempPath(), "o365sql" + Guid.NewGuid().ToString("N"));
        private readonly StandIn m_sql;
        private readonly TestTenant m_tenant;
        private readonly ErrorAndLog m_log = new ErrorAndLog(DateTime.Now, true);
        /// <summary>
        /// Eight hex digits of a fresh GUID give each test its own database, so CheckDatabaseExists
        /// starts out false.
        /// </summary>
        private readonly string m_strDatabase = "Audit" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SqlUtilityTests()
        {
            // The server is started first because the tenant's SQL server setting needs its port.
            m_sql = new StandIn("tds_server.py", "--data \"" + m_strData + "\"");
            m_tenant = new TestTenant("AzureAd OneDrive Skype Teams", "127.0.0.1," + m_sql.Port, m_strDatabase);
        }

        public void Dispose()
        {
            m_sql.Dispose();
            m_tenant.Dispose();
            Directory.Delete(m_strData, true);
        }

        /// <summary>
        /// One record in the service's own field names.
        /// </summary>
        internal static string Record(string strWorkload, string strOperation, string strMore = "", DateTime? dtWhen = null)
        {
            // Workload must be one of these four keys, or the indexer throws KeyNotFoundException;
            // the value is written unquoted, as a JSON number.
            string strRecordType = new Dictionary<string, string> { { "AzureActiveDirectory", "8" }, { "OneDrive", "6" }, { "SkypeForBusiness", "23" }, { "MicrosoftTeams", "25" } }[strWorkload];
            // strMore is pasted in after Version and before the closing brace, so it must start
            // with a comma, as every caller's does. CreationTime defaults to UtcNow in a form with
            // no zone. Each call gets a new Id, so identical calls still give distinct records.
            return "{\"Id\": \"" + Guid.NewGuid() + "\", \"RecordType\": " + strRecordType + ", \"CreationTime\": \"" + (dtWhen ?? DateTime.UtcNow).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) +
                "\", \"Operation\": \"" + strOperation + "\", \"OrganizationId\": \"4a1c8f3e-2b7d-4e55-9a61-0c3f5e8d9b12\", \"UserType\": 0, \"UserKey\": \"key\", \"Workload\": \"" + strWorkload +
                "\", \"ClientIP\": \"203.0.113.10\", \"UserId\": \"admin@contoso.onmicrosoft.com\", \"Version\": 1" + strMore + "}";
        }

        /// <summary>
        /// Points the dump base name at a fresh GUID in the tenant's DT_INST_FAILD folder and
        /// returns the one path that AddDataToXMLFile leaves in BackupDumpFilePath. Single throws
        /// if the write produced no file or more than one.
        /// </summary>
        private string Dump(params string[] strRecords)
        {
            SourceDomainInfo info = m_tenant.DomainInfo(m_log);
            Directory.CreateDirectory(Path.Combine(m_tenant.Folder, "DT_INST_FAILD"));
            info.BackupDumpFileBaseName = Path.Combine(m_tenant.Folder, "DT_INST_FAILD", Guid.NewGuid().ToString("N"));
            new SqlUtility(m_log).AddDataToXMLFile(new AuditFinishData { SourceDomainInfo = info, AuditData = strRecords.ToList() });
            return info.BackupDumpFilePath.Single();
        }

        private List<JObject> Load(params string[] strRecords)
        {
            string strDump = Dump(strRecords);
            SourceDomainInfo info = m_tenant.DomainInfo(m_log);
            string strError = "";
            // ValidateSqlConnection creates a missing database, as the next test shows, so it runs
            // before any load; its error text becomes the assertion message.
            Assert.True(SqlUtility.ValidateSqlConnection(info.SqlConnectionString, ref strError, m_log), strError);
            var sqlUtility = new SqlUtility(m_log);
            // Another worker's instance is done meanwhile, as the form's workers run side by side.
            new SqlUtility(m_log).Dispose();
            sqlUtility.WriteXmlToSql(info, strDump, m_log);
            Assert.False(File.Exists(strDump));
            return Rows("O365_MAIN");
        }

        private List<JObject> Rows(string strTable)
        {
            string strFile = Path.Combine(m_strData, m_strDatabase, strTable + ".jsonl");
            // A table with no file yet reads as an empty list rather than throwing.
            return File.Exists(strFile) ? File.ReadAllLines(strFile).Select(JObject.Parse).ToList() : new List<JObject>();
        }

        [Fact]
        public void ValidateSqlConnectionCreatesTheDatabaseOnceThenFindsIt()
        {
            string strConnection = m_tenant.DomainInfo(m_log).SqlConnectionString;
            string strMaster = Common.GetMasterConnectionString("127.0.0.1," + m_sql.Port, "sa", "pass'word");
            string strError = "";
            // The random name makes the first check false. After one ValidateSqlConnection the
            // database exists, and a second call on the existing database still succeeds with
            // strError left empty.
            Assert.False(SqlUtility.CheckDatabaseExists(strMaster, m_strDatabase, m_log));
            Assert.True(SqlUtility.ValidateSqlConnection(strConnection, ref strError, m_log), strError);
            Assert.True(SqlUtility.CheckDatabaseExists(strMaster, m_strDatabase, m_log));
            Assert.True(SqlUtility.ValidateSqlConnection(strConnection, ref strError, m_log), strError);
            Assert.Equal("", strError);
        }

        [Fact]
        public void ADumpOfEachWorkloadLandsInTheThreeTablesWithItsMapping()
        {
            var rows = Load(
                Record("AzureActiveDirectory", "Add user.", ", \"ObjectId\": \"new.user@contoso.onmicrosoft.com\", \"Target\": [{\"ID\": \"new.user@contoso.onmicrosoft.com\", \"Type\": 5}], \"Actor\": [], \"ExtendedProperties\": []"),
                Record("OneDrive", "FileUploaded", ", \"ObjectId\": \"https://contoso-my.sharepoint.com/Documents/report.docx\", \"SourceFileName\": \"report.docx\", \"Site\": \"2d8b5c74-9e3a-4fa0-b142-3c4d5e6f7a01\""),
                Record("SkypeForBusiness", "Set-CsMeetingConfiguration", ", \"ObjectId\": \"\", \"Parameters\": [{\"Name\": \"Identity\", \"Value\": \"Global\"}, {\"Name\": \"AdmitAnonymousUsersByDefault\", \"Value\": \"False\"}]"),
                Record("MicrosoftTeams", "MemberAdded", ", \"ObjectId\": \"\", \"CommunicationType\": \"Team\", \"ItemName\": \"Project X\", \"Members\": [{\"DisplayName\": \"Bob\", \"Role\": 1, \"UPN\": \"bob@contoso.onmicrosoft.com\"}]"));

            Assert.Equal(4, Rows("O365_EVENT_DETAILS").Count);
            Assert.Equal(4, Rows("O365_MAIN_Tha").Count);
            // ToDictionary throws on a repeated Component, so this also checks that the four rows
            // map to four different components.
            var byComponent = rows.ToDictionary(r => (string)r["Component"]);
            Assert.Equal(new[] { "Azure Active Directory", "OneDrive", "Skype For Business", "Microsoft Teams" }, rows.Select(r => (string)r["Component"]));
            // FileUploaded is renamed Uploaded, rated High, and its _What quotes SourceFileName.
            Assert.Equal("Uploaded", (string)byComponent["OneDrive"]["Operation"]);
            Assert.Equal("High", (string)byComponent["OneDrive"]["Criticality"]);
            Assert.Equal("File \"report.docx\" : Uploaded", (string)byComponent["OneDrive"]["_What"]);
            Assert.Equal("Members Added", (string)byComponent["Microsoft Teams"]["Operation"]);
            // The member's role appears in _What, and with an empty ObjectId the member's UPN
            // becomes ObjectName; for Skype, the Identity parameter's value fills ObjectName
            // instead.
            Assert.Contains("Role Assigned: Owner", (string)byComponent["Microsoft Teams"]["_What"]);
            Assert.Equal("bob@contoso.onmicrosoft.com", (string)byComponent["Microsoft Teams"]["ObjectName"]);
            Assert.Equal("Global", (string)byComponent["Skype For Business"]["ObjectName"]);
            Assert.Contains("AdmitAnonymousUsersByDefault : False", (string)byComponent["Skype For Business"]["_What"]);
            Assert.Equal("new.user@contoso.onmicrosoft.com", (string)byComponent["Azure Active Directory"]["ObjectName"]);
            Assert.StartsWith("Data insertion successful on : ", (string)m_tenant.Read("Changes", "DT_INST"));
        }

        [Fact]
        public void WithTheServerDownTheDumpMovesToSqlFailed()
        {
            // The server is stopped first, so the load below cannot connect and the dump is moved
            // instead of loaded.
            m_sql.Dispose();
            string strDump = Dump(Record("OneDrive", "FileUploaded", ", \"SourceFileName\": \"a.docx\""));
            new SqlUtility(m_log).WriteXmlToSql(m_tenant.DomainInfo(m_log), strDump, m_log);
            Assert.False(File.Exists(strDump));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(strDump), "SqlFailed", Path.GetFileName(strDump))));
            Assert.StartsWith("Connection failed on : ", (string)m_tenant.Read("Changes", "DT_INST"));

            // A dump that is already gone, and one whose name is taken in SqlFailed, still have
            // the failure recorded; the second is left to the caller in its place.
            m_tenant.Write("Changes", "DT_INST", "");
            // strDump no longer exists here, yet the failure text is still written.
            new SqlUtility(m_log).WriteXmlToSql(m_tenant.DomainInfo(m_log), strDump, m_log);
            Assert.StartsWith("Connection failed on : ", (string)m_tenant.Read("Changes", "DT_INST"));
            File.WriteAllText(strDump, "[]");
            m_tenant.Write("Changes", "DT_INST", "");
            // A new file at the old path now clashes with its namesake already in SqlFailed. The
            // IOException reaches the caller, the file stays where it was, and DT_INST, blanked
            // just before, still gets the failure text.
            Assert.Throws<IOException>(() => new SqlUtility(m_log).WriteXmlToSql(m_tenant.DomainInfo(m_log), strDump, m_log));
            Assert.True(File.Exists(strDump));
            Assert.StartsWith("Connection failed on : ", (string)m_tenant.Read("Changes", "DT_INST"));
        }

        [Fact]
        public void RecordsThatAreNotReportedAreDropped()
        {
            var rows = Load(
                Record("MicrosoftTeams", "MessagesListed"),
                Record("OneDrive", "PageViewed"),
                Record("SkypeForBusiness", "Get-CsOnlineUser", ", \"Parameters\": []"),
                Record("OneDrive", "FileUploaded", ", \"SourceFileName\": \"kept.docx\""));
            Assert.Equal("Uploaded", (string)Assert.Single(rows)["Operation"]);
        }

        [Fact]
        public void FieldsAreShapedBeforeTheyAreStored()
        {
            // 31 characters of prefix plus 1100 letters make 1131, and ObjectName must keep only
            // the first 1020.
            string strLong = "https://contoso.sharepoint.com/" + new string('a', 1100);
            var rows = Load(
                Record("OneDrive", "FileUploaded", ", \"ObjectId\": \"" + strLong + "\", \"SourceFileName\": \"//contoso-my.sharepoint.com/a.docx\""),
                Record("OneDrive", "FileUploaded", ", \"ObjectId\": \"Not Available\", \"SourceFileName\": \"b.docx\""),
                Record("AzureActiveDirectory", "SomethingNewHappened", ", \"ObjectId\": \"x\", \"ExtendedProperties\": [], \"ModifiedProperties\": [{\"Name\": \"Color\", \"OldValue\": \"red\", \"NewValue\": \"blue\"}]"));
            Assert.Equal(strLong.Substring(0, 1020), (string)rows[0]["ObjectName"]);
            // A SourceFileName starting with // gains an https: prefix, and an ObjectId of Not
            // Available is stored as N/A.
            Assert.Equal("https://contoso-my.sharepoint.com/a.docx", (string)rows[0]["SourceFileName"]);
            Assert.Equal("N/A", (string)rows[1]["ObjectName"]);
            Assert.Equal("Something New Happened", (string)rows[2]["Operation"]);
            // An unknown operation is split at its capitals. Each modified property is kept in
            // O365_EVENT_DETAILS as name, old value and new value joined by the ##LEPSPOABREAK##
            // marker. Index 2 holds because rows keep the input order.
            Assert.Contains("Color##LEPSPOABREAK##red##LEPSPOABREAK##blue", (string)Rows("O365_EVENT_DETAILS")[2]["ModifiedProperties"]);
        }

        [Fact]
        public void RulesNameTheirObjectsAndListEveryChange()
        {
            // An empty ObjectId with two targets; the assertions expect the ID of the Type 5
            // target as ObjectName.
            string strNoObject = ", \"ObjectId\": \"\", \"Target\": [{\"ID\": \"dan@contoso.onmicrosoft.com\", \"Type\": 5}, {\"ID\": \"Contoso\", \"Type\": 1}]";
            var rows = Load(
                Record("AzureActiveDirectory", "SomethingNewHappened", ", \"ObjectId\": \"x\", \"ExtendedProperties\": [], \"ModifiedProperties\": [{\"Name\": \"Color\", \"OldValue\": \"red\", \"NewValue\": \"blue\"}, {\"Name\": \"Size\", \"OldValue\": \"S\", \"NewValue\": \"L\"}]"),
                Record("OneDrive", "SearchQueryPerformed", ", \"ObjectId\": \"x\""),
                Record("AzureActiveDirectory", "Remove member from group.", strNoObject + ", \"ExtendedProperties\": [{\"Name\": \"Group.DisplayName\", \"Value\": \"[] => [Sales];\"}]"),
                Record("AzureActiveDirectory", "Update company", strNoObject + ", \"ExtendedProperties\": [{\"Name\": \"A\", \"Value\": \"1\"}, {\"Name\": \"B\", \"Value\": \"2\"}]"),
                Record("OneDrive", "GroupAdded", ", \"ObjectId\": \"x\", \"ModifiedProperties\": [{\"Name\": \"Id\", \"OldValue\": \"\", \"NewValue\": \"7\"}, {\"Name\": \"Owner\", \"OldValue\": \"\", \"NewValue\": \"dan\"}, {\"Name\": \"Name\", \"OldValue\": \"\", \"NewValue\": \"Marketing\"}]"),
                Record("OneDrive", "SharingSet", ", \"ObjectId\": \"x\", \"EventData\": \"<Type>Added to group</Type>\""),
                Record("OneDrive", "NetworkAccessPolicyChanged", ", \"ObjectId\": \"x\", \"ModifiedProperties\": [{\"Name\": \"Policy\", \"OldValue\": \"Allow\", \"NewValue\": \"Block\"}]"),
                Record("AzureActiveDirectory", "Hard Delete user.", strNoObject),
                Record("AzureActiveDirectory", "Remove delegated permission grant.", ", \"ObjectId\": \"x\", \"ModifiedProperties\": [{\"Name\": \"Scope\", \"NewValue\": \"Mail.Read\"}]"));
            // Nine records go in and seven rows come out. Since rows[5] is the policy change and
            // rows[6] the hard delete, the two missing records are SharingSet and the last one,
            // whose modified property has no OldValue.
            Assert.Equal(7, rows.Count);
            Assert.Contains("\"Color\" Changed from", (string)rows[0]["_What"]);
            Assert.Contains("\"Size\" Changed from", (string)rows[0]["_What"]);
            Assert.Equal("Tenant", (string)rows[1]["ObjectClass"]);
            Assert.Equal("dan@contoso.onmicrosoft.com", (string)rows[2]["ObjectName"]);
            // The group name comes from the bracketed new value in "[] => [Sales];".
            Assert.Equal("Member \"dan@contoso.onmicrosoft.com\" removed from group : \"Sales\"", (string)rows[2]["_What"]);
            // Extended properties are listed one per line, each continuation line indented by
            // three tabs.
            Assert.Contains("A : 1" + Environment.NewLine + "\t\t\tB : 2", (string)rows[3]["_What"]);
            Assert.Equal("Group \"Marketing\" : Created", (string)rows[4]["_What"]);
            Assert.StartsWith("Network Access Policy Changed" + Environment.NewLine + "\"Policy\" Changed from \"Allow\" ", (string)rows[5]["_What"]);
            Assert.Equal("Hard Deleted User", (string)rows[6]["Operation"]);
            // A record that cannot be mapped is not stored, and the reason is in the error log.
            Assert.Contains(">GetEventFriendlyNameAndCriticality</Location>", File.ReadAllText(m_log.CurrentLogFilePath));
        }

        [Fact]
        public void TermStoreLanguagesAreNamed()
        {
            var rows = Load(
                Record("OneDrive", "LanguageAddedToTermStore", ", \"ObjectId\": \"Term Store\", \"ModifiedProperties\": [{\"Name\": \"Language\", \"OldValue\": \"\", \"NewValue\": \"1036\"}]"),
                Record("OneDrive", "DefaultLanguageChangedInTermStore", ", \"ObjectId\": \"Term Store\", \"ModifiedProperties\": [{\"Name\": \"Language\", \"OldValue\": \"1033\", \"NewValue\": \"1031\"}]"));
            Assert.Equal("Language Added to Term Store", (string)rows[0]["Operation"]);
            // Both rows must end with a language display name built from the numeric NewValue, as
            // the EndsWith checks require.
            Assert.EndsWith("French (France)", (string)rows[0]["_What"]);
            Assert.EndsWith("German (Germany)", (string)rows[1]["_What"]);
        }

        [Fact]
        public void APurgeRemovesRowsOlderThanItsDayCountAndRecordsTheTime()
        {
            Load(Record("OneDrive", "FileUploaded", ", \"SourceFileName\": \"old.docx\"", DateTime.UtcNow.AddDays(-3)),
                 Record("OneDrive", "FileUploaded", ", \"SourceFileName\": \"new.docx\""));
            // DelRecDate is blanked so the time checked below can only come from this purge.
            m_tenant.Write(null, "DelRecDate", "");
            // The time is stored so that it reads back the same under a day-first culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // The purge must drop the three-day-old row from O365_MAIN_Tha and keep the new
                // one, while O365_MAIN keeps both. LastOldRecordsCleanupTime must then read back
                // within a minute of now, even under a day-first culture.
                SqlUtility.ExecuteCleanUpProceduresPredefinedTHa(m_tenant.DomainInfo(m_log).SqlConnectionString, m_tenant.Name, m_log);
                Assert.InRange(DateTime.Now - m_tenant.DomainInfo(m_log).LastOldRecordsCleanupTime, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }
            finally
            {
                // Restored in finally so a failed assertion cannot leave en-GB on this thread for
                // later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal("new.docx", (string)Assert.Single(Rows("O365_MAIN_Tha"))["SourceFileName"]);
            Assert.Equal(2, Rows("O365_MAIN").Count);
        }
    }
}
