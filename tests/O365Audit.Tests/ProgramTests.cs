/*
 * Orders the xUnit test collections so that the two program-level classes run after all others. It
 * then drives the built program end to end in two ways. ProgramStartTests launches O365Audit.exe
 * under mono with its own programdata folder, then polls the tenant's registry values and dump
 * folders through WaitFor until the child's work appears. ProgramTests hosts the O365BG form
 * in-process and binds the form's non-public completion handler to AuditSite runs against local
 * StandIn processes. It then waits for the dumps to become table files or to land in SqlFailed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("O365Audit.Tests.ProgramTestsLast", "O365Audit.Tests")]

namespace O365Audit.Tests
{
    /// <summary>
    /// A started program, or the workers of a form, run on, so these tests come after all
    /// others, and the form's after the program's.
    /// </summary>
    public class ProgramTestsLast : ITestCollectionOrderer
    {
        /// <summary>
        /// Sorts by a key of 0 for every other collection, 1 for ProgramStartTests and 2 for
        /// ProgramTests, matching by substring of the display name. OrderBy is stable, so the other
        /// collections keep their incoming order. Example: collections for SettingsTests,
        /// ProgramTests and ProgramStartTests come out as SettingsTests, ProgramStartTests,
        /// ProgramTests.
        /// </summary>
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains(nameof(ProgramStartTests)) ? 1 : c.DisplayName.Contains(nameof(ProgramTests)) ? 2 : 0);
        }
    }

    /// <summary>
    /// Start, tenant queuing, failed-dump retry and the user count through the built program
    /// under Xvfb.
    /// </summary>
    public class ProgramStartTests
    {
        /// <summary>
        /// Polls the condition every 250 ms for at most nSeconds * 4 rounds, then calls it once
        /// more and returns that last result, so a condition that turns true during the final sleep
        /// still passes. With nSeconds 20 that is up to 80 sleeps, about 20 seconds; with 0 there
        /// is no loop and only one check.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int nSeconds)
        {
            for (int n = 0; n < nSeconds * 4 && !condition(); n++)
            {
                Thread.Sleep(250);
            }
            return condition();
        }

        [Fact]
        public void TheProgramStartsQueuesNothingUnlicensedMovesOldDumpsAndCountsUsers()
        {
            string strData = Path.Combine(Path.GetTempPath(), "o365run" + Guid.NewGuid().ToString("N"));
            using (var tenant = new TestTenant())
            {
                // The dump sits in the tenant's DT_INST_FAILD folder, and the program is expected
                // to move it into the SqlFailed subfolder under the same file name, which strMoved
                // names.
                string strDump = Path.Combine(tenant.Folder, "DT_INST_FAILD", "2026_12_01_10_00_00_0000.dat");
                Directory.CreateDirectory(Path.GetDirectoryName(strDump));
                File.WriteAllText(strDump, "[" + SqlUtilityTests.Record("OneDrive", "FileUploaded") + "]");
                string strMoved = Path.Combine(tenant.Folder, "DT_INST_FAILD", "SqlFailed", Path.GetFileName(strDump));
                // The three refusals cover AD, OneDrive and Teams, which the assertions below read
                // back as status text; the Teams text is the exceeded-users warning.
                LicenceTests.WriteRefusal("Azure Active Directory_Err", "No license found");
                LicenceTests.WriteRefusal("OneDrive_Err", "No license found");
                LicenceTests.WriteRefusal("MS Teams_Err", "Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users");
                // UseShellExecute must be false for the EnvironmentVariables set next to reach the
                // child; the exe path is quoted so a folder with spaces stays one argument.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Common.ExecutionPath, "O365Audit.exe") + "\"") { UseShellExecute = false };
                start.EnvironmentVariables["programdata"] = strData;
                Process program = Process.Start(start);
                try
                {
                    Assert.True(WaitFor(() => File.Exists(strMoved), 20));
                    Assert.True(WaitFor(() => tenant.Read("AG_COMM", "AG_COMM_AD") != null, 20));
                    Assert.Contains("No License Found", (string)tenant.Read("AG_COMM", "AG_COMM_AD"));
                    Assert.True(WaitFor(() => tenant.Read("LicInfo", "SPUserCount") != null, 20));
                    Assert.Equal("0", Common.DecyptString((string)tenant.Read("LicInfo", "SPUserCount")));
                    DateTime dtUpdate = DateTime.MinValue;
                    // UserUpdateTime sits on the tenant key itself, hence the null subkey.
                    // TryParseExact returns false for a missing or malformed value, so the wait
                    // keeps polling until a time in this exact format appears; the next line then
                    // requires it to be no more than a minute old.
                    Assert.True(WaitFor(() => DateTime.TryParseExact((string)tenant.Read(null, "UserUpdateTime"), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtUpdate), 10));
                    Assert.InRange(DateTime.Now - dtUpdate, TimeSpan.Zero, TimeSpan.FromMinutes(1));

                    // One retry pass later the dump is still there: no component is licensed.
                    Thread.Sleep(11000);
                    Assert.True(File.Exists(strMoved));
                    Assert.Contains("No License Found", (string)tenant.Read("AG_COMM", "AG_COMM_OD"));
                    Assert.Contains("enabled users has exceeded", (string)tenant.Read("AG_COMM", "AG_COMM_TEAMS"));
                    Assert.False(program.HasExited);
                }
                finally
                {
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                    LicenceTests.ClearRefusals();
                    if (Directory.Exists(strData))
                    {
                        Directory.Delete(strData, true);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Audit, dump and load joined by the program's own form.
    /// </summary>
    public class ProgramTests
    {
        private static readonly ErrorAndLog m_log = new ErrorAndLog(DateTime.Now, false);

        [Fact]
        public void TheFormTurnsAnAuditIntoDumpsAndLoadsThemIntoSql()
        {
            string strRoot = Path.Combine(Path.GetTempPath(), "o365join" + Guid.NewGuid().ToString("N"));
            string strData = Path.Combine(strRoot, "sql");
            // One StandIn process serves the audit API from the records folder, and the other
            // serves SQL with its tables under strData. Both tenants use the same SQL port but
            // different databases. The using blocks dispose in reverse order, form first.
            using (var api = new StandIn("o365_api.py", "--records \"" + Path.Combine(StandIn.StubsFolder, "records") + "\""))
            using (var sql = new StandIn("tds_server.py", "--data \"" + strData + "\""))
            using (var tenant = new TestTenant("AzureAd OneDrive Skype Teams", "127.0.0.1," + sql.Port, "JoinedDb"))
            using (var down = new TestTenant("OneDrive", "127.0.0.1," + sql.Port, "DownDb"))
            using (var form = new O365BG())
            {
                Thread.Sleep(1000);
                // The completion handler is non-public, so it is found by reflection and bound to
                // this form with Delegate.CreateDelegate; a finished audit then reaches the form's
                // own handler.
                var handler = typeof(O365BG).GetMethod("AuditSite_SiteAuditingComplete", BindingFlags.Instance | BindingFlags.NonPublic);
                // Runs one audit for a tenant: reads its settings, points ApiHost at the local API
                // process, fills the window from the registry and returns EndDate as read before
                // the audit runs.
                Func<TestTenant, string> audit = t =>
                {
                    SourceDomainInfo info = t.DomainInfo(m_log);
                    info.ApiHost = "localhost:" + api.Port;
                    AuditSite auditSite = new AuditSite(info, new ErrorAndLog(DateTime.Now, true));
                    auditSite.SourceDomainInfo.StartDate = RegistryUtility.GetStartDate(info.DomainName, m_log);
                    auditSite.SourceDomainInfo.EndDate = RegistryUtility.GetEndDate(info.DomainName, m_log);
                    string strEnd = info.EndDate;
                    auditSite.AuditComplete += (AuditSite.AuditCompleteHandler)Delegate.CreateDelegate(typeof(AuditSite.AuditCompleteHandler), form, handler);
                    auditSite.AuditOffice365();
                    return strEnd;
                };

                string strEndDate = audit(tenant);
                Assert.Equal(strEndDate, tenant.Read(null, "SDate"));
                Assert.Equal(strEndDate, tenant.Read(null, "EDate"));
                string strDumps = Path.Combine(tenant.Folder, "DT_INST_FAILD");
                string strMain = Path.Combine(strData, "JoinedDb", "O365_MAIN.jsonl");
                // Waits up to 40 seconds for six rows in O365_MAIN and for no .dat file left in
                // the dump folder, meaning every dump was loaded and removed.
                Assert.True(ProgramStartTests.WaitFor(() => File.Exists(strMain) && File.ReadAllLines(strMain).Length == 6 && Directory.GetFiles(strDumps, "*.dat").Length == 0, 40));
                var operations = File.ReadAllLines(strMain).Select(l => (string)JObject.Parse(l)["Operation"]).ToList();
                Assert.Contains("Uploaded", operations);
                Assert.Contains("Members Added", operations);
                Assert.Equal(6, File.ReadAllLines(Path.Combine(strData, "JoinedDb", "O365_MAIN_Tha.jsonl")).Length);
                Assert.StartsWith("Data insertion successful on : ", (string)tenant.Read("Changes", "DT_INST"));

                // With the SQL process stopped, every load for the down tenant fails, and two of
                // its dumps are expected in SqlFailed.
                sql.Dispose();
                audit(down);
                string strFailed = Path.Combine(down.Folder, "DT_INST_FAILD", "SqlFailed");
                Assert.True(ProgramStartTests.WaitFor(() => Directory.Exists(strFailed) && Directory.GetFiles(strFailed, "*.dat").Length == 2, 40));
            }
            Directory.Delete(strRoot, true);
        }
    }
}
