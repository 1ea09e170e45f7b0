/*
 * Unit tests for the Common helpers (camel-case splitting, both encryption pairs, file-name
 * conversion and connection strings) and for the order and refused list methods of WaitingQueue.
 */
using System;
using System.Data.SqlClient;
using Xunit;

namespace O365Audit.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SplitCamelCaseSpacesWordsAndLeavesSpacedText()
        {
            Assert.Equal("Permission Level Added", Common.SplitCamelCase("PermissionLevelAdded"));
            // "IRMEnabledSet" is split between M and E, because E is followed by a lowercase
            // letter, and between d and S, at a lowercase-to-uppercase boundary.
            Assert.Equal("IRM Enabled Set", Common.SplitCamelCase("IRMEnabledSet"));
            // Here no lowercase letter is followed by an uppercase one, so the text comes back
            // unchanged.
            Assert.Equal("Add device.", Common.SplitCamelCase("Add device."));
        }

        [Fact]
        public void BothEncryptionPairsRoundTripAndKeepEmptyValuesEmpty()
        {
            string strSettings = Common.EncryptString("s3cret value");
            string strLicence = Common.EncryptStringNew("s3cret value");
            // The result is Base64 of a random IV followed by the cipher text, so it never equals
            // the input.
            Assert.NotEqual("s3cret value", strSettings);
            Assert.Equal("s3cret value", Common.DecyptString(strSettings));
            Assert.Equal("s3cret value", Common.DecryptStringNew(strLicence));
            Assert.NotEqual(strSettings, strLicence);
            // An empty value returns empty before any Base64 decoding, for both purposes.
            Assert.Equal("", Common.DecyptString(""));
            Assert.Equal("", Common.DecryptStringNew(""));
        }

        [Fact]
        public void AlterUrlToFileNameGivesAFileName()
        {
            Assert.Equal("contoso.onmicrosoft.com", Common.AlterUrlToFileName("contoso.onmicrosoft.com"));
            // The scheme and the trailing slash are removed first, giving
            // "contoso.sharepoint.com/sites/hr", and then each slash becomes an underscore.
            Assert.Equal("contoso.sharepoint.com_sites_hr", Common.AlterUrlToFileName("https://contoso.sharepoint.com/sites/hr/"));
        }

        [Fact]
        public void ConnectionStringsCarryServerDatabaseAndLogin()
        {
            var bld = new SqlConnectionStringBuilder(Common.GetConnectionString("127.0.0.1,1433", "AuditDb", "sa", "pw", "SQL Server Authentication"));
            Assert.Equal("127.0.0.1,1433", bld.DataSource);
            Assert.Equal("AuditDb", bld.InitialCatalog);
            Assert.Equal("sa", bld.UserID);
            Assert.Equal("pw", bld.Password);
            Assert.False(bld.IntegratedSecurity);

            // A login is given, so the master connection uses SQL Server authentication with the
            // same user.
            var master = new SqlConnectionStringBuilder(Common.GetMasterConnectionString("127.0.0.1,1433", "sa", "pw"));
            Assert.Equal("master", master.InitialCatalog);
            Assert.Equal("sa", master.UserID);
            // With Windows Authentication the empty user and password are not set at all.
            Assert.True(new SqlConnectionStringBuilder(Common.GetConnectionString("srv", "db", "", "", "Windows Authentication")).IntegratedSecurity);
        }
    }

    public class WaitingQueueTests
    {
        [Fact]
        public void DequeuesInArrivalOrderAndRefusesListMethods()
        {
            var queue = new WaitingQueue<string>();
            queue.Enqueue("a");
            queue.Enqueue("b");
            Assert.Equal("a", queue.Peek());
            Assert.Equal("a", queue.Dequeue());
            Assert.Equal("b", queue.Dequeue());
            Assert.Throws<NotSupportedException>(() => queue.Add("c"));
            Assert.Throws<NotSupportedException>(() => queue.Insert(0, "c"));
            Assert.Throws<NotSupportedException>(() => queue.Sort());
            // An empty queue throws ArgumentOutOfRangeException, not the InvalidOperationException
            // that System.Collections.Generic.Queue throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => queue.Dequeue());
        }
    }
}
