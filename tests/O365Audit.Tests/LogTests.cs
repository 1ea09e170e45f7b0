/*
 * The tests cover ErrorAndLog's XML error log and the tenant's activity log, which is written only
 * while the tenant's ErrorLogs folder exists. They also cover LicenseHelper.WriteLicErrorLog,
 * which writes under a License Error folder.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace O365Audit.Tests
{
    /// <summary>
    /// The XML error log, the tenant's activity log and the licence error log.
    /// </summary>
    public class LogTests
    {
        [Fact]
        public void WriteLogAddsAnEntryToTheXmlLogInTheLoggerFolder()
        {
            string strRoot = Path.Combine(Path.GetTempPath(), "o365log" + Guid.NewGuid().ToString("N"));
            // The logger folder is built under the programdata variable, so it is pointed at a
            // temporary folder for this process and restored in finally.
            string strOld = Environment.GetEnvironmentVariable("programdata");
            Environment.SetEnvironmentVariable("programdata", strRoot);
            try
            {
                var log = new ErrorAndLog(new DateTime(2026, 1, 2, 15, 4, 5), true);
                log.WriteLog(LogType.Error, "Cls", "Method", new DateTime(2026, 1, 2, 15, 4, 5), "went wrong", "at <here>");
                Assert.StartsWith(strRoot + Path.DirectorySeparatorChar, log.LoggerPath);
                // The file is named from the constructor's date as yyyyMMdd_HHmmss, so 2026-01-02
                // 15:04:05 gives 20260102_150405.log.
                Assert.Equal(Path.Combine(log.LoggerPath, "20260102_150405.log"), log.CurrentLogFilePath);
                var doc = new XmlDocument();
                doc.Load(log.CurrentLogFilePath);
                // The entry name is the log type followed by the date on a 12-hour clock, so
                // 15:04:05 on 2 January 2026 gives Error_01_02_2026_03_04_05_PM.
                XmlNode entry = doc.DocumentElement["Error_01_02_2026_03_04_05_PM"];
                Assert.Equal("Method", entry["Location"].InnerText);
                Assert.Equal("Cls", entry["Location"].Attributes["From"].Value);
                Assert.Equal("went wrong", entry["ErrorOrMsg"].InnerText);
                // XmlDocument undoes one level of escaping in InnerText, so this expects the stack
                // trace to be stored escaped once more than plain XML text.
                Assert.Equal("at &lt;here&gt;", entry["StackTrace"].InnerText);
            }
            finally
            {
                Environment.SetEnvironmentVariable("programdata", strOld);
                Directory.Delete(strRoot, true);
            }
        }

        [Fact]
        public void ActivityLogIsWrittenOnlyWhenTheTenantHasAnErrorLogsFolder()
        {
            using (var tenant = new TestTenant())
            {
                var log = new ErrorAndLog(DateTime.Now, false);
                string strFile = Path.Combine(tenant.Folder, "ErrorLogs", "ActivityLogs.txt");
                log.WriteErrorLogs(tenant.Name, "first entry");
                Assert.Contains("first entry", File.ReadAllText(strFile));

                Directory.Delete(Path.Combine(tenant.Folder, "ErrorLogs"), true);
                // With the ErrorLogs folder gone, the entry is dropped: the folder is not
                // recreated, and no activity file appears beside the tenant folder.
                log.WriteErrorLogs(tenant.Name, "second entry");
                Assert.False(Directory.Exists(Path.Combine(tenant.Folder, "ErrorLogs")));
                Assert.Empty(Directory.GetFiles(Directory.GetParent(tenant.Folder).FullName, "*ActivityLogs*"));
            }
        }

        [Fact]
        public void LicenceErrorLogLandsInItsLicenceErrorFolder()
        {
            string strRoot = Path.Combine(Path.GetTempPath(), "o365lic" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strRoot);
            // Only the root exists beforehand, so the License Error folder has to be created by
            // WriteLicErrorLog.
            LicenseHelper.WriteLicErrorLog(strRoot, "User Count : 7");
            Assert.Contains("User Count : 7", File.ReadAllText(Path.Combine(strRoot, "License Error", "ErrorLogs.txt")));
            Directory.Delete(strRoot, true);
        }
    }
}
