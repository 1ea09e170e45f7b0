/*
 * Moves audit records into SQL Server and prepares the database they land in.
 * ValidateSqlConnection creates the catalog when it is absent and runs a schema script that can
 * safely run again; the cleanup methods create and run retention procedures. AddDataToXMLFile
 * writes a batch of record strings to a .dat file. WriteXmlToSql reads such a file, turns each
 * element into a typed record, maps it through GetEventFriendlyNameAndCriticality to a label,
 * criticality and detail text, and inserts it into three tables, so the schema must exist first.
 * Every method shares one static logger, which each constructor overwrites and which static catch
 * blocks fill only when it is empty.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Linq;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace O365Audit
{
    /// <summary>
    /// The class has no instance fields. Every member logs through the static logger, so creating
    /// an instance matters for two things: it reaches the instance methods, and it resets that
    /// shared logger.
    /// </summary>
    public class SqlUtility : IDisposable
    {
        /// <summary>
        /// Replaces the static logger used by every instance and by the static methods. After this
        /// runs, the logger passed to the most recently constructed instance is the one they all
        /// use. A null argument clears it. The static catch blocks then refill it from their own
        /// argument, while the instance methods' catch blocks find it null.
        /// </summary>
        public SqlUtility(ErrorAndLog errorAndLog)
        {
            m_ErrorAndLog = errorAndLog;
        }

        /// <summary>
        /// The finalizer calls Dispose, which leaves the shared static logger to the instances and
        /// static methods still in use.
        /// </summary>
        ~SqlUtility()
        {
            Dispose();
        }

        /// <summary>
        /// Releases nothing held by the instance, which owns no connection or stream. It only asks
        /// the runtime for a full garbage collection. The finalizer calls it as well, so each
        /// collected instance makes one more collection request.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
        }

        /// <summary>
        /// The logger is static and shared by all instances and the static methods.
        /// </summary>
        private static ErrorAndLog m_ErrorAndLog { get; set; }

        /// <summary>
        /// Returns true only when the target catalog exists, or was just created, and the schema
        /// script then ran against it without an exception. On failure, errorMessage receives the
        /// exception text. InitialCatalog must be set, because it is used both for CREATE DATABASE
        /// and for USE. A malformed connection string makes SqlConnectionStringBuilder throw before
        /// any try block, so that exception reaches the caller rather than errorMessage.
        /// </summary>
        public static bool ValidateSqlConnection(string connectionString, ref string errorMessage, ErrorAndLog errorAndLog)
        {
            bool isValid = false;
            var bld = new SqlConnectionStringBuilder(connectionString);
            // Derives a second connection string from only the server name, user and password,
            // leaving out the catalog. The existence check and CREATE DATABASE use it because they
            // cannot connect through a catalog that may not exist yet.
            var masterConStr = Common.GetMasterConnectionString(bld.DataSource, bld.UserID, bld.Password);

            // CheckDatabaseExists also returns false when its own query throws. An unreachable
            // server therefore leads to a CREATE DATABASE attempt, and that attempt's failure is
            // what ends up in errorMessage.
            if (!CheckDatabaseExists(masterConStr, bld.InitialCatalog, errorAndLog))
            {
                try
                {
                    using (var con = new SqlConnection(masterConStr))
                    {
                        con.Open();

                        // Closing brackets in the catalog name are doubled, which is how T-SQL
                        // escapes ']' inside a bracketed identifier, so a catalog named a]b is
                        // written as [a]]b]. The explicit case-insensitive collation becomes the
                        // database default. The columns the schema script creates inherit it,
                        // since none of them names its own collation.
                        using (var cmd = new SqlCommand("CREATE DATABASE [" + bld.InitialCatalog.Replace("]", "]]") + "] COLLATE SQL_Latin1_General_CP1_CI_AS;", con))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        con.Close();
                        con.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // A creation failure returns at once, so the schema script is never attempted
                    // against a catalog that could not be made. errorMessage then holds the CREATE
                    // DATABASE error text.
                    errorMessage = ex.Message;
                    return false;
                }
            }
            // The schema runs over the caller's own connection string, not the catalog-free one.
            // The login therefore needs rights inside the target catalog, and not only the right
            // to create databases.
            using (var sqlCon = new SqlConnection(connectionString))
            {
                try
                {
                    sqlCon.Open();

                    // USE switches the batch to the target catalog ahead of the script, so the
                    // objects land there whatever the login's default database is. Any SQL error
                    // raised while the script runs surfaces here as an exception, and its message
                    // becomes errorMessage.
                    using (var cmd = new SqlCommand("USE [" + bld.InitialCatalog.Replace("]", "]]") + "]; " + Environment.NewLine + GetDbCreationString(bld.InitialCatalog), sqlCon))
                    {
                        cmd.ExecuteNonQuery();
                    }

                    sqlCon.Close();
                    // Reached only after the script ran without an exception. Any error caught
                    // below leaves isValid at false, and the method returns false together with
                    // the error message.
                    isValid = true;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }

                sqlCon.Dispose();
            }

            // Forces a collection after both connections are disposed. It does not affect the
            // returned value.
            GC.Collect();
            return isValid;
        }

        /// <summary>
        /// Asks sys.databases for a row whose name equals databaseName and reports true when a
        /// positive database_id comes back. With no matching row, ExecuteScalar returns null and
        /// the result is false. A null databaseName is sent as DBNull, which matches no row.
        /// Exceptions are logged and also give false, so callers cannot tell a missing database
        /// from a failed query.
        /// </summary>
        public static bool CheckDatabaseExists(string masterConnectionString, string databaseName, ErrorAndLog errorAndLog)
        {
            bool isValid = false;
            try
            {
                using (var sqlCon = new SqlConnection(masterConnectionString))
                {
                    using (var sqlCmd = new SqlCommand("SELECT database_id FROM sys.databases WHERE Name  = @databaseName", sqlCon))
                    {
                        // The name travels as a parameter, so it needs no quoting or escaping
                        // here. That differs from the bracketed catalog names built into the
                        // CREATE and USE statements.
                        sqlCmd.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);

                        sqlCon.Open();

                        var result = sqlCmd.ExecuteScalar();

                        int databaseID = 0;

                        if (result != null)
                        {
                            // TryParse leaves databaseID at 0 for any value that is not an
                            // integer. The check below treats 0 as not found.
                            int.TryParse(result.ToString(), out databaseID);
                        }

                        isValid = databaseID > 0;

                        sqlCon.Close();
                        sqlCmd.Dispose();
                    }
                    sqlCon.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The static logger is seeded from the argument only when nothing has set it yet.
                // A logger already set by a constructor or an earlier static call wins over the
                // one passed here.
                if (m_ErrorAndLog == null)
                {
                    m_ErrorAndLog = errorAndLog;
                }

                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "CheckDatabaseExists", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return isValid;
        }

        /// <summary>
        /// Returns a script that creates table VK_LEP_EXCH_AUDIT_RADAR only when no table of that
        /// name exists, so it can run repeatedly. An existing table is left as it is even if its
        /// columns differ from this list. No column has a key or a NOT NULL constraint.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_RADAR
        {
            get
            {
                string createSql = " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_RADAR') \r\n" +
                                "                                BEGIN   \r\n" +
                                "                                    CREATE TABLE VK_LEP_EXCH_AUDIT_RADAR ( \r\n" +
                                "                                            LDomain nvarchar(max), \r\n" +
                                "                                            LWho nvarchar(max), \r\n" +
                                "                                            _When datetime,\r\n" +
                                "                                            LWhere nvarchar(max),\r\n" +
                                "                                            LWhat nvarchar(max),\r\n" +
                                "                                            LCmdletName nvarchar(300),\r\n" +
                                "                                            LOperation nvarchar(300),        \r\n" +
                                "                                            LObjectClass nvarchar(300),  \r\n" +
                                "                                            LObjectPath nvarchar(max),   \r\n" +
                                "                                            LFrom nvarchar(max),\r\n" +
                                "                                            Criticality nvarchar(300),\r\n" +
                                "                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),\r\n" +
                                "                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),\r\n" +
                                "                                            Lint1 int,Lint2 int,\r\n" +
                                "                                            Lint3 int,Lint4 int,LIdentity nvarchar(max)) \r\n" +
                                "                                            END";

                return createSql;
            }
        }

        /// <summary>
        /// Same column list and same existence guard as the RADAR script, applied to the table
        /// VK_LEP_EXCH_AUDIT.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT
        {
            get
            {
                string createSql = " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT') \r\n" +
                                "                                BEGIN   \r\n" +
                                "                                    CREATE TABLE VK_LEP_EXCH_AUDIT ( \r\n" +
                                "                                            LDomain nvarchar(max), \r\n" +
                                "                                            LWho nvarchar(max), \r\n" +
                                "                                            _When datetime,\r\n" +
                                "                                            LWhere nvarchar(max),\r\n" +
                                "                                            LWhat nvarchar(max),\r\n" +
                                "                                            LCmdletName nvarchar(300),\r\n" +
                                "                                            LOperation nvarchar(300),        \r\n" +
                                "                                            LObjectClass nvarchar(300),  \r\n" +
                                "                                            LObjectPath nvarchar(max),   \r\n" +
                                "                                            LFrom nvarchar(max),\r\n" +
                                "                                            Criticality nvarchar(300),\r\n" +
                                "                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),\r\n" +
                                "                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),\r\n" +
                                "                                            Lint1 int,Lint2 int,\r\n" +
                                "                                            Lint3 int,Lint4 int,LIdentity nvarchar(max)) \r\n" +
                                "                                            END";

                return createSql;
            }
        }

        /// <summary>
        /// Unlike the two scripts above, this table has no datetime column and no who, where or
        /// what columns. It holds identity, object class and path, attribute and value columns,
        /// plus the same four spare text and four spare integer columns.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_OLD
        {
            get
            {
                string createSql = "IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_OLD') \r\n" +
                                "                                BEGIN   \r\n" +
                                "                                    CREATE TABLE VK_LEP_EXCH_AUDIT_OLD ( \r\n" +
                                "                                            LDomain nvarchar(max), \r\n" +
                                "                                            LIdentity nvarchar(max),\r\n" +
                                "                                            LObjectClass nvarchar(max),    \r\n" +
                                "                                            LObjectPath nvarchar(max),   \r\n" +
                                "                                            LAttribute nvarchar(max),\r\n" +
                                "                                            LValue nvarchar(max),\r\n" +
                                "                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),\r\n" +
                                "                                            Lint1 int,Lint2 int,Lint3 int,Lint4 int) \r\n" +
                                "                                            END";

                return createSql;
            }
        }

        /// <summary>
        /// Close to the VK_LEP_EXCH_AUDIT shape but without LCmdletName and Criticality. It adds
        /// AlertStatus and a status_alert column capped at 1024 characters, under the same
        /// create-only-if-missing guard.
        /// </summary>
        private string m_strCREATETABLE_VK_LEP_EXCH_AUDIT_THA
        {
            get
            {
                string createSql = " IF  NOT EXISTS (SELECT * FROM sys.tables WHERE name = N'VK_LEP_EXCH_AUDIT_THA') \r\n" +
                                "                                BEGIN   \r\n" +
                                "                                    CREATE TABLE VK_LEP_EXCH_AUDIT_THA ( \r\n" +
                                "                                            LDomain nvarchar(max), \r\n" +
                                "                                            LWho nvarchar(max), \r\n" +
                                "                                            _When datetime,\r\n" +
                                "                                            LWhere nvarchar(max),\r\n" +
                                "                                            LWhat nvarchar(max),\r\n" +
                                "                                            LOperation nvarchar(300),    \r\n" +
                                "                                            LObjectClass nvarchar(300),  \r\n" +
                                "                                            LObjectPath nvarchar(max),   \r\n" +
                                "                                            LFrom nvarchar(max),\r\n" +
                                "                                            Lnvar1 nvarchar(max),Lnvar2 nvarchar(max),\r\n" +
                                "                                            Lnvar3 nvarchar(max),Lnvar4 nvarchar(max),\r\n" +
                                "                                            Lint1 int,Lint2 int,\r\n" +
                                "                                            Lint3 int,Lint4 int,LIdentity nvarchar(max),AlertStatus nvarchar(max),status_alert nvarchar(1024)) \r\n" +
                                "                                            END";

                return createSql;
            }
        }

        /// <summary>
        /// Creates dbo.SPOA_sysazo_suite_DelDays_Dashboard only when no object of that name exists,
        /// then runs it with 31. The create goes through a dynamic EXEC because CREATE PROCEDURE
        /// must start its own batch and cannot sit directly inside IF. DATEDIFF(DAY, ...) counts
        /// midnight crossings, so with 31 a row is deleted once 32 or more date boundaries lie
        /// between its _When and now. Because of the existence guard, editing the procedure body
        /// here leaves an existing procedure unchanged; only the EXEC argument takes effect.
        /// </summary>
        private static string m_strSPOA_sysazo_suite_DelDays_Dashboard
        {
            get
            {
                string sp = "IF NOT EXISTS (Select * from sys.objects where Object_ID = OBJECT_ID('dbo.SPOA_sysazo_suite_DelDays_Dashboard'))\r\n" +
                            "                                BEGIN EXEC ('CREATE PROCEDURE dbo.SPOA_sysazo_suite_DelDays_Dashboard (@CleanDays INT)\r\n" +
                            "                                        AS BEGIN DELETE FROM SPOA_DASHBOARD WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END')\r\n" +
                            "                                END\r\n" +
                            "                        EXEC dbo.SPOA_sysazo_suite_DelDays_Dashboard @cleanDays = 31;";

                return sp;
            }
        }

        /// <summary>
        /// Same create-if-absent pattern as the dashboard procedure. It deletes SPOA_THA rows whose
        /// _When lies more than 30 calendar-day boundaries before now, and as with that procedure
        /// only the argument in the EXEC line changes on later runs.
        /// </summary>
        private static string m_strSPOA_sysazo_suite_DelDays_THA
        {
            get
            {
                string sp = "IF NOT EXISTS (Select * from sys.objects where object_id = OBJECT_ID('SPOA_sysazo_suite_DelDays_THA'))\r\n" +
                            "                                BEGIN EXEC ('CREATE PROCEDURE[dbo].[SPOA_sysazo_suite_DelDays_THA] (@CleanDays INT)\r\n" +
                            "                                        AS BEGIN DELETE FROM SPOA_THA WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END')\r\n" +
                            "                                END\r\n" +
                            "                        EXEC dbo.SPOA_sysazo_suite_DelDays_THA @CleanDays = 30;";

                return sp;
            }
        }

        /// <summary>
        /// Same pattern for O365_MAIN_Tha, the third table WriteXmlToSql fills, with a limit of 1.
        /// A row stamped at 23:00 yesterday, checked at 00:30 today, gives DATEDIFF 1 and is kept.
        /// A row from the day before gives 2 and is deleted, however few hours old it is.
        /// </summary>
        private static string m_strO365_sysazo_suite_DelDays_THA
        {
            get
            {
                string sp = "IF NOT EXISTS (Select * from sys.objects WHERE object_id = OBJECT_ID('dbo.O365_sysazo_suite_DelDays_THA'))\r\n" +
                            "                                BEGIN EXEC ('CREATE PROCEDURE dbo.O365_sysazo_suite_DelDays_THA (@CleanDays INT)\r\n" +
                            "                                        AS BEGIN DELETE FROM O365_MAIN_Tha WHERE DATEDIFF(DAY,_When,GETDATE()) > @CleanDays END')\r\n" +
                            "                                END\r\n" +
                            "                        EXEC dbo.O365_sysazo_suite_DelDays_THA @CleanDays = 1;";

                return sp;
            }
        }

        /// <summary>
        /// Expects an already open connection, which the public overload supplies. It runs the
        /// dashboard procedure and then the SPOA_THA procedure, and only after both succeed passes
        /// the current time for the domain to RegistryUtility.SetLastCleanUpTime. An exception in
        /// either command skips the time update. The catch logs through the static logger, which
        /// must already be set.
        /// </summary>
        private static void ExecuteCleanUpProcedures(SqlConnection sqlConn, String domainName)
        {
            try
            {
                // The SQL text both creates the procedure when absent and executes it, so one
                // ExecuteNonQuery does both. The dashboard procedure runs before the SPOA_THA one.
                using (SqlCommand createCmd = new SqlCommand(m_strSPOA_sysazo_suite_DelDays_Dashboard, sqlConn))
                {
                    createCmd.ExecuteNonQuery();
                    createCmd.Dispose();
                }

                // Runs only when the dashboard command did not throw, because an exception jumps
                // straight to the catch.
                using (SqlCommand createCmd = new SqlCommand(m_strSPOA_sysazo_suite_DelDays_THA, sqlConn))
                {
                    createCmd.ExecuteNonQuery();
                    createCmd.Dispose();
                }

                // The time is stored in the invariant format that GetSourceDomainInfo parses.
                string dTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);

                RegistryUtility.SetLastCleanUpTime(domainName, dTime, m_ErrorAndLog);
            }
            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProcedure", DateTime.Now, ex.Message, ex.StackTrace);
            }

            GC.Collect();
        }

        /// <summary>
        /// Same shape as ExecuteCleanUpProcedures, but runs only the O365_MAIN_Tha procedure before
        /// recording the cleanup time. The connection must already be open, and the static logger
        /// must be set for its catch to log.
        /// </summary>
        private static void ExecuteCleanUpProceduresPredefinedTHa(SqlConnection sqlConn, String domainName)
        {
            try
            {
                // A single create-and-execute batch. Rows of O365_MAIN_Tha older than one
                // calendar-day boundary are removed here.
                using (SqlCommand createCmd = new SqlCommand(m_strO365_sysazo_suite_DelDays_THA, sqlConn))
                {
                    createCmd.ExecuteNonQuery();
                    createCmd.Dispose();
                }

                // The recorded time is the moment after the delete finished, not when it started.
                string dTime = DateTime.Now.ToString(CultureInfo.InvariantCulture);

                RegistryUtility.SetLastCleanUpTime(domainName, dTime, m_ErrorAndLog);
            }
            catch (Exception ex)
            {
                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProceduresPredefinedTHa", DateTime.Now, ex.Message, ex.StackTrace);
            }

            GC.Collect();
        }

        /// <summary>
        /// Opens a connection of its own for the cleanup. A caller that already holds a connection,
        /// as WriteXmlToSql does, therefore ends up with a second one open at the same time.
        /// Failures to open are logged here. Failures inside the commands are logged by the private
        /// overload and never reach this catch.
        /// </summary>
        public static void ExecuteCleanUpProceduresPredefinedTHa(string connectionString, String domainName, ErrorAndLog errorAndLog)
        {
            try
            {
                // The using block closes the connection even when the private overload throws.
                using (SqlConnection sqlCon = new SqlConnection(connectionString))
                {
                    sqlCon.Open();

                    ExecuteCleanUpProceduresPredefinedTHa(sqlCon, domainName);

                    sqlCon.Close();
                }
            }
            catch (Exception ex)
            {
                // The logger argument is used only when the static logger is still empty, matching
                // CheckDatabaseExists.
                if (m_ErrorAndLog == null)
                {
                    m_ErrorAndLog = errorAndLog;
                }

                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProcedures(string, string)", DateTime.Now, ex.Message, ex.StackTrace);
            }

            GC.Collect();
        }

        /// <summary>
        /// Public entry point for the dashboard and SPOA_THA cleanup. It opens and closes its own
        /// connection and logs failures instead of throwing them, so callers get no signal that the
        /// cleanup did not run.
        /// </summary>
        public static void ExecuteCleanUpProcedures(string connectionString, String domainName, ErrorAndLog errorAndLog)
        {
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(connectionString))
                {
                    // The private overload expects an open connection, so Open must come first.
                    sqlCon.Open();

                    ExecuteCleanUpProcedures(sqlCon, domainName);

                    sqlCon.Close();
                }
            }
            catch (Exception ex)
            {
                // As in the other static entry points, the argument seeds the static logger only
                // when it is empty.
                if (m_ErrorAndLog == null)
                {
                    m_ErrorAndLog = errorAndLog;
                }

                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "ExecuteCleanUpProcedures(string, string)", DateTime.Now, ex.Message, ex.StackTrace);
            }

            GC.Collect();
        }

        /// <summary>
        /// Writes the record strings in auditData.AuditData into one file as a bracketed list and
        /// adds the file's path to SourceDomainInfo.BackupDumpFilePath. An empty batch writes
        /// nothing and adds no path. The text is written as UTF-16 (Encoding.Unicode) and replaces
        /// any file of that name. Calling again with the same base name therefore overwrites the
        /// file and appends the same path once more.
        /// </summary>
        public void AddDataToXMLFile(AuditFinishData auditData)
        {
            try
            {
                // A null AuditData list throws here, and the catch below logs it without writing a
                // file.
                if (auditData.AuditData.Count > 0)
                {
                    string strDumpContent = string.Empty;

                    // count is decremented before each test, so it reaches 0 exactly on the last
                    // item, the only one written without a trailing comma. For items a, b and c,
                    // count goes 2, 1, 0. That gives a, a comma and Common.JsonDivider; then b, a
                    // comma and the divider; then c and the divider alone. The brackets are added
                    // only when the file is written.
                    int count = auditData.AuditData.Count();

                    foreach (string str in auditData.AuditData)
                    {
                        count--;

                        if (count == 0)
                        {
                            strDumpContent += str + Common.JsonDivider;
                        }
                        else
                        {
                            strDumpContent += str + "," + Common.JsonDivider;
                        }
                    }

                    // The base name may already carry the extension in any letter case. '.dat' is
                    // appended only when it is missing, so Dump becomes Dump.dat while Dump.DAT
                    // stays as it is.
                    string strDumpFile = auditData.SourceDomainInfo.BackupDumpFileBaseName;

                    if (!strDumpFile.EndsWith(".dat", StringComparison.OrdinalIgnoreCase))
                    {
                        strDumpFile += ".dat";
                    }

                    // The opening bracket, the joined items and the closing bracket are written in
                    // one call, so a failure leaves no half-built list in memory to reuse.
                    System.IO.File.WriteAllText(strDumpFile, "[" + strDumpContent + "]", Encoding.Unicode);

                    // The path is recorded only after the write succeeded. A failed write adds
                    // nothing to the list.
                    auditData.SourceDomainInfo.BackupDumpFilePath.Add(strDumpFile);
                }
            }
            catch (Exception ex)
            {
                // Logs through the static logger, so the failure is reported through whichever
                // logger the latest constructor set.
                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "AddDataToXmlFile", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Maps one audit record to (friendly operation, criticality, detail text) and rewrites
        /// fields of the record in place. Criticality is "Low", "Medium" or "High". Any exception
        /// inside is logged, and whatever tuple was built so far is returned, possibly null.
        /// </summary>
        private Tuple<string, string, string> GetEventFriendlyNameAndCriticality(ref IAuditData auditDataRaw)
        {
            // auditData is the typed view used for Operation, ItemType and ModifiedProperties. It
            // stays null for any record type other than the four checked below, and its first use
            // then throws. The outer catch logs that, the method returns null, and WriteXmlToSql
            // skips the record.
            AuditData auditData = null;
            string strOperation;
            Tuple<string, string, string> tuple = null;

            try
            {
                // The checks use the runtime type. A record is matched by whichever of Azure AD,
                // OneDrive, Skype or Teams it is, and the later branches cast it again as they
                // need.
                if (auditDataRaw is AzureADAuditData)
                {
                    auditData = auditDataRaw as AzureADAuditData;
                }
                else if (auditDataRaw is OneDriveAuditData)
                {
                    auditData = auditDataRaw as OneDriveAuditData;
                }
                else if (auditDataRaw is SkypeAuditData)
                {
                    auditData = (auditDataRaw as SkypeAuditData);
                }
                else if (auditDataRaw is TeamsAuditData)
                {
                    auditData = (auditDataRaw as TeamsAuditData);
                }

                // The switch uses this original operation name, even though many branches later
                // overwrite the record's Operation with a friendlier text.
                strOperation = auditData.Operation;

                // The literal text '<null>' is replaced before any mapping, so it never reaches
                // the ClientIP column. WriteXmlToSql separately turns a null or empty ClientIP
                // into 'N/A'.
                if (auditDataRaw.ClientIP == "<null>")
                {
                    auditDataRaw.ClientIP = "N/A";
                }

                // Matching is exact and case-sensitive, which is why most Azure AD names are
                // listed twice, with and without a trailing period. A name listed nowhere goes to
                // the default branch, which builds a generic label. A branch that leaves tuple
                // null makes WriteXmlToSql drop the record.
                switch (strOperation)
                {
                    // Skype and Teams records never get past the first checks here. Their own
                    // mappers decide the whole result, including returning null to drop the
                    // record. Other records get a label built from the raw operation name, and a
                    // few labels then receive a constant item type or wording.
                    default:
                        {
                            // The return bypasses the final return below, so the default-branch
                            // adjustments and the catch of this method do not apply to a Skype
                            // result. An exception inside the mapper still reaches the catch of
                            // this method.
                            if (auditDataRaw is SkypeAuditData)
                            {
                                var result = GetSkypeForBusinessObjectAndOperation(ref auditDataRaw);
                                return result;
                            }
                            else if (auditDataRaw is TeamsAuditData)
                            {
                                var result = GetMSTeamsObjectAndOperation(ref auditDataRaw);
                                return result;
                            }

                            // For Azure AD records the item type comes from the
                            // extendedAuditEventCategory property when any extended properties
                            // exist, and otherwise from the record's own ItemType. Both sources
                            // pass through SplitCamelCase. The empty catch keeps the old item type
                            // when that property is missing: Find then returns null, reading Value
                            // throws, and the exception is swallowed.
                            if (auditDataRaw is AzureADAuditData)
                            {
                                AzureADAuditData objAuditData = (AzureADAuditData)auditDataRaw;

                                try
                                {
                                    if (objAuditData.ExtendedProperties.Count > 0)
                                    {
                                        auditDataRaw.ItemType = objAuditData.ExtendedProperties.Find(itm => itm.Name == "extendedAuditEventCategory").Value;
                                        auditDataRaw.ItemType = Common.SplitCamelCase(auditDataRaw.ItemType);
                                        auditData.ItemType = auditDataRaw.ItemType;
                                    }
                                    else
                                    {
                                        auditDataRaw.ItemType = objAuditData.ItemType;
                                        auditDataRaw.ItemType = Common.SplitCamelCase(auditDataRaw.ItemType);
                                        auditData.ItemType = auditDataRaw.ItemType;
                                    }
                                }
                                catch
                                { }
                            }

                            // The label is the raw operation name as returned by
                            // Common.SplitCamelCase, so the label checks below depend on the exact
                            // text that helper produces.
                            string strParsedOperation = Common.SplitCamelCase(strOperation);
                            // TrimEnd removes any trailing run of spaces and periods, so a value
                            // ending in '.' or '. ' compares equal to the bare forms tested below.
                            strParsedOperation = strParsedOperation.TrimEnd(" .".ToCharArray());

                            // Each matching check sets the item type shown in the report and, for
                            // some labels, changes the label itself. The checks are independent
                            // ifs, so more than one could apply, each overwriting the item type of
                            // the one before.
                            if (strParsedOperation == "Add registered owner to device")
                            {
                                auditDataRaw.ItemType = "User";
                                auditData.ItemType = "User";
                            }
                            // 'Add device' is reported with item type Service Principal. An empty
                            // ObjectId, or 'not available' compared without regard to case,
                            // becomes 'N/A'.
                            if (strParsedOperation == "Add device")
                            {
                                auditDataRaw.ItemType = "Service Principal";
                                auditData.ItemType = "Service Principal";
                                if (string.IsNullOrEmpty(auditDataRaw.ObjectId) || auditDataRaw.ObjectId.Equals("not available", StringComparison.OrdinalIgnoreCase))
                                {
                                    auditDataRaw.ObjectId = "N/A";
                                }
                            }
                            // The Permission Level labels are renamed from Added and Removed to
                            // Granted and Revoked. The record's stored Operation also gets a
                            // constant camel-case name to match.
                            if (strParsedOperation == "Permission Level " + "Added")
                            {
                                strParsedOperation = "Permission Level " + "Granted";
                                auditDataRaw.ItemType = "Permission Level";
                                auditData.Operation = "PermissionLevelGranted";
                            }
                            if (strParsedOperation == "Permission Level " + "Removed")
                            {
                                strParsedOperation = "Permission Level " + "Revoked";
                                auditDataRaw.ItemType = "Permission Level";
                                auditData.ItemType = "Permission Level";
                                auditData.Operation = "PermissionLevelRevoked";
                            }
                            // Assigning the same label keeps the text as it was; the visible
                            // effect is the Tenant item type.
                            if (strParsedOperation == "Search Query Performed")
                            {
                                strParsedOperation = "Search Query Performed";
                                auditDataRaw.ItemType = "Tenant";
                                auditData.ItemType = "Tenant";
                            }
                            //Add owner to policy.,Update policy.,Remove user.,Add owner to application.
                            if (strParsedOperation == "Add owner to policy." || strParsedOperation == "Add owner to policy" )
                            {
                                // These owner-related labels are normalised to the bare form and
                                // reported against item type User.
                                strParsedOperation = "Add owner to policy";
                                auditDataRaw.ItemType = "User";
                                auditData.ItemType = "User";
                            }
                            if (strParsedOperation == "Remove owner from policy." || strParsedOperation == "Remove owner from policy")
                            {
                                strParsedOperation = "Remove owner from policy";
                                auditDataRaw.ItemType = "User";
                                auditData.ItemType = "User";
                            }
                            if (strParsedOperation == "Add owner to service principal." || strParsedOperation == "Add owner to service principal")
                            {
                                strParsedOperation = "Add owner to service principal";
                                auditDataRaw.ItemType = "User";
                                auditData.ItemType = "User";
                            }
                            if (strParsedOperation == "Remove owner from service principal." || strParsedOperation == "Remove owner from service principal")
                            {
                                // Unlike the neighbouring owner labels, this one is turned into
                                // past tense, so the stored label reads 'Removed owner from
                                // service principal'.
                                strParsedOperation = "Removed owner from service principal";
                                auditDataRaw.ItemType = "User";
                                auditData.ItemType = "User";
                            }
                            // These two use a case-insensitive substring test rather than
                            // equality. Any label containing 'hard delete group' or 'hard delete
                            // application', in any case, collapses to the constant label.
                            if (strParsedOperation.ToLower().Contains("hard delete group"))
                            {
                                strParsedOperation = "Hard delete group";
                                auditDataRaw.ItemType = "Group";
                                auditData.ItemType = "Group";
                            }
                            // For the application case, an empty ObjectId or 'Not available' in
                            // any case is stored as 'N/A', as for 'Add device'.
                            if (strParsedOperation.ToLower().Contains("hard delete application"))
                            {
                                strParsedOperation = "Hard delete application";
                                auditDataRaw.ItemType = "Application";
                                auditData.ItemType = "Application";
                                if (string.IsNullOrEmpty(auditDataRaw.ObjectId)
                                    || auditDataRaw.ObjectId.Equals("Not available", StringComparison.OrdinalIgnoreCase))
                                {
                                    auditDataRaw.ObjectId = "N/A";
                                }
                            }
                            // 'Update external secrets' is also reported as a Service Principal
                            // item, with the same 'N/A' rule for its ObjectId.
                            if (strParsedOperation == "Update external secrets")
                            {
                                auditDataRaw.ItemType = "Service Principal";
                                auditData.ItemType = "Service Principal";
                                if (string.IsNullOrEmpty(auditDataRaw.ObjectId) || auditDataRaw.ObjectId.Equals("not available", StringComparison.OrdinalIgnoreCase))
                                {
                                    auditDataRaw.ObjectId = "N/A";
                                }
                            }
                            // Once ModifiedProperties is present, the detail text lists each
                            // property's change.
                            if (auditData.ModifiedProperties != null && auditData.ModifiedProperties.Length > 0)
                            {
                                var strMOdifiedProperties = string.Empty;

                                // Each property adds two lines. The first holds the quoted split
                                // name, 'Changed from' and the old value; the second holds 'To'
                                // and the new value. An empty value prints as N/A. With old value
                                // A and an empty new value, the text reads "A" with a line break,
                                // then To  "N/A". A null OldValue or NewValue makes ToString
                                // throw, and the method then returns null.
                                foreach (var mp in auditData.ModifiedProperties)
                                {
                                    strMOdifiedProperties += "\"" + Common.SplitCamelCase(mp.Name.ToString()) + "\" Changed from ";

                                    // A property Name that is null throws in the line above,
                                    // before this test is reached.
                                    if (string.IsNullOrEmpty(mp.OldValue.ToString()))
                                    {
                                        strMOdifiedProperties += "\"N/A\" " + System.Environment.NewLine
                                            + "To ";
                                    }
                                    else
                                    {
                                        strMOdifiedProperties += "\"" + mp.OldValue.ToString() + "\" " + System.Environment.NewLine
                                            + "To ";
                                    }
                                    if (string.IsNullOrEmpty(mp.NewValue.ToString()))
                                    {
                                        strMOdifiedProperties += " \"N/A\"" + System.Environment.NewLine;
                                    }
                                    else
                                    {
                                        strMOdifiedProperties += "\"" + mp.NewValue.ToString() + "\"" + System.Environment.NewLine;
                                    }
                                }
                                // Whenever properties changed, criticality is High and the detail
                                // is the ObjectId, ' : ' and the property lines. The
                                // WACTokenShared check below can still lower it.
                                tuple = new Tuple<string, string, string>(strParsedOperation, "High", auditDataRaw.ObjectId + " : " + strMOdifiedProperties);
                            }
                            else
                            {
                                if (auditDataRaw is OneDriveAuditData)
                                {
                                    if (string.IsNullOrEmpty(((OneDriveAuditData)auditDataRaw).SourceFileName.ToString()))
                                    {
                                        string strTempData = auditDataRaw.ObjectId + " : " + strParsedOperation;

                                        // Only a leading double slash is prefixed. A value that
                                        // already starts with a scheme, or with a single slash, is
                                        // left as it is.
                                        if (strTempData.StartsWith("//"))
                                        {
                                            strTempData="https:"+strTempData;
                                        }

                                        tuple = new Tuple<string, string, string>(strParsedOperation, "High", strTempData);
                                    }
                                    else
                                    {
                                        string strTempData = ((OneDriveAuditData)auditDataRaw).SourceFileName + " : " + strParsedOperation;

                                        if (strTempData.StartsWith("//"))
                                        {
                                            strTempData = "https:" + strTempData;
                                        }

                                        tuple = new Tuple<string, string, string>(strParsedOperation, "High", strTempData);
                                    }
                                }
                                else
                                {
                                    // Azure AD and any other record reaching this point get
                                    // ObjectId, ' : ' and the label as the detail, at High.
                                    string strTempData = auditDataRaw.ObjectId + " : " + strParsedOperation;

                                    tuple = new Tuple<string, string, string>(strParsedOperation, "High", strTempData);
                                }
                            }

                            // WACTokenShared is the only default-branch operation lowered to
                            // Medium. Label and detail from above are kept as they are, in a new
                            // tuple.
                            if (strOperation == "WACTokenShared")
                            {
                                tuple = new Tuple<string, string, string>(tuple.Item1, "Medium", tuple.Item3);
                            }

                            break;
                        }
                    // Reported as a failed login with the user as both actor and object. When
                    // extended properties exist, the text after the last semicolon of the first
                    // property's value is appended as the error, so a;b;Wrong password adds Wrong
                    // password. The record is read as Azure AD with 'as', so any other type gives
                    // null there and the mapping ends with null.
                    case "PasswordLogonInitialAuthUsingPassword":
                        {
                            auditDataRaw.Operation = "Login Attempt Failed";
                            var aadItemData = auditDataRaw as AzureADAuditData;
                            auditDataRaw.ObjectId = auditDataRaw.UserId;
                            auditDataRaw.ItemType = "User";
                            var reasonMsg = "Login Attempt Failed for user : \"" + auditDataRaw.UserId + "\"";

                            // A first property value with no semicolon is appended whole, since
                            // Split then returns one piece.
                            if (aadItemData.ExtendedProperties.Count > 0)
                            {
                                reasonMsg = reasonMsg + " with following error : " + Environment.NewLine;
                                reasonMsg = reasonMsg + aadItemData.ExtendedProperties.First().Value.Split(';').Last();
                            }

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", reasonMsg);

                            break;
                        }
                    // The item type comes from the OneDrive record itself. The direct cast throws
                    // for any other record type, which the method's catch turns into a null
                    // result. The detail reads 'Sharing Inheritance Broken for : ' followed by the
                    // item type and the quoted ObjectId.
                    case "SharingInheritanceBroken":
                        {
                            auditDataRaw.ItemType = ((OneDriveAuditData)auditDataRaw).ItemType;
                            auditDataRaw.Operation = "Sharing Inheritance Broken";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.Operation + " for : " + (auditDataRaw.ItemType) + " \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The stored Operation becomes a plain 'Deleted', so the Site item type is
                    // what tells this apart from other deletions in the stored data. The ObjectId
                    // is used as received.
                    case "SiteDeleted":
                        {
                            auditDataRaw.ItemType = "Site";
                            auditDataRaw.Operation = "Deleted";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.Operation + " for : " + (auditDataRaw.ItemType) + " \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Both spellings map to 'Updated' with item type Domain. The ObjectId is used
                    // as received, and no cast is made, so any record type is accepted.
                    case "Update domain":
                    case "Update domain.":
                        {
                            auditDataRaw.ItemType = "Domain";
                            auditDataRaw.Operation = "Updated";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.Operation + " for : " + (auditDataRaw.ItemType) + " \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The item type is forced to File whatever the record carried. The detail
                    // names the acting UserId and the previewed ObjectId.
                    case "FilePreviewed":
                        {
                            auditDataRaw.ItemType = "File";
                            auditDataRaw.Operation = "File Previewed";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " previewed file : \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Mirrors SharingInheritanceBroken, with the same cast rule and the same
                    // detail layout.
                    case "SharingInheritanceReset":
                        {
                            auditDataRaw.ItemType = ((OneDriveAuditData)auditDataRaw).ItemType;
                            auditDataRaw.Operation = "Sharing Inheritance Reset";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.Operation + " for : " + (auditDataRaw.ItemType) + " \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The folder name comes from SourceFileName. Concatenation prints a null as
                    // nothing, so a missing name reads 'deleted folder :  from second stage
                    // recycle bin'. The cast throws for non-OneDrive records.
                    case "FolderDeletedSecondStageRecycleBin":
                        {
                            auditDataRaw.Operation = "Folder Deleted Second Stage Recycle Bin";
                            auditDataRaw.ItemType = "Folder";
                            string strSourceFileName = ((OneDriveAuditData)auditDataRaw).SourceFileName;
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " deleted folder : " + strSourceFileName + " from second stage recycle bin");
                            break;
                        }
                    // Same as the second-stage case, with only the wording of the operation and
                    // the detail differing.
                    case "FolderDeletedFirstStageRecycleBin":
                        {
                            auditDataRaw.Operation = "Folder Deleted First Stage Recycle Bin";
                            auditDataRaw.ItemType = "Folder";
                            string strSourceFileName = ((OneDriveAuditData)auditDataRaw).SourceFileName;
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " deleted folder : " + strSourceFileName + " from first stage recycle bin");
                            break;
                        }
                    // The restored identity is searched among the targets by type in the order
                    // Name, UPN, then the first target of any type. It falls back to 'N/A' when
                    // the list is empty. ObjectId is left unchanged; only the detail shows the
                    // chosen value. A null Target list throws and ends the mapping with null.
                    case "Restore user":
                    case "Restore user.":
                        {
                            auditDataRaw.Operation = "Restored User";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "User";

                            // List.Find returns the first match or null, so when several Name
                            // entries exist the earliest one wins.
                            var userId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (userId == null)
                            {
                                userId = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);
                            }
                            if (azureADData.Target.Count > 0 && userId == null)
                            {
                                userId = azureADData.Target.First();
                            }
                            if (userId == null)
                            {
                                userId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strTargetValue = userId.ID;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " restored \"" + strTargetValue + "\"");
                            break;
                        }
                    // The role name comes from the extended property Role.DisplayName. If extended
                    // properties exist but none has that name, Find returns null, reading Value
                    // throws and the mapping ends with null. Without any extended properties the
                    // role stays 'N/A'.
                    case "Remove member from role":
                    case "Remove member from role.":
                        {
                            auditDataRaw.Operation = "Members Removed from Role";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            string role = "N/A";
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                role = azureADData.ExtendedProperties.Find(itm => itm.Name == "Role.DisplayName").Value;
                            }

                            var memberId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (memberId == null)
                            {
                                memberId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            // The member shown is the Name target, or the ObjectId when no Name
                            // target exists. This choice does not change ObjectId.
                            string strModifiedProperties = memberId.ID == "N/A" ? auditDataRaw.ObjectId : memberId.ID;

                            auditDataRaw.ItemType = "User";

                            // ObjectId is set to the role only when it was empty and a role was
                            // found, so a record that already had an ObjectId keeps it.
                            if (role != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = role;
                            }

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " removed \"" + strModifiedProperties + "\" from role \"" + role + "\"");
                            break;
                        }
                    // Here the group-name lookup is guarded, so a missing Group.DisplayName just
                    // leaves 'N/A' instead of ending the mapping. The member and group together
                    // make up the detail, at High.
                    case "Remove member from group":
                    case "Remove member from group.":
                        {
                            auditDataRaw.Operation = "Members Removed from Group";
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            auditDataRaw.ItemType = "User";

                            string grp = "N/A";

                            try
                            {
                                if (azureADData.ExtendedProperties.Count > 0)
                                {
                                    // The name loses brackets, '=>' and semicolons and is then
                                    // trimmed. Tracing [] => [Sales]; gives ] => Sales];, then  =>
                                    // Sales;, then   Sales;, then   Sales, and finally Sales.
                                    grp = azureADData.ExtendedProperties.Find(itm => itm.Name == "Group.DisplayName").Value.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();
                                }
                            }
                            catch
                            { }

                            // The member is looked up by UPN only and copied to ObjectId only when
                            // ObjectId was empty. The detail always shows ObjectId, so with
                            // neither present it prints an empty member.
                            var memberId = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);

                            if (memberId == null)
                            {
                                memberId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            if (memberId.ID != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = memberId.ID;
                            }

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", "Member \"" + auditDataRaw.ObjectId + "\" removed from group : \"" + grp + "\"");
                            break;
                        }
                    // Both spellings are reported as 'Hard Deleted User' against item type User.
                    case "Hard Delete user":
                    case "Hard Delete user.":
                        {
                            auditDataRaw.Operation = "Hard Deleted User";
                            auditDataRaw.ItemType = "User";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            // The deleted user is chosen by type in the order Name, UPN, first
                            // target, else 'N/A'. The Other-type target is looked up separately,
                            // because it supplies the prefix below.
                            var userId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            var userOtherId = azureADData.Target.Find(itm => itm.Type == IdentityType.Other);

                            if (userId == null)
                            {
                                userId = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);
                            }
                            if (azureADData.Target.Count > 0 && userId == null)
                            {
                                userId = azureADData.Target.First();
                            }

                            if (userId == null)
                            {
                                userId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strUserData = userId.ID;

                            // The Other-type id is reduced to a hex-like prefix by removing
                            // "User_" and dashes. That prefix is then removed from the displayed
                            // user value. Without an Other-type target the prefix is "N/A".
                            var strPrefix = userOtherId?.ID.Replace("User_", "").Replace("-", "") ?? "N/A";

                            // ObjectId is filled only when it was empty and an Other-type target
                            // exists; otherwise the detail shows ObjectId as received. With an
                            // Other ID of User_ab-12, the prefix is ab12, so a user value ab12Jane
                            // becomes Jane.
                            if (strPrefix != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = strUserData.Replace(strPrefix, "");
                            }

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " hard deleted user \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Both spellings become 'Added Device Configuration' on item type Tenant.
                    case "Add device configuration":
                    case "Add device configuration.":
                        {
                            auditDataRaw.Operation = "Added Device Configuration";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            try
                            {
                                // The actor is the Name entry in Actor. When none exists, Find
                                // returns null and reading ID throws; the catch then keeps an
                                // existing UserId, or sets 'N/A' when it is empty. A null Actor
                                // list is handled by the same catch.
                                auditDataRaw.UserId = azureADData.Actor.Find(itm => itm.Type == IdentityType.Name).ID;
                            }
                            catch
                            {
                                if (string.IsNullOrEmpty(auditDataRaw.UserId))
                                {
                                    auditDataRaw.UserId = "N/A";
                                }
                            }
                            auditDataRaw.ItemType = "Tenant";

                            // ObjectId is always replaced, by the Name target or by 'N/A', so a
                            // value the record already carried is lost when no Name target exists.
                            var memberId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (memberId == null)
                            {
                                memberId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = memberId.ID;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " added device configuration to \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The domain comes from the Name target and always overwrites ObjectId,
                    // falling back to 'N/A'. Item type is Tenant and the criticality High.
                    case "Verify domain":
                    case "Verify domain.":
                        {
                            auditDataRaw.Operation = "Verified Domain";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var domainId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (domainId == null)
                            {
                                domainId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = domainId.ID;
                            auditDataRaw.ItemType = "Tenant";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " verified domain \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // One of the few Azure AD mappings at Low criticality. ObjectId is used
                    // unchanged as the user, and the cast throws for non-Azure AD records.
                    case "Update StsRefreshTokenValidFrom Timestamp":
                    case "Update StsRefreshTokenValidFrom Timestamp.":
                        {
                            auditDataRaw.Operation = "Updated StsRefreshTokenValidFrom Timestamp";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "User";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Low", "Update \"StsRefreshTokenValidFrom\" Timestamp for user \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The policy name comes from the Name target and is always written to
                    // ObjectId. The stored operation is a plain 'Updated', so item type Policy is
                    // what identifies the event.
                    case "Update policy":
                    case "Update policy.":
                        {
                            auditDataRaw.Operation = "Updated";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var policyId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (policyId == null)
                            {
                                policyId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            // The name gets the same cleaning as group names: brackets, '=>' and
                            // semicolons removed, then trimmed. 'N/A' passes through unchanged.
                            auditDataRaw.ObjectId = policyId.ID.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();
                            auditDataRaw.ItemType = "Policy";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " updated policy \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Both the settings and plain company names map here, to item type Directory.
                    // The company from the Name target fills ObjectId only when it was empty.
                    case "Update company settings":
                    case "Update company":
                        {
                            auditDataRaw.Operation = "Updated Company Settings";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Directory";

                            var companyId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (companyId == null)
                            {
                                companyId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            // The comparison to 'N/A' keeps the placeholder out of ObjectId. An
                            // empty ObjectId then stays empty when no Name target exists.
                            if (companyId.ID != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = companyId.ID;
                            }

                            string strModifiedPropertiesChanges = auditDataRaw.UserId + " updated company \"" + auditDataRaw.ObjectId + "\"";

                            // Each extended property except 'Included Updated Properties' is
                            // listed on its own line, indented by three tabs, as name, ' : ',
                            // value.
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strModifiedPropertiesChanges = strModifiedPropertiesChanges + " with following details : " + Environment.NewLine;

                                foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                                {
                                    if (objExtendedProperty.Name != "Included Updated Properties")
                                    {
                                        strModifiedPropertiesChanges = strModifiedPropertiesChanges + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                    }
                                }
                            }
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", strModifiedPropertiesChanges);

                            break;
                        }
                    // The application from the Name target always replaces ObjectId, with 'N/A'
                    // when none exists.
                    case "Update application":
                    case "Update application.":
                        {
                            auditDataRaw.Operation = "Updated";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var appid = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (appid == null)
                            {
                                appid = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            auditDataRaw.ObjectId = appid.ID;
                            auditDataRaw.ItemType = "Application";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " updated application \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Reported against item type Group. The group always replaces ObjectId.
                    case "Start applying group based license to users":
                    case "Start applying group based license to users.":
                        {
                            auditDataRaw.Operation = "Start Applying Group Based License to Users";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            // Here the group is searched by UPN first, then by Name, then the
                            // first target. Most branches instead try Name first.
                            var groupOIPId = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);
                            if (groupOIPId == null)
                            {
                                groupOIPId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            }
                            if (azureADData.Target.Count > 0 && groupOIPId == null)
                            {
                                groupOIPId = azureADData.Target.First();
                            }
                            if (groupOIPId == null)
                            {
                                groupOIPId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = groupOIPId.ID;
                            auditDataRaw.ItemType = "Group";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " started applying group based license to users in group \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The Name target always replaces ObjectId. Item type is Tenant and the detail
                    // names actor and target.
                    case "Set rights management properties":
                    case "Set rights management properties.":
                        {
                            auditDataRaw.Operation = "Set Rights Management Properties";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var rmpId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (rmpId == null)
                            {
                                rmpId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = rmpId.ID;
                            auditDataRaw.ItemType = "Tenant";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " set rights management properties to \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The Name target always replaces ObjectId, and the group is reported with the
                    // actor in the detail.
                    case "Set group license":
                    case "Set group license.":
                        {
                            auditDataRaw.Operation = "Set Group License";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Group";

                            var groupId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (groupId == null)
                            {
                                groupId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = groupId.ID;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " set license to group \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Unlike most Azure AD branches, the detail names no actor, only the tenant
                    // object from the Name target.
                    case "Set directory feature on tenant":
                    case "Set directory feature on tenant.":
                        {
                            auditDataRaw.Operation = "Set Directory Feature on Tenant";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Tenant";

                            var policyId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (policyId == null)
                            {
                                policyId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = policyId.ID;

                            // The label comes from the typed auditData view rather than from
                            // auditDataRaw.
                            tuple = new Tuple<string, string, string>(auditData.Operation, "High", "Set directory feature on tenant \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Medium criticality, unlike the High used for adding or verifying a domain.
                    // The domain always replaces ObjectId.
                    case "Remove unverified domain":
                    case "Remove unverified domain.":
                        {
                            auditDataRaw.Operation = "Remove Unverified Domain";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Tenant";

                            var unDomainId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (unDomainId == null)
                            {
                                unDomainId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = unDomainId.ID;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Medium", auditDataRaw.UserId + " removed unverified domain \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The service principal from the Name target always replaces ObjectId, with
                    // 'N/A' when there is none.
                    case "Remove service principal credentials":
                    case "Remove service principal credentials.":
                        {
                            auditDataRaw.Operation = "Removed Service Principal Credentials";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Service Principal";

                            var serPrinId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (serPrinId == null)
                            {
                                serPrinId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = serPrinId.ID;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " removed credentials from a service principal \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Removing the service principal itself, unlike the credentials case above,
                    // fills ObjectId from the Name target only when it was empty.
                    case "Remove service principal":
                    case "Remove service principal.":
                        {
                            auditDataRaw.Operation = "Removed a Service Principal from Directory";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Service Principal";

                            var serPrinId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (serPrinId == null)
                            {
                                serPrinId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            // ObjectId stays empty when both it and the Name target are missing,
                            // so the detail then quotes an empty name.
                            if (serPrinId.ID != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = serPrinId.ID;
                            }

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " removed a service principal \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Item type is User because the removed owner is what the event describes. A
                    // missing Group.DisplayName while other extended properties exist throws, and
                    // the mapping ends with null.
                    case "Remove owner from group":
                    case "Remove owner from group.":
                        {
                            auditDataRaw.Operation = "Removed Owner from Group";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "User";

                            string groupdel = "N/A";
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                groupdel = azureADData.ExtendedProperties.Find(itm => itm.Name == "Group.DisplayName").Value.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();
                            }

                            // The owner is read from ObjectId before it may be replaced. The
                            // detail therefore keeps the original owner, while the stored ObjectId
                            // becomes the group name when it was empty.
                            string strOwner = auditDataRaw.ObjectId;

                            if (groupdel != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = groupdel;
                            }

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " removed owner \"" + strOwner + "\" from group \"" + groupdel + "\"");
                            break;
                        }
                    // Reported against item type Application. Any missing Application.DisplayName
                    // among non-empty extended properties throws and ends the mapping with null.
                    case "Remove owner from application":
                    case "Remove owner from application.":
                        {
                            auditDataRaw.Operation = "Removed Owner from Application";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Application";

                            var app = "N/A";
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                app = azureADData.ExtendedProperties.Find(itm => itm.Name == "Application.DisplayName").Value;
                            }

                            // The former ObjectId is kept as the removed owner. ObjectId is then
                            // always replaced by the application name, or by 'N/A' when there are
                            // no extended properties.
                            var strOwnerToRemove = auditDataRaw.ObjectId;
                            auditDataRaw.ObjectId = app;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " removed \"" + strOwnerToRemove + "\" as owner from application \"" + app + "\"");
                            break;
                        }
                    // Item type is Group. The target is chosen by Name, then first target, else
                    // 'N/A'.
                    case "Finish applying group based license to users":
                    case "Finish applying group based license to users.":
                        {
                            auditDataRaw.Operation = "Finished Applying Group Based License to Users";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Group";

                            // The actor comes from the Name entry in Actor with no guard, so a
                            // record lacking one throws and maps to null. The result overwrites
                            // the record's UserId.
                            auditDataRaw.UserId = azureADData.Actor.Find(itm => itm.Type == IdentityType.Name).ID;
                            var groupOIPId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (azureADData.Target.Count > 0 && groupOIPId == null)
                            {
                                groupOIPId = azureADData.Target.First();
                            }
                            if (groupOIPId == null)
                            {
                                groupOIPId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            // The chosen group is cleaned of brackets, '=>' and semicolons and
                            // trimmed before it replaces ObjectId.
                            auditDataRaw.ObjectId = groupOIPId.ID.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();

                            // The detail lowers the operation text, for example admin finished
                            // applying group based license to users to group "Sales".
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " " + auditDataRaw.Operation.ToLower() + " to group \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The application from the Name target fills ObjectId only when it was empty,
                    // and the item type is Service Principal.
                    case "Consent to application":
                    case "Consent to application.":
                        {
                            auditDataRaw.Operation = "Consent to Application";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var consentAppliactionId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (consentAppliactionId == null)
                            {
                                consentAppliactionId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            if (consentAppliactionId.ID != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = consentAppliactionId.ID;
                            }

                            auditDataRaw.ItemType = "Service Principal";

                            string strDetails = auditDataRaw.UserId + " consent to application \"" + auditDataRaw.ObjectId + "\"";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strDetails = strDetails + " with following details " + Environment.NewLine;

                                foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                                {
                                    // Each extended property value loses '[] => [[' and ']]', so
                                    // [] => [[Read]] is printed as Read. Unlike several other
                                    // branches, no property is excluded.
                                    strDetails = strDetails + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value.Replace("[] => [[", "").Replace("]]", "") + Environment.NewLine;
                                }
                            }
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", strDetails);

                            break;
                        }
                    // The detail is constant text. The company from the Name target only goes to
                    // ObjectId, which is always overwritten.
                    case "Set DirSyncEnabled flag":
                    case "Set DirSyncEnabled flag.":
                        {
                            auditDataRaw.Operation = "Set Dir Sync Enabled flag";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Company";

                            var compId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (compId == null)
                            {
                                compId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string dirsyncflag = compId.ID;
                            auditDataRaw.ObjectId = dirsyncflag;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", "Set dir sync enabled flag");
                            break;
                        }
                    // The domain from the Name target always replaces ObjectId and is repeated in
                    // the detail. Item type is Tenant.
                    case "Add verified domain":
                    case "Add verified domain.":
                        {
                            auditDataRaw.Operation = "Added Verified Domain";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Tenant";
                            var domainId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (domainId == null)
                            {
                                domainId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strvardomain = domainId.ID;

                            auditDataRaw.ObjectId = strvardomain;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " added varified domain \"" + strvardomain + "\"");
                            break;
                        }
                    // Mirrors the verified-domain branch, with only the wording differing.
                    case "Add unverified domain":
                    case "Add unverified domain.":
                        {
                            auditDataRaw.Operation = "Added Unverified Domain";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Tenant";

                            var domainId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (domainId == null)
                            {
                                domainId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strunvardomain = domainId.ID;
                            auditDataRaw.ObjectId = strunvardomain;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " added unvarified domain \"" + strunvardomain + "\"");
                            break;
                        }
                    // Reported as an OAuth2 grant on a Service Principal item.
                    case "Add OAuth2PermissionGrant":
                    case "Add OAuth2PermissionGrant.":
                        {
                            auditDataRaw.Operation = "Added OAuth2 Permission Grant";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var grant = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (grant == null)
                            {
                                grant = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            // Unlike the empty-only fills elsewhere, a Name target here replaces
                            // any existing ObjectId; without one, the ObjectId stays as received.
                            if (grant.ID != "N/A")
                            {
                                auditDataRaw.ObjectId = grant.ID;
                            }
                            auditDataRaw.ItemType = "Service Principal";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " added OAuth2 permission grant to \"" + auditDataRaw.ObjectId + "\"");

                            break;
                        }
                    // The service principal name from ServicePrincipal.DisplayName fills an empty
                    // ObjectId. The detail lists every extended property, each name followed by a
                    // colon and two spaces before its value.
                    case "Add app role assignment to group":
                    case "Add app role assignment to group.":
                        {
                            auditDataRaw.Operation = "Add app role assignment to group";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Service Principal";
                            string spName = "N/A";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                // With extended properties present but no
                                // ServicePrincipal.DisplayName among them, reading Value throws
                                // and the record maps to null.
                                spName = azureADData.ExtendedProperties.Find(itm => itm.Name == "ServicePrincipal.DisplayName").Value;
                            }

                            if (string.IsNullOrEmpty(auditDataRaw.ObjectId) && spName != "N/A")
                            {
                                auditDataRaw.ObjectId = spName;
                            }

                            string strDetails = "Added app role assignment to group";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strDetails = strDetails + " with following details : " + Environment.NewLine;

                                foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                                {
                                    strDetails = strDetails + "\t\t\t" + objExtendedProperty.Name + " :  " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            tuple = new Tuple<string, string, string>(azureADData.Operation, "High", strDetails);

                            break;
                        }
                    // Same layout as the group variant. Its Operation wording is past tense while
                    // the group variant keeps the present tense.
                    case "Add app role assignment to service principal":
                    case "Add app role assignment to service principal.":
                        {
                            auditDataRaw.Operation = "Added app role assignment to service principal";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.ItemType = "Service Principal";

                            string spName = "N/A";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                spName = azureADData.ExtendedProperties.Find(itm => itm.Name == "ServicePrincipal.DisplayName").Value;
                            }

                            if (spName != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = spName;
                            }

                            string strDetails = "Added app role assignment to service principal";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strDetails = strDetails + " with following details : " + Environment.NewLine;

                                foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                                {
                                    strDetails = strDetails + "\t\t\t" + objExtendedProperty.Name + " :  " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            tuple = new Tuple<string, string, string>(azureADData.Operation, "High", strDetails);

                            break;
                        }
                    // The role or app from the Name target fills ObjectId only when it was empty.
                    // Item type is User and the detail names only that object.
                    case "Remove app role assignment from user":
                    case "Remove app role assignment from user.":
                        {
                            auditDataRaw.Operation = "Removed App Role Assignment from User";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var roleId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (roleId == null)
                            {
                                roleId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            if (roleId.ID != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = roleId.ID;
                            }

                            auditDataRaw.ItemType = "User";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", "Removed app role assignment from user \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Reported against item type User with ObjectId as received. The cast throws
                    // for any non-Azure AD record with this name, which maps the record to null.
                    case "Enable Strong Authentication":
                    case "Enable Strong Authentication.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.Operation = "Enabled Strong Authentication";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " enabled strong authentication for user \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Same shape as the strong-authentication branch: a constant label, item type
                    // User, ObjectId as received.
                    case "Enable account":
                    case "Enable account.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.Operation = "Enabled Account";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " enabled account \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Mirrors 'Enable account', with the label and detail in the disabled form.
                    case "Disable account":
                    case "Disable account.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.Operation = "Disabled Account";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " disabled account \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The policy from the Name target always replaces ObjectId. The stored
                    // operation is a plain 'Deleted' with item type Policy.
                    case "Delete policy":
                    case "Delete policy.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.Operation = "Deleted";
                            auditDataRaw.ItemType = "Policy";

                            var polId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (polId == null)
                            {
                                polId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strDeletedPolicyId = polId.ID;

                            auditDataRaw.ObjectId = strDeletedPolicyId;

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " deleted policy \"" + strDeletedPolicyId + "\"");

                            break;
                        }
                    // No cast is made here, so this mapping works for any record type carrying
                    // this operation name. ObjectId is used as received.
                    case "Delete application password for user":
                    case "Delete application password for user.":
                        {
                            auditDataRaw.Operation = "Deleted Application Password for User";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", "Deleted application password for user \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The company name from the Name target, or 'N/A', becomes the ObjectId and is
                    // shown in the detail, on item type Tenant.
                    case "Create company":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var comp = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);

                            if (comp == null)
                            {
                                comp = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = comp.ID;
                            string strOperation1 = auditDataRaw.ObjectId;
                            auditDataRaw.Operation = "Created Company";
                            auditDataRaw.ItemType = "Tenant";
                            auditDataRaw.ObjectId = strOperation1;
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " created company \"" + strOperation1 + "\"");

                            break;
                        }
                    // Stored with operation 'Added' and item type Policy. The policy always
                    // replaces ObjectId, and the details skip 'Included Updated Properties'.
                    case "Add policy":
                    case "Add policy.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.Operation = "Added";
                            auditDataRaw.ItemType = "Policy";
                            var groupid = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);

                            if (groupid == null)
                            {
                                groupid = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strPolId = groupid.ID;

                            string strDetails = azureADData.UserId + " added policy \"" + strPolId + "\"";

                            auditDataRaw.ObjectId = strPolId;

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strDetails = strDetails + " with following details : " + Environment.NewLine;

                                foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                                {
                                    if (objExtendedProperty.Name != "Included Updated Properties")
                                    {
                                        strDetails = strDetails + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                    }
                                }
                            }
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", strDetails);

                            break;
                        }
                    // Reported on item type User. The application name comes from
                    // Application.DisplayName, and a missing one among other extended properties
                    // throws.
                    case "Add owner to application":
                    case "Add owner to application.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            auditDataRaw.Operation = "Added Owner to Application";
                            auditDataRaw.ItemType = "User";

                            string strApp = "N/A";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strApp = azureADData.ExtendedProperties.Find(itm => itm.Name == "Application.DisplayName").Value;
                            }
                            // The application fills ObjectId only when ObjectId was empty. In that
                            // case the detail shows the application name in both the owner and the
                            // application slot.
                            if (string.IsNullOrEmpty(auditDataRaw.ObjectId) && strApp != "N/A")
                            {
                                auditDataRaw.ObjectId = strApp;
                            }
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " added \"" + auditDataRaw.ObjectId + "\" as owner to application \"" + strApp + "\"");
                            break;
                        }
                    // The device configuration from the Name target always replaces ObjectId. The
                    // label and item type are written through the typed view.
                    case "Update device configuration":
                    case "Update device configuration.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var deviceid = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (deviceid == null)
                            {
                                deviceid = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = deviceid.ID;
                            azureADData.Operation = "Updated device configuration";
                            azureADData.ItemType = "Device Configuration";

                            // The actor is the Name entry in Actor, else the record's UserId, else
                            // 'N/A'; the result replaces UserId. Criticality is Medium, unlike the
                            // High of 'Add device configuration'.
                            var actorId = azureADData.Actor.Find(itm => itm.Type == IdentityType.Name);

                            if (actorId == null && !string.IsNullOrEmpty(azureADData.UserId))
                            {
                                actorId = new IdentityTypeValuePair { ID = azureADData.UserId, Type = IdentityType.Other };
                            }
                            else if (actorId == null)
                            {
                                actorId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            azureADData.UserId = actorId.ID;
                            tuple = new Tuple<string, string, string>(azureADData.Operation, "Medium", azureADData.UserId + " updated device configuration \"" + auditDataRaw.ObjectId + "\"");

                            break;
                        }
                    // The Name target fills an empty ObjectId, and the item type is Service
                    // Principal. The record's Operation is left untouched.
                    case "Add app role assignment grant to user":
                    case "Add app role assignment grant to user.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var roleId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (roleId == null)
                            {
                                roleId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strRole = roleId.ID;

                            if (string.IsNullOrEmpty(auditDataRaw.ObjectId) && strRole != "N/A")
                            {
                                auditDataRaw.ObjectId = strRole;
                            }

                            auditDataRaw.ItemType = "Service Principal";

                            string strDetails = "Add app role assignment grant to user";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strDetails = strDetails + " with following details : " + Environment.NewLine;

                                foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                                {
                                    strDetails = strDetails + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            // The label is constant text rather than the record's Operation, and
                            // every extended property is listed in the detail.
                            tuple = new Tuple<string, string, string>("Add app role assignment grant to user", "High", strDetails);
                            break;
                        }
                    // Stored with operation 'Added' and item type Application, at High.
                    case "Add application":
                    case "Add application.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var applicationId = "N/A";

                            try
                            {
                                // A missing Name target makes Find return null and ID throw; the
                                // empty catch keeps 'N/A'. ObjectId is then always replaced.
                                applicationId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name).ID;
                            }
                            catch
                            { }

                            auditDataRaw.ObjectId = applicationId;
                            auditDataRaw.ItemType = "Application";
                            auditDataRaw.Operation = "Added";

                            tuple = new Tuple<string, string, string>("Added", "High", azureADData.UserId + " added application : \"" + applicationId + "\"");

                            break;
                        }
                    // Mirrors 'Add application', with the stored operation and label 'Deleted'.
                    case "Delete application":
                    case "Delete application.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var applicationId = "N/A";

                            try
                            {
                                applicationId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name).ID;
                            }
                            catch
                            { }

                            auditDataRaw.ObjectId = applicationId;

                            auditDataRaw.ItemType = "Application";
                            auditDataRaw.Operation = "Deleted";

                            tuple = new Tuple<string, string, string>("Deleted", "High", azureADData.UserId + " deleted application : \"" + applicationId + "\"");

                            break;
                        }
                    // Reported at Low criticality with stored operation 'Created' and item type
                    // Group. The detail gives only the group name.
                    case "Add group":
                    case "Add group.":
                        {
                            string groupId = "N/A";
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            ExtendedProperty dn = null;

                            // The group name prefers the extended property DisplayName and falls
                            // back to the Name target. Either source is cleaned of brackets, '=>'
                            // and semicolons and trimmed.
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                dn = azureADData.ExtendedProperties.Find(itm => itm.Name == "DisplayName");
                            }
                            if (dn != null)
                            {
                                groupId = dn.Value;
                            }
                            else
                            {
                                var grpId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                                if (grpId == null)
                                {
                                    grpId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                                }

                                groupId = grpId.ID;
                            }

                            // Both sources go through the same cleaning, so a plain name such as
                            // Sales passes through unchanged.
                            groupId = groupId.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();

                            auditDataRaw.ObjectId = groupId;
                            auditDataRaw.ItemType = "Group";

                            var userPrin = azureADData.Actor.Find(itm => itm.Type == IdentityType.UPN);
                            if (userPrin == null)
                            {
                                userPrin = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            string userPrincipalName = userPrin.ID;

                            auditDataRaw.Operation = "Created";
                            tuple = new Tuple<string, string, string>("Created", "Low", "Group \"" + groupId + "\" : Created");

                            break;
                        }
                    // Reported as 'Members Added to Group' at Medium, with item type User.
                    // ObjectId is not changed by this branch.
                    case "Add member to group":
                    case "Add member to group.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            string grp = "N/A";
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                grp = azureADData.ExtendedProperties.Find(itm => itm.Name == "Group.DisplayName").Value;
                            }

                            // Member lookup tries Name, UPN and Other in turn, then the first
                            // target. This is the only branch that also tries the Other type
                            // before falling back.
                            var memberId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (memberId == null)
                            {
                                memberId = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);
                            }
                            if (memberId == null)
                            {
                                memberId = azureADData.Target.Find(itm => itm.Type == IdentityType.Other);
                            }
                            if (azureADData.Target.Count > 0 && memberId == null)
                            {
                                memberId = azureADData.Target.First();
                            }
                            if (memberId == null)
                            {
                                memberId = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            string memberOip = string.Empty;

                            // When no target was found, the record's ObjectId stands in for the
                            // member in the detail.
                            if (memberId.ID == "N/A")
                            {
                                memberOip = auditDataRaw.ObjectId;
                            }
                            else
                            {
                                memberOip = memberId.ID;
                            }
                            auditDataRaw.Operation = "Members Added to Group";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>("Members Added to Group", "Medium", "Member \"" + memberOip + "\" added to group : \"" + grp + "\"");

                            break;
                        }
                    // Reported as 'Members Added To Role' at High with item type User.
                    case "Add member to role":
                    case "Add member to role.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var role = "N/A";
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                role = azureADData.ExtendedProperties.Find(itm => itm.Name == "Role.DisplayName").Value;
                            }

                            // The member is searched by UPN, then Name, then first target. When
                            // none is found, the ObjectId is shown instead.
                            var memberUPN = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);
                            if (memberUPN == null)
                            {
                                memberUPN = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            }
                            if (azureADData.Target.Count > 0 && memberUPN == null)
                            {
                                memberUPN = azureADData.Target.First();
                            }
                            if (memberUPN == null)
                            {
                                memberUPN = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string memberOip = string.Empty;

                            if (memberUPN.ID == "N/A")
                            {
                                memberOip = auditDataRaw.ObjectId;
                            }
                            else
                            {
                                memberOip = memberUPN.ID;
                            }

                            // ObjectId becomes the role whenever one was found, replacing any
                            // value the record carried.
                            if (role != "N/A")
                            {
                                auditDataRaw.ObjectId = role;
                            }
                            auditDataRaw.Operation = "Members Added To Role";
                            auditDataRaw.ItemType = "User";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", "Member \"" + memberOip + "\" added to role : \"" + role + "\"");

                            break;
                        }
                    // Reported as 'Group Owner Added' at High with item type User. The group comes
                    // from Group.DisplayName, and ObjectId is not changed.
                    case "Add owner to group":
                    case "Add owner to group.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var wrp = "N/A";
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                wrp = azureADData.ExtendedProperties.Find(itm => itm.Name == "Group.DisplayName").Value;
                            }
                            var memberUPN = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);

                            if (memberUPN == null)
                            {
                                memberUPN = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            }
                            if (azureADData.Target.Count > 0 && memberUPN == null)
                            {
                                memberUPN = azureADData.Target.First();
                            }
                            if (memberUPN == null)
                            {
                                memberUPN = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            // The same UPN, Name, first-target order as the role branch picks the
                            // owner. ObjectId is the fallback when nothing was found.
                            string memberOip = string.Empty;
                            if (memberUPN.ID != "N/A")
                            {
                                memberOip = memberUPN.ID;
                            }
                            else
                            {
                                memberOip = auditDataRaw.ObjectId;
                            }

                            auditDataRaw.ItemType = "User";
                            auditDataRaw.Operation = "Group Owner Added";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", "Group owner \"" + memberOip + "\" added to group : \"" + wrp + "\"");

                            break;
                        }
                    // The role comes from TargetId.RoleWellKnownObjectName and always replaces
                    // ObjectId, as 'N/A' when there are no extended properties. Item type is Role.
                    case "Add role from template":
                    case "Add role from template.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            string role = "N/A";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                role = azureADData.ExtendedProperties.Find(itm => itm.Name == "TargetId.RoleWellKnownObjectName").Value;
                            }

                            auditDataRaw.ObjectId = role;
                            auditDataRaw.ItemType = "Role";
                            tuple = new Tuple<string, string, string>("Added Role from Template", "High", azureADData.UserId + " added role from template : " + role);

                            break;
                        }
                    // The added user is searched by UPN, then Name, then first target. The label
                    // is 'Added' at Medium and the item type User.
                    case "Add user":
                    case "Add user.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var usrPin = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);

                            if (usrPin == null)
                            {
                                usrPin = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            }
                            if (azureADData.Target.Count > 0 && usrPin == null)
                            {
                                usrPin = azureADData.Target.First();
                            }
                            if (usrPin == null)
                            {
                                usrPin = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            string userOIP = usrPin.ID;
                            // With no target found, a non-empty ObjectId is shown instead. If both
                            // are missing, the detail quotes 'N/A'.
                            if (userOIP == "N/A" && !string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                userOIP = auditDataRaw.ObjectId;
                            }
                            //User "UPN1" added with following details : Strong Authentication Phone Number AlternateMobilePhones Strong Authentication Methods Included Updated Properties
                            string strTempData = "User \"" + userOIP + "\" added";

                            // The 'with following details' header appears only when properties
                            // exist. The loop below does nothing on an empty list, and it skips
                            // 'Included Updated Properties'.
                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strTempData = strTempData + " with following details :" + Environment.NewLine;
                            }

                            foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                            {
                                if (objExtendedProperty.Name != "Included Updated Properties")
                                {
                                    strTempData = strTempData + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>("Added", "Medium", strTempData);

                            break;
                        }
                    // Reported as 'Added' at Medium with item type Service Principal. Extended
                    // properties other than 'Included Updated Properties' are listed.
                    case "Add service principal":
                    case "Add service principal.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            // The Name target replaces ObjectId. When it is missing, the catch
                            // keeps an existing ObjectId, or sets 'N/A' if it is empty.
                            try
                            {
                                auditDataRaw.ObjectId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name).ID;
                            }
                            catch
                            {
                                if (string.IsNullOrEmpty(auditDataRaw.ObjectId))
                                {
                                    auditDataRaw.ObjectId = "N/A";
                                }
                            }
                            auditDataRaw.Operation = "Added";
                            string strmodifiedPrData = auditDataRaw.UserId + " added service principal \"" + auditDataRaw.ObjectId + "\"";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strmodifiedPrData = strmodifiedPrData + " with following details : " + Environment.NewLine;
                            }
                            foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                            {
                                if (objExtendedProperty.Name != "Included Updated Properties")
                                {
                                    strmodifiedPrData = strmodifiedPrData + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            auditDataRaw.ItemType = "Service Principal";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Medium", strmodifiedPrData);

                            break;
                        }
                    // Reported as 'Updated' at High, with the same property listing as the added
                    // case.
                    case "Update service principal":
                    case "Update service principal.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            // The actor is chosen from Actor by Name, then UPN. With neither, an
                            // existing UserId is kept and an empty one becomes 'N/A'. The target
                            // follows the same guarded pattern as 'Add service principal'.
                            var userPrinId = azureADData.Actor.Find(itm => itm.Type == IdentityType.Name);
                            auditDataRaw.ItemType = "Service Principal";

                            if (userPrinId == null)
                            {
                                userPrinId = azureADData.Actor.Find(itm => itm.Type == IdentityType.UPN);
                            }
                            if (userPrinId != null)
                            {
                                auditDataRaw.UserId = userPrinId.ID;
                            }
                            else if (string.IsNullOrEmpty(auditDataRaw.UserId))
                            {
                                auditDataRaw.UserId = "N/A";
                            }

                            try
                            {
                                auditDataRaw.ObjectId = azureADData.Target.Find(itm => itm.Type == IdentityType.Name).ID;
                            }
                            catch
                            {
                                if (string.IsNullOrEmpty(auditDataRaw.ObjectId))
                                {
                                    auditDataRaw.ObjectId = "N/A";
                                }
                            }

                            auditDataRaw.Operation = "Updated";
                            string strmodifiedPrData = auditDataRaw.UserId + " updated service principal \"" + auditDataRaw.ObjectId + "\"";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strmodifiedPrData = strmodifiedPrData + " with following details : " + Environment.NewLine;
                            }
                            foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                            {
                                if (objExtendedProperty.Name != "Included Updated Properties")
                                {
                                    strmodifiedPrData = strmodifiedPrData + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            auditDataRaw.ItemType = "Service Principal";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", strmodifiedPrData);
                            break;
                        }
                    // The stored operation becomes 'Updated' through the typed view, at Medium
                    // with item type User. ObjectId is used as received, and the details skip
                    // 'Included Updated Properties'.
                    case "Update user":
                    case "Update user.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            auditData.Operation = "Updated";

                            string strModifiedPrData = azureADData.UserId + " updated user \"" + auditDataRaw.ObjectId + "\"";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strModifiedPrData = strModifiedPrData + " with following details : " + Environment.NewLine;
                            }
                            foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                            {
                                if (objExtendedProperty.Name != "Included Updated Properties")
                                {
                                    strModifiedPrData = strModifiedPrData + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                                }
                            }
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Medium", strModifiedPrData);
                            break;
                        }
                    // The affected user is the UPN target. A missing one makes Find return null
                    // and ID throw, and the empty catch keeps 'N/A'. ObjectId is left as received.
                    case "Change user license":
                    case "Change user license.":
                        {
                            auditDataRaw.Operation = "Changed User License";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var userid = "N/A";

                            try
                            {
                                userid = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN).ID;
                            }
                            catch
                            { }

                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditData.Operation, "High", azureADData.UserId + " changed user license for user : " + userid);
                            break;
                        }
                    // Same lookup and fallback as the license branch, with a password-change
                    // label.
                    case "Change user password":
                    case "Change user password.":
                        {
                            auditDataRaw.Operation = "Changed User Password";
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var userid = "N/A";

                            try
                            {
                                userid = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN).ID;
                            }
                            catch
                            { }

                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditData.Operation, "High", azureADData.UserId + " changed password for user : " + userid);
                            break;
                        }
                    // The user becomes the ObjectId, so the table's object column shows who logged
                    // in. Medium criticality.
                    case "UserLoggedIn":
                        {
                            auditDataRaw.Operation = "User Logged In";
                            auditDataRaw.ObjectId = auditDataRaw.UserId;
                            auditDataRaw.ItemType = "User";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Medium", auditDataRaw.ObjectId + " logged in");
                            break;
                        }
                    // Same shape as a successful login, but at High criticality.
                    case "UserLoginFailed":
                        {
                            auditDataRaw.Operation = "User Login Failed";
                            auditDataRaw.ObjectId = auditDataRaw.UserId;
                            auditDataRaw.ItemType = "User";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.ObjectId + " login failed");
                            break;
                        }
                    // The label is 'Removed', not the raw operation. The group from the Name
                    // target is cleaned of brackets, '=>' and semicolons and always replaces
                    // ObjectId.
                    case "Delete group":
                    case "Delete group.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var groupid = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (groupid == null)
                            {
                                groupid = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strGroup = groupid.ID.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();

                            auditDataRaw.ObjectId = strGroup;
                            auditDataRaw.ItemType = "Group";

                            tuple = new Tuple<string, string, string>("Removed", "High", auditDataRaw.UserId + " removed group : " + strGroup);

                            break;
                        }
                    // The user shown is the UPN target with the Other-type id, minus 'User_' and
                    // dashes, removed from it. ObjectId is not changed here. The detail uses the
                    // acting UserId and the resolved user value.
                    case "Delete user":
                    case "Delete user.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var userid = azureADData.Target.Find(itm => itm.Type == IdentityType.UPN);
                            if (userid == null)
                            {
                                userid = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strUserValue = userid.ID;

                            IdentityTypeValuePair strPrefix1 = azureADData.Target.Find(itm => itm.Type == IdentityType.Other);
                            if (strPrefix1 == null)
                            {
                                strPrefix1 = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            string strPrefix = string.Empty;

                            // The prefix is removed only when a UPN target exists. With a UPN of
                            // ab12Jane and an Other ID of User_ab-12, the shown value is Jane.
                            // When no Other target exists the removed text is 'N/A'.
                            if (strUserValue != "N/A")
                            {
                                strPrefix = strPrefix1.ID.Replace("User_", "").Replace("-", "");

                                strUserValue = strUserValue.Replace(strPrefix, "");
                            }

                            // Without a UPN target, a non-empty ObjectId is shown instead. If both
                            // are missing, the detail reads 'N/A'.
                            if (strUserValue == "N/A" && !string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                strUserValue = auditDataRaw.ObjectId;
                            }

                            auditDataRaw.ItemType = "User";

                            tuple = new Tuple<string, string, string>("Deleted", "High", auditDataRaw.UserId + " deleted user : " + strUserValue);
                            break;
                        }
                    // Reset is Medium, while a user's own password change is High. ObjectId is
                    // shown as received.
                    case "Reset user password":
                    case "Reset user password.":
                        {
                            auditDataRaw.Operation = "Reset Password";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Medium", auditDataRaw.UserId + " reset password for user \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The company from the Name target fills an empty ObjectId. The detail is the
                    // ObjectId, a colon and the label, on item type Directory.
                    case "Set Company Information":
                    case "Set Company Information.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var comp = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);
                            if (comp == null)
                            {
                                comp = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            if (comp.ID != "N/A" && string.IsNullOrEmpty(auditDataRaw.ObjectId))
                            {
                                auditDataRaw.ObjectId = comp.ID;
                            }

                            auditDataRaw.Operation = "Set Company Information";
                            auditDataRaw.ItemType = "Directory";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.ObjectId + " : " + auditDataRaw.Operation);

                            break;
                        }
                    // ObjectId is used as received, and the detail names the actor and the user
                    // whose manager changed.
                    case "Set user manager":
                    case "Set user manager.":
                        {
                            auditDataRaw.Operation = "Set User Manager";
                            auditDataRaw.ItemType = "User";
                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "High", auditDataRaw.UserId + " set user manager for \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // Medium criticality. The group from the Name target is cleaned and always
                    // replaces ObjectId.
                    case "Update group":
                    case "Update group.":
                        {
                            auditDataRaw.Operation = "Updated";

                            var azureADData = (AzureADAuditData)auditDataRaw;

                            var groupid = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);

                            if (groupid == null)
                            {
                                groupid = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = groupid.ID.Replace("[", "").Replace("]", "").Replace("=>", "").Replace(";", "").Trim();
                            auditDataRaw.ItemType = "Group";

                            tuple = new Tuple<string, string, string>(auditDataRaw.Operation, "Medium", auditDataRaw.UserId + " updated group \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // The role from the Name target always replaces ObjectId, on item type Role.
                    case "Update role":
                    case "Update role.":
                        {
                            var azureADData = (AzureADAuditData)auditDataRaw;
                            var role = azureADData.Target.Find(itm => itm.Type == IdentityType.Name);

                            if (role == null)
                            {
                                role = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }

                            auditDataRaw.ObjectId = role.ID;
                            // The actor shown is the UPN entry in Actor, not the record's UserId.
                            var actor = azureADData.Actor.Find(itm => itm.Type == IdentityType.UPN);

                            if (actor == null)
                            {
                                actor = new IdentityTypeValuePair { ID = "N/A", Type = IdentityType.Other };
                            }
                            var strTempData = "User \"" + actor.ID + "\" updated role for \"" + auditDataRaw.ObjectId + "\"";

                            if (azureADData.ExtendedProperties.Count > 0)
                            {
                                strTempData = strTempData + " with following details : " + Environment.NewLine;
                            }
                            // Every extended property is listed, including 'Included Updated
                            // Properties', which most other branches skip.
                            foreach (ExtendedProperty objExtendedProperty in azureADData.ExtendedProperties)
                            {
                                strTempData = strTempData + "\t\t\t" + objExtendedProperty.Name + " : " + objExtendedProperty.Value + Environment.NewLine;
                            }
                            auditDataRaw.ItemType = "Role";

                            tuple = new Tuple<string, string, string>("Updated Role", "High", strTempData);
                            break;
                        }
                    // For these tenant settings, each modified property prints its old and new
                    // value, with a null value printing as empty. The label is the split raw name,
                    // at Medium.
                    case "PreviewModeEnabledSet":
                    case "NewSubsiteInModernSetting":
                    case "SPListNextUXSettings":
                    case "ODBNextUXSettings":
                    case "GroupSettingChanged":
                    case "IRMEnabledSet":
                    case "AzureStreamingEnabledSet":
                    case "TeamSiteSyncButtonModeChanged":
                        {
                            string operationtemp = Common.SplitCamelCase(strOperation);
                            string tempData = operationtemp + Environment.NewLine;
                            // A null ModifiedProperties array throws in foreach, and the mapping
                            // then ends with null.
                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                tempData = tempData + "\"" + Common.SplitCamelCase(modifiedProperty.Name.ToString()) + "\" Changed from \"" + modifiedProperty.OldValue?.ToString() + "\" " + Environment.NewLine + "To \"" + modifiedProperty.NewValue?.ToString() + "\"" + Environment.NewLine;
                            }

                            // Trim removes the trailing line break left by the last property, and
                            // any spaces at either end.
                            tempData = tempData.Trim();

                            auditDataRaw.ItemType = "Tenant";

                            tuple = new Tuple<string, string, string>(operationtemp, "Medium", tempData);
                            break;
                        }
                    // Item type is File, and both the detail paths below are High.
                    case "FileCopied":
                        {
                            auditDataRaw.ItemType = "File";
                            // Only when the record lacks both SourceFileName and
                            // DestinationRelativeUrl are the URLs cut out of EventData, between
                            // the SourceFileUrl and TargetFileUrl tags. The 'as' casts give null
                            // for non-OneDrive records, which throws here.
                            if (string.IsNullOrEmpty((auditData as OneDriveAuditData).SourceFileName) && string.IsNullOrEmpty((auditData as OneDriveAuditData).DestinationRelativeUrl))
                            {
                                string sourcUrl = "";
                                string targetUrl = "";
                                string txt = ((OneDriveAuditData)auditData).EventData;
                                // IndexOf gives -1 for a missing tag, so the end check fails and
                                // the URL stays empty. For EventData
                                // <SourceFileUrl>/a/b.txt</SourceFileUrl>, the start is 15, the
                                // opening tag's length, and the end is 23; Substring(15, 8) yields
                                // /a/b.txt.
                                int sourceStart = txt.IndexOf("<SourceFileUrl>") + "<SourceFileUrl>".Length;
                                int sourceEnd = txt.IndexOf("</SourceFileUrl>");
                                if (sourceEnd >= 0 && sourceStart < sourceEnd)
                                {
                                    sourcUrl = txt.Substring(sourceStart, (sourceEnd - sourceStart));
                                }
                                // The target URL is parsed the same way and independently, so one
                                // URL may be found while the other stays empty.
                                int targetStart = txt.IndexOf("<TargetFileUrl>") + "<TargetFileUrl>".Length;
                                int targetEnd = txt.IndexOf("</TargetFileUrl>");
                                if (targetEnd >= 0 && targetStart < targetEnd)
                                {
                                    targetUrl = txt.Substring(targetStart, (targetEnd - targetStart));
                                }
                                // The source URL fills both the file-name slot and the 'Copied
                                // from' slot, since this path has no separate file name.
                                tuple = new Tuple<string, string, string>("Copied", "High", "File \"" + sourcUrl + "\" : Copied from \"" + sourcUrl + "\"" + Environment.NewLine + "\t\t\tTo \"" + targetUrl + "\"");
                            }
                            else
                            {
                                // Otherwise the record's own fields are used, and a null field
                                // prints as empty.
                                tuple = new Tuple<string, string, string>("Copied", "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Copied from \"" + ((OneDriveAuditData)auditData).SourceRelativeUrl + "\"" + Environment.NewLine + "\t\t\tTo \"" + ((OneDriveAuditData)auditData).DestinationRelativeUrl + "\"");
                            }
                            break;
                        }
                    // Constant label 'Deleted' at High. The cast throws for non-OneDrive records,
                    // and the detail quotes SourceFileName.
                    case "FileDeleted":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Deleted", "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Deleted");
                            break;
                        }
                    // The label is the split raw operation name rather than constant text. The
                    // detail says Deleted From Recycle Bin.
                    case "FileDeletedFirstStageRecycleBin":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>(Common.SplitCamelCase(strOperation), "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Deleted From Recycle Bin");
                            break;
                        }
                    // Same as the first-stage case, with second-stage wording.
                    case "FileDeletedSecondStageRecycleBin":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>(Common.SplitCamelCase(strOperation), "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Deleted From Second-Stage Recycle Bin");
                            break;
                        }
                    // Downloads are High, unlike the Low of the plain access operations below.
                    case "FileDownloaded":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Downloaded", "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Downloaded");
                            break;
                        }
                    // Four read-type operations share the label 'Accessed' at Low criticality.
                    case "FileAccessed":
                    case "FileAccessedExtended":
                    case "FileFetched":
                    case "FileViewed":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Accessed", "Low", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Accessed");
                            break;
                        }
                    // Folder modifications are Medium, like file modifications.
                    case "FolderModified":
                        {
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Modified", "Medium", "Folder \"" + (((OneDriveAuditData)auditData).SourceFileName) + "\" : Modified");
                            break;
                        }
                    // Both the plain and extended file-modified events map to the same Medium
                    // label.
                    case "FileModified":
                    case "FileModifiedExtended":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Modified", "Medium", "File \"" + (((OneDriveAuditData)auditData).SourceFileName) + "\" : Modified");
                            break;
                        }
                    // Folder creation is Low, like group creation.
                    case "FolderCreated":
                        {
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Created", "Low", "Folder \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Created");
                            break;
                        }
                    // Folder deletion shares the 'Deleted' label and High criticality with file
                    // deletion.
                    case "FolderDeleted":
                        {
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Deleted", "High", "Folder \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Deleted");
                            break;
                        }
                    // Reported as 'Moved' at High with item type File.
                    case "FileMoved":
                        {
                            auditDataRaw.ItemType = "File";
                            // Uses the same EventData fallback as FileCopied, with the same -1
                            // guards, when both the file name and the destination are empty.
                            if (string.IsNullOrEmpty((auditData as OneDriveAuditData).SourceFileName) && string.IsNullOrEmpty((auditData as OneDriveAuditData).DestinationRelativeUrl))
                            {
                                string sourcUrl = "";
                                string targetUrl = "";
                                string txt = ((OneDriveAuditData)auditData).EventData;
                                int sourceStart = txt.IndexOf("<SourceFileUrl>") + "<SourceFileUrl>".Length;
                                int sourceEnd = txt.IndexOf("</SourceFileUrl>");
                                if (sourceEnd >= 0 && sourceStart < sourceEnd)
                                {
                                    sourcUrl = txt.Substring(sourceStart, (sourceEnd - sourceStart));
                                }
                                int targetStart = txt.IndexOf("<TargetFileUrl>") + "<TargetFileUrl>".Length;
                                int targetEnd = txt.IndexOf("</TargetFileUrl>");
                                if (targetEnd >= 0 && targetStart < targetEnd)
                                {
                                    targetUrl = txt.Substring(targetStart, (targetEnd - targetStart));
                                }
                                // As for copies, the parsed source URL fills both the file and the
                                // 'Moved From' slot.
                                tuple = new Tuple<string, string, string>("Moved", "High", "File \"" + sourcUrl + "\" : Moved From \"" + sourcUrl + "\"" + Environment.NewLine + "\t\t\tTo \"" + targetUrl + "\"");
                            }
                            else
                            {
                                tuple = new Tuple<string, string, string>("Moved", "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Moved From \"" + ((OneDriveAuditData)auditData).SourceRelativeUrl + "\"" + Environment.NewLine + "\t\t\tTo \"" + ((OneDriveAuditData)auditData).DestinationRelativeUrl + "\"");
                            }

                            break;
                        }
                    // The detail shows the old and new names from SourceFileName and
                    // DestinationFileName.
                    case "FolderRenamed":
                        {
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Renamed", "High", "Folder \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Renamed to \"" + ((OneDriveAuditData)auditData).DestinationFileName + "\"");
                            break;
                        }
                    // Reported as 'Moved' at High with item type Folder.
                    case "FolderMoved":
                        {
                            // The source folder is cut back to the part before its last '/'. With
                            // SourceFileName Docs/Old/Proj, the folder becomes Docs/Old. A null
                            // SourceFileName throws and the record maps to null.
                            string sourceFolder = ((OneDriveAuditData)auditData).SourceFileName;
                            if (sourceFolder.Contains("/"))
                            {
                                sourceFolder = sourceFolder.Substring(0, sourceFolder.LastIndexOf("/")).TrimEnd('/');
                            }
                            // The destination loses its last segment when it ends with that source
                            // folder. Archive/Docs/Old becomes Archive/Docs. A null destination
                            // throws.
                            string destinationPath = ((OneDriveAuditData)auditData).DestinationRelativeUrl;
                            if (destinationPath.EndsWith(sourceFolder) && destinationPath.Contains("/"))
                            {
                                destinationPath = destinationPath.Substring(0, destinationPath.LastIndexOf("/"));
                                destinationPath = destinationPath.TrimEnd('/');
                            }

                            // The ObjectId fills the 'Moved From' slot, unlike file moves, which
                            // use SourceRelativeUrl.
                            string msg = "Folder \"" + sourceFolder + "\" : Moved From \"" + auditData.ObjectId + "\"" + Environment.NewLine + "\t\t\tTo \"" + destinationPath + "\"";
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Moved", "High", msg);
                            break;
                        }
                    // Folder copies always use the record's fields, with no EventData fallback.
                    case "FolderCopied":
                        {
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Copied", "High", "Folder \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Copied From \"" + ((OneDriveAuditData)auditData).SourceRelativeUrl + "\"" + Environment.NewLine + "\t\t\tTo \"" + ((OneDriveAuditData)auditData).DestinationRelativeUrl + "\"");
                            break;
                        }
                    case "FileRenamed":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Renamed", "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Renamed to \"" + ((OneDriveAuditData)auditData).DestinationFileName + "\"");
                            break;
                        }
                    // Folder restores are Medium.
                    case "FolderRestored":
                        {
                            auditDataRaw.ItemType = "Folder";
                            tuple = new Tuple<string, string, string>("Restored", "Medium", "Folder \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Restored");
                            break;
                        }
                    // The detail starts with the record's own ItemType rather than the word File,
                    // while the stored item type is forced to File.
                    case "FileRestored":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Restored", "Medium", ((OneDriveAuditData)auditData).ItemType + " \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Restored");
                            break;
                        }
                    // Uploads are High.
                    case "FileUploaded":
                        {
                            auditDataRaw.ItemType = "File";
                            tuple = new Tuple<string, string, string>("Uploaded", "High", "File \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" : Uploaded");
                            break;
                        }
                    // The item type comes from the record. The detail names the ObjectId and the
                    // user or group whose access was revoked.
                    case "SharingRevoked":
                        {
                            auditDataRaw.ItemType = ((OneDriveAuditData)auditData).ItemType;
                            tuple = new Tuple<string, string, string>("Permissions Revoked", "High", ((OneDriveAuditData)auditData).ObjectId + " : Permissions Revoked for \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\"");
                            break;
                        }
                    // Reported as 'Permissions Granted' at High, using the record's own item type.
                    case "SharingSet":
                        {
                            auditDataRaw.ItemType = ((OneDriveAuditData)auditData).ItemType;
                            // EventData is split on '>' and the second piece on '</'. For
                            // <A>Edit</A><B>x</B> this gives Edit and A: Temp[0] is the first
                            // element's text and Temp[1] its tag name. EventData without a '>'
                            // leaves no second piece, indexing throws, and the mapping ends with
                            // null.
                            string strMessageData = ((OneDriveAuditData)auditData).EventData.Split('>')[1];

                            // Regex.Split is used with the two-character separator '</'.
                            string[] Temp = Regex.Split(strMessageData, "</");

                            // Sharing events whose value is "Added to group" leave tuple null, so
                            // they are not stored. Group membership is reported by AddedToGroup
                            // instead.
                            if (Temp[0] != "Added to group")
                                tuple = new Tuple<string, string, string>("Permissions Granted", "High", ((OneDriveAuditData)auditData).ObjectId + " : " + Temp[1] + " to " + ((OneDriveAuditData)auditData).TargetUserOrGroupName + " : \"" + Temp[0] + "\"");

                            break;
                        }
                    // Each changed property is listed with its old and new value, null values
                    // printing as empty. The final Trim drops the trailing line break.
                    case "SharingPolicyChanged":
                        {
                            string strMOdifiedProperties = "Sharing Policy Changed" + System.Environment.NewLine;

                            foreach (var modifiedProperty in auditData.ModifiedProperties)
                            {
                                strMOdifiedProperties = strMOdifiedProperties + "\"" + Common.SplitCamelCase(modifiedProperty.Name.ToString()) + "\" Changed from \"" + modifiedProperty.OldValue?.ToString() + "\"" + Environment.NewLine + "To \"" + modifiedProperty.NewValue?.ToString() + "\"" + Environment.NewLine;
                            }

                            strMOdifiedProperties = strMOdifiedProperties.Trim();
                            auditDataRaw.ItemType = ((OneDriveAuditData)auditDataRaw).ItemType;
                            tuple = new Tuple<string, string, string>("Sharing Policy Changed", "High", strMOdifiedProperties);

                            break;
                        }
                    // The permission is the text of the first element in EventData, cut at the
                    // next '<'. <Rights>View</Rights> gives View.
                    case "AnonymousLinkCreated":
                        {
                            // Without a '<' after that point, IndexOf returns -1 and Substring
                            // throws, so the record maps to null.
                            string strLinkRights = ((OneDriveAuditData)auditData).EventData.Split('>')[1];

                            auditDataRaw.ItemType = "Link";
                            // The detail names the linked ObjectId and the permission in quotes.
                            tuple = new Tuple<string, string, string>("Anonymous Link Created", "High", "Anonymous Link to " + ((OneDriveAuditData)auditData).ObjectId + " created with permission \"" + strLinkRights.Substring(0, strLinkRights.IndexOf('<')) + "\"");
                            break;
                        }
                    // No EventData is parsed here, so only the ObjectId appears in the detail.
                    case "AnonymousLinkUsed":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Anonymous Link Used", "High", "Anonymous Link to " + ((OneDriveAuditData)auditData).ObjectId + " used");
                            break;
                        }
                    // Parses the permission exactly as AnonymousLinkCreated does, with the same
                    // failure on a missing '<'.
                    case "AnonymousLinkRemoved":
                        {
                            string AnonyLinkRights = ((OneDriveAuditData)auditData).EventData.Split('>')[1];

                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Anonymous Link Removed", "High", "Anonymous Link to " + ((OneDriveAuditData)auditData).ObjectId + " removed with permission \"" + AnonyLinkRights.Substring(0, AnonyLinkRights.IndexOf('<')) + "\"");
                            break;
                        }
                    // These link events carry no detail. WriteXmlToSql then stores the label
                    // itself as the detail text, because it falls back to Item1 when Item3 is
                    // empty.
                    case "AccessInvitationCreated":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Access Invitation Created", "High", "");
                            break;
                        }
                    case "AccessInvitationAccepted":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Access Invitation Accepted", "High", "");
                            break;
                        }
                    case "AccessInvitationRevoked":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Access Invitation Revoked", "High", "");
                            break;
                        }
                    // Shared-link events reuse the anonymous-link labels, so the label alone does
                    // not tell the two link kinds apart. The raw operation still reaches the
                    // Operation column of the details table.
                    case "SharedLinkCreated":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Anonymous Link Created", "High", "");
                            break;
                        }
                    case "SharedLinkRemoved":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Anonymous Link Removed", "High", "");
                            break;
                        }
                    case "SharedLinkDisabled":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Anonymous Link Disabled", "High", "");
                            break;
                        }
                    // Two operations share the label 'Anonymous Link Updated' with an empty
                    // detail.
                    case "AnonymousLinkUpdated":
                    case "AccessInvitationUpdated":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Anonymous Link Updated", "High", "");
                            break;
                        }
                    // Company links are Medium, unlike anonymous links. The permission is parsed
                    // as for anonymous links.
                    case "CompanyLinkCreated":
                        {
                            auditDataRaw.ItemType = "Link";

                            string strCreatedCompanyLinkRights = ((OneDriveAuditData)auditData).EventData.Split('>')[1];

                            tuple = new Tuple<string, string, string>("Company Link Created", "Medium", "Company Link to " + ((OneDriveAuditData)auditData).ObjectId + " created with permission \"" + strCreatedCompanyLinkRights.Substring(0, strCreatedCompanyLinkRights.IndexOf('<')) + "\"");
                            break;
                        }
                    // Medium, with only the ObjectId in the detail.
                    case "CompanyLinkUsed":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Company Link Used", "Medium", "Company Link to " + ((OneDriveAuditData)auditData).ObjectId + " used");
                            break;
                        }
                    // Same parsing and failure rule as CompanyLinkCreated.
                    case "CompanyLinkRemoved":
                        {
                            auditDataRaw.ItemType = "Link";

                            string strRemovedCompanyLinkRights = ((OneDriveAuditData)auditData).EventData.Split('>')[1];

                            tuple = new Tuple<string, string, string>("Company Link Removed", "Medium", "Company Link to " + ((OneDriveAuditData)auditData).ObjectId + " removed with permission \"" + strRemovedCompanyLinkRights.Substring(0, strRemovedCompanyLinkRights.IndexOf('<')) + "\"");
                            break;
                        }
                    // The label reads as an access request even though the raw name is an
                    // invitation, and the detail is empty.
                    case "SharingInvitationAccepted":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Access Request Accepted", "High", "");
                            break;
                        }
                    // A OneDrive item type of Web is reported as Site Collection; any other item
                    // type passes through unchanged.
                    case "AccessRequestCreated":
                        {
                            string strType = ((OneDriveAuditData)auditData).ItemType;

                            if (((OneDriveAuditData)auditData).ItemType == "Web")
                            {
                                strType = "Site Collection";
                            }

                            auditDataRaw.ItemType = strType;

                            tuple = new Tuple<string, string, string>("Access Request Created", "Low", "Access request for \"" + auditData.ObjectId + "\" created by \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\"");
                            break;
                        }
                    // Reported as an expired access request at Low. The detail names the object
                    // and the target user or group.
                    case "AccessInvitationExpired":
                        {
                            auditDataRaw.ItemType = "Link";
                            string strOperationExpired = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Access Request Expired", "Low", "Access request on \"" + auditData.ObjectId + "\" expired for \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\"");
                            break;
                        }
                    // Both rejected and approved requests are Low, and their details name the
                    // target and the acting UserId.
                    case "AccessRequestRejected":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Access Request Rejected", "Low", "Access request on \"" + auditData.ObjectId + "\" rejected for \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\" by \"" + auditData.UserId + "\"");
                            break;
                        }
                    case "AccessRequestApproved":
                        {
                            auditDataRaw.ItemType = "Link";
                            tuple = new Tuple<string, string, string>("Access Request Approved", "Low", "Access request on \"" + auditData.ObjectId + "\" approved for \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\" by \"" + auditData.UserId + "\"");
                            break;
                        }
                    // The sync-client operations use a constant label and keep the split raw name
                    // as the detail, all at High.
                    case "ManagedSyncClientAllowed":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Allowed Computer To Sync Files", "High", strOperationName);
                            break;
                        }
                    // Only this sync-client case also resets ObjectId to 'N/A'.
                    case "UnmanagedSyncClientBlocked":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            auditDataRaw.ObjectId = "N/A";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Blocked Computer To Sync Files", "High", strOperationName);
                            break;
                        }
                    case "FileSyncDownloadedFull":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Downloaded Files To Computer", "High", strOperationName);
                            break;
                        }
                    case "SyncGetChanges":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Downloaded File Changes To Computer", "High", strOperationName);
                            break;
                        }
                    case "FileSyncUploadedFull":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Uploaded Files To Document Library", "High", strOperationName);
                            break;
                        }
                    case "FileSyncDownloadedPartial":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Downloaded Files To Computer Partially", "High", strOperationName);
                            break;
                        }
                    case "FileSyncUploadedPartial":
                        {
                            auditDataRaw.ItemType = "Sync Client";
                            string strOperationName = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>("Uploaded Files To Document Library Partially", "High", strOperationName);
                            break;
                        }
                    case "GroupAdded":
                        {
                            auditDataRaw.ItemType = "Group";
                            // The group name is taken from the third modified property's new
                            // value, so fewer than three properties throws and the event is dropped.
                            tuple = new Tuple<string, string, string>("Group Created", "Low", "Group \"" + auditData.ModifiedProperties[2]?.NewValue + "\" : Created");
                            break;
                        }
                    case "GroupRemoved":
                        {
                            auditDataRaw.ItemType = "Group";
                            tuple = new Tuple<string, string, string>("Group Removed", "High", "Group \"" + auditData.ModifiedProperties[2]?.NewValue + "\" : Removed");
                            break;
                        }
                    case "GroupUpdated":
                        {
                            auditDataRaw.ItemType = "Group";
                            tuple = new Tuple<string, string, string>("Group Updated", "Medium", "Group \"" + auditData.ModifiedProperties[2]?.NewValue + "\" : Updated");
                            break;
                        }
                    // The detail names the site collection ObjectId and the added admin from
                    // TargetUserOrGroupName.
                    case "SiteCollectionAdminAdded":
                        {
                            auditDataRaw.ItemType = "Site Collection";
                            tuple = new Tuple<string, string, string>("Admin Added", "High", "Admin to site collection \"" + ((OneDriveAuditData)auditData).ObjectId + "\" added : \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\"");
                            break;
                        }
                    // Site collection creation is Low, and no OneDrive cast is needed.
                    case "SiteCollectionCreated":
                        {
                            auditDataRaw.ItemType = "Site Collection";
                            tuple = new Tuple<string, string, string>("Created", "Low", "Site Collection \"" + auditData.ObjectId + "\" Created");
                            break;
                        }
                    // Mirrors the admin-added case at High.
                    case "SiteCollectionAdminRemoved":
                        {
                            auditDataRaw.ItemType = "Site Collection";
                            tuple = new Tuple<string, string, string>("Admin Removed", "High", "Admin to site collection \"" + ((OneDriveAuditData)auditData).ObjectId + "\" removed : \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\"");
                            break;
                        }
                    // Reported as 'Members Added to Group' at Medium with item type Group. The
                    // target user or group becomes the ObjectId, while RemovedFromGroup below
                    // stores the group instead.
                    case "AddedToGroup":
                    case "UserAddedToGroup":
                        {
                            // Same EventData parsing as SharingSet: Temp[0] is the group name and
                            // Temp[1] the tag name, lowered for the detail.
                            string strMessageData = ((OneDriveAuditData)auditData).EventData.Split('>')[1];
                            string[] Temp = Regex.Split(strMessageData, "</");
                            string strOperationType = ((OneDriveAuditData)auditData).TargetUserOrGroupName;

                            auditDataRaw.Operation = "Members Added to Group";
                            auditDataRaw.ObjectId = strOperationType;
                            auditDataRaw.ItemType = "Group";
                            tuple = new Tuple<string, string, string>("Members Added to Group", "Medium", Common.SplitCamelCase(((OneDriveAuditData)auditData).TargetUserOrGroupType) + " \"" + strOperationType + "\" added to " + Temp[1].ToLower() + " \"" + Temp[0] + "\"");
                            break;
                        }
                    // Reported as 'Members Removed from Group' at High with item type Group.
                    case "RemovedFromGroup":
                    case "UserRemovedFromGroup":
                        {
                            string strMessageData = ((OneDriveAuditData)auditData).EventData.Split('>')[1];

                            string[] Temp = Regex.Split(strMessageData, "</");

                            auditData.Operation = "Members Removed from Group";
                            auditDataRaw.ItemType = "Group";

                            // The group parsed from EventData becomes the ObjectId, and the
                            // removed member appears only in the detail.
                            string strObjectId = Temp[0];
                            auditDataRaw.ObjectId = strObjectId;

                            tuple = new Tuple<string, string, string>("Members Removed from Group", "High", Common.SplitCamelCase(((OneDriveAuditData)auditData).TargetUserOrGroupType) + " \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\" removed from " + Temp[1].ToLower() + " \"" + strObjectId + "\"");

                            break;
                        }
                    // Both eDiscovery hold events use their label as the detail.
                    case "eDiscoveryHoldApplied":
                        {
                            auditDataRaw.ItemType = "eDiscovery and Hold";
                            tuple = new Tuple<string, string, string>("eDiscovery Hold Applied", "High", "eDiscovery Hold Applied");
                            break;
                        }
                    case "eDiscoveryHoldRemoved":
                        {
                            auditDataRaw.ItemType = "eDiscovery and Hold";
                            tuple = new Tuple<string, string, string>("eDiscovery Hold Removed", "High", "eDiscovery Hold Removed");
                            break;
                        }
                    // Each modified property's NewValue is treated as a locale id and turned into
                    // a name by Common.GetLanguageNameFromLCID. The names are appended with no
                    // separator between them.
                    case "LanguageAddedToTermStore":
                        {
                            var laID = string.Empty;
                            string strTemp = Common.SplitCamelCase(strOperation) + ":" + System.Environment.NewLine;
                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                int val = 0;
                                // A value that is not an integer parses to 0, which is passed to
                                // the lookup as is. A null NewValue throws in ToString.
                                int.TryParse(modifiedProperty.NewValue.ToString(), out val);

                                strTemp = strTemp + Common.GetLanguageNameFromLCID(val);
                            }
                            auditDataRaw.ItemType = "Term Store";
                            tuple = new Tuple<string, string, string>("Language Added to Term Store", "High", strTemp);
                            break;
                        }
                    // Same as the added case but reads OldValue, since the language is what was
                    // removed.
                    case "LanguageRemovedFromTermStore":
                        {
                            var laID = string.Empty;
                            string strTemp = Common.SplitCamelCase(strOperation) + ":" + System.Environment.NewLine;
                            auditDataRaw.ItemType = "Term Store";
                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                int val = 0;
                                int.TryParse(modifiedProperty.OldValue.ToString(), out val);

                                strTemp = strTemp + Common.GetLanguageNameFromLCID(val);
                            }
                            tuple = new Tuple<string, string, string>("Language Removed From Term Store", "High", strTemp);
                            break;
                        }
                    // The detail prints the target type, the target name and the site collection
                    // ObjectId.
                    case "RemovedFromSiteCollection":
                        {
                            auditDataRaw.ItemType = "Site Collection";
                            tuple = new Tuple<string, string, string>("Removed From Site Collection", "High", ((OneDriveAuditData)auditData).TargetUserOrGroupType + " \"" + ((OneDriveAuditData)auditData).TargetUserOrGroupName + "\" removed from site collection \"" + auditDataRaw.ObjectId + "\"");
                            break;
                        }
                    // These tenant settings carry no detail of their own: the split operation name
                    // is both label and detail, at High.
                    case "ExemptUserAgentSet":
                    case "LegacyWorkflowEnabledSet":
                    case "PeopleResultsScopeSet":
                    case "SendToConnectionAdded":
                    case "SendToConnectionRemoved":
                    case "SitePermissionsModified":
                    case "SiteRenamed":
                    case "MaxQuotaModified":
                    case "MaxResourceUsageModified":
                    case "QuotaWarningEnabledModified":
                    case "MySitePublicEnabledSet":
                    case "NewsFeedEnabledSet":
                    case "RenderingEnabled":
                    case "ResourceWarningEnabledModified":
                    case "SearchCenterUrlSet":
                    case "SecondaryMySiteOwnerSet":
                    case "AuditPolicyRemoved":
                    case "AuditPolicyUpdate":
                        {
                            auditDataRaw.ItemType = "Tenant";

                            string op = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>(op, "High", op);
                            break;
                        }
                    // The same shape as the group above, but at Medium.
                    case "AppCatalogCreated":
                        {
                            auditDataRaw.ItemType = "Tenant";
                            string op = Common.SplitCamelCase(strOperation);
                            tuple = new Tuple<string, string, string>(op, "Medium", op);
                            break;
                        }
                    // Lists each changed property with its old and new value.
                    case "OfficeOnDemandSet":
                        {
                            string op = Common.SplitCamelCase(strOperation);
                            string strResult = "";

                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                strResult = strResult + "\"" + Common.SplitCamelCase(modifiedProperty.Name.ToString()) + "\" Changed from \"" + modifiedProperty.OldValue?.ToString() + "\" " + Environment.NewLine + "To \"" + modifiedProperty.NewValue?.ToString() + "\"" + Environment.NewLine;
                            }

                            auditDataRaw.ItemType = "Tenant";
                            // TrimEnd with the newline characters removes only trailing carriage
                            // returns and line feeds, unlike the Trim used by similar branches,
                            // which also removes spaces.
                            strResult = strResult.TrimEnd(Environment.NewLine.ToCharArray());
                            tuple = new Tuple<string, string, string>(Common.SplitCamelCase(strOperation), "High", strResult);
                            break;
                        }
                    // The detail names the site from SourceFileName and the requesting UserId.
                    case "SiteAdminChangeRequest":
                        {
                            string op = Common.SplitCamelCase(strOperation);

                            auditDataRaw.ItemType = "Site";

                            string strTemp = "Site Admin Change Requested for Site : \"" + ((OneDriveAuditData)auditData).SourceFileName + "\" by \"" + auditData.UserId + "\"";

                            tuple = new Tuple<string, string, string>(op, "High", strTemp);
                            break;
                        }
                    // Only the first modified property is read. The text after the last '|' in its
                    // old value names the administrator, so a|b|admin yields admin.
                    case "AdministratorDeletedFromTermStore":
                        {
                            string strEvntData = Common.SplitCamelCase(strOperation) + " : ";

                            string strModProp = "";

                            // Without a '|', nothing follows the colon. An empty
                            // ModifiedProperties array throws and maps the record to null.
                            if (auditData.ModifiedProperties[0].OldValue.ToString().Contains("|"))
                            {
                                strModProp = auditData.ModifiedProperties[0].OldValue.ToString();
                                strModProp = strModProp.Substring(strModProp.LastIndexOf("|") + 1);
                            }

                            auditDataRaw.ItemType = "Term Store";
                            strEvntData += strModProp;

                            tuple = new Tuple<string, string, string>(Common.SplitCamelCase(strOperation), "High", strEvntData);
                            break;
                        }
                    // Mirrors the deleted case but reads the first property's new value.
                    case "AdministratorAddedToTermStore":
                        {
                            string strEvntData = Common.SplitCamelCase(strOperation) + " : ";
                            string strModProp = "";

                            auditDataRaw.ItemType = "Term Store";
                            if (auditData.ModifiedProperties[0].NewValue.ToString().Contains("|"))
                            {
                                strModProp = auditData.ModifiedProperties[0].NewValue.ToString();
                                strModProp = strModProp.Substring(strModProp.LastIndexOf("|") + 1);
                            }

                            strEvntData += strModProp;
                            tuple = new Tuple<string, string, string>(Common.SplitCamelCase(strOperation), "High", strEvntData);
                            break;
                        }
                    // Only the first property's new value is read as a locale id. A non-integer
                    // becomes 0 before the lookup.
                    case "DefaultLanguageChangedInTermStore":
                        {
                            string strEvntData = Common.SplitCamelCase(strOperation) + System.Environment.NewLine;

                            int val = 0;
                            // An empty ModifiedProperties array throws on the index, and the
                            // record maps to null.
                            int.TryParse(auditData.ModifiedProperties[0].NewValue.ToString(), out val);
                            strEvntData += Common.GetLanguageNameFromLCID(val);
                            strEvntData = strEvntData.Trim();

                            auditDataRaw.ItemType = "Term Store";

                            tuple = new Tuple<string, string, string>(Common.SplitCamelCase(strOperation), "High", strEvntData);
                            break;
                        }
                    // Each property prints with its raw name, not split, and an empty old value
                    // becomes N/A.
                    case "NetworkAccessPolicyChanged":
                        {
                            string op = Common.SplitCamelCase(strOperation);

                            string strResult = op + System.Environment.NewLine;

                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                // An empty old value prints as N/A.
                                strResult = strResult + "\"" + modifiedProperty.Name?.ToString() + "\" Changed from \"" + (string.IsNullOrEmpty(modifiedProperty.OldValue.ToString()) ? "N/A" : modifiedProperty.OldValue?.ToString()) + "\" " + Environment.NewLine + "To \"" + modifiedProperty.NewValue?.ToString() + "\"" + Environment.NewLine;
                            }
                            auditDataRaw.ItemType = "Tenant";
                            strResult = strResult.Trim();

                            tuple = new Tuple<string, string, string>(op, "High", strResult);

                            break;
                        }
                    // Constant label 'Permission Modified' and constant detail, on item type
                    // Permission.
                    case "AllowGroupCreationSet":
                        {
                            auditDataRaw.ItemType = "Permission";
                            tuple = new Tuple<string, string, string>("Permission Modified", "High", "Allow Group Creation Set");
                            break;
                        }
                    // Only the spelling with a trailing period is listed, so the bare name falls
                    // into the default branch instead.
                    case "Add delegated permission grant.":
                        {
                            string op = "Add delegated permission grant";

                            string strResult = op + Environment.NewLine;

                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                strResult = strResult + "\"" + modifiedProperty.Name?.ToString() + "\" Changed from \"" + (string.IsNullOrEmpty(modifiedProperty.OldValue.ToString()) ? "N/A" : modifiedProperty.OldValue?.ToString()) + "\" " + Environment.NewLine + "To \"" + modifiedProperty.NewValue?.ToString() + "\"" + Environment.NewLine;
                            }

                            auditDataRaw.ItemType = "Service Principal";

                            strResult = strResult.Trim();

                            tuple = new Tuple<string, string, string>(op, "High", strResult);

                            break;
                        }
                    // Mirrors the add case, with only the trailing-period spelling matched here.
                    case "Remove delegated permission grant.":
                        {
                            string op = "Remove delegated permission grant";

                            string strResult = op + Environment.NewLine;

                            foreach (ModifiedProperties modifiedProperty in auditData.ModifiedProperties)
                            {
                                strResult = strResult + "\"" + modifiedProperty.Name?.ToString() + "\" Changed from \"" + (string.IsNullOrEmpty(modifiedProperty.OldValue.ToString()) ? "N/A" : modifiedProperty.OldValue?.ToString()) + "\" " + Environment.NewLine + "To \"" + modifiedProperty.NewValue?.ToString() + "\"" + Environment.NewLine;
                            }

                            auditDataRaw.ItemType = "Service Principal";

                            strResult = strResult.Trim();

                            tuple = new Tuple<string, string, string>(op, "High", strResult);

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Changes a branch already made to the record, such as a new ObjectId or
                // Operation, stay in place after this catch.
                m_ErrorAndLog.WriteLog(LogType.Error, "SqlUtility", "GetEventFriendlyNameAndCriticality", DateTime.Now, ex.Message, ex.StackTrace);
            }

            // A null here makes WriteXmlToSql skip the record without writing any error of its
            // own.
            return tuple;
        }

        /// <summary>
        /// Maps a Teams record to label, criticality and detail, and rewrites its ItemType and
        /// ObjectId. The parameter shares its name with the TeamsAuditData type, which is why the
        /// cast spells out O365Audit.TeamsAuditData. Operations not listed return null, which drops
        /// the record. Exceptions propagate to GetEventFriendlyNameAndCriticality's catch, which
        /// also leads to null.
        /// </summary>
        private Tuple<string, string, string> GetMSTeamsObjectAndOperation(ref IAuditData TeamsAuditData)
        {
            // The 'as' cast gives null for a record of another type, but this method is only
            // reached for Teams records.
            O365Audit.TeamsAuditData teamsAuditData = TeamsAuditData as O365Audit.TeamsAuditData;

            string strOperation = TeamsAuditData.Operation;

            // strObject carries the criticality, not an object name. strOp holds the value written
            // to ObjectId.
            string strObject = string.Empty;
            string strDetailedOperation = string.Empty;
            string strChangedProperty = string.Empty;
            string strOp = "N/A";

            switch (strOperation)
            {
                // Team creation is Low. The team name is both ObjectId and the quoted name in the
                // detail.
                case "TeamCreated":
                    {
                        strOperation = "Created";
                        strObject = "Low";

                        TeamsAuditData.ItemType = "Team";

                        // Only an empty TeamName becomes 'N/A'. A null one is not equal to "", so
                        // it is stored as a null ObjectId, and WriteXmlToSql's length check on
                        // ObjectId then throws for this record.
                        if (teamsAuditData.TeamName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.TeamName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Team Created: '" + strOp + "'";
                        break;
                    }
                // Mirrors TeamCreated at High criticality.
                case "TeamDeleted":
                    {
                        strOperation = "Deleted";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Team";

                        if (teamsAuditData.TeamName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.TeamName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Team Deleted: '" + strOp + "'";
                        break;
                    }
                // Reported as 'Members Added' at High with item type Members.
                case "MemberAdded":
                    {
                        strOperation = "Members Added";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Members";

                        strOp = "";

                        string newValue = "";

                        // UPNs are joined with commas and the trailing comma is cut, so members u1
                        // and u2 give ObjectId u1,u2. A null Members list throws here, and the
                        // record maps to null.
                        if (teamsAuditData.Members.Count > 0)
                        {
                            foreach (Members Members in teamsAuditData.Members)
                            {
                                strOp += Members.UPN;
                                strOp += ",";

                                // Roles other than Owner, Member and Guest print as their numeric
                                // enum value.
                                int roleAss = (int)Members.Role;
                                string asRole = roleAss.ToString();

                                if (Members.Role == MemberRole.Owner)
                                {
                                    asRole = "Owner";
                                }
                                else if (Members.Role == MemberRole.Member)
                                {
                                    asRole = "Member";
                                }
                                else if (Members.Role == MemberRole.Guest)
                                {
                                    asRole = "Guest";
                                }

                                newValue = newValue + "Member Name: " + Members.DisplayName;
                                newValue += System.Environment.NewLine;
                                newValue = newValue + "Role Assigned: " + asRole;
                                newValue += System.Environment.NewLine;
                                newValue = newValue + "Member UPN: " + Members.UPN;
                                newValue += System.Environment.NewLine;
                            }
                        }

                        // An empty member list leaves strOp empty, which becomes 'N/A'. Otherwise
                        // the cut at the last comma removes the trailing separator.
                        if (strOp == "")
                        {
                            strOp = "N/A";
                        }
                        else if (strOp.Contains(","))
                        {
                            strOp = strOp.Substring(0, strOp.LastIndexOf(","));
                        }

                        TeamsAuditData.ObjectId = strOp;

                        if (newValue == "")
                        {
                            newValue = "N/A";
                        }

                        // The detail names the communication type and item, then one three-line
                        // block per member.
                        strDetailedOperation = "Members added to: " + teamsAuditData.CommunicationType + " '" + teamsAuditData.ItemName + "'" + System.Environment.NewLine + "with following details: " + System.Environment.NewLine + newValue;
                        break;
                    }
                // Same joining and role naming as MemberAdded. The detail prints 'Role :' instead
                // of 'Role Assigned:'.
                case "MemberRemoved":
                    {
                        strOperation = "Members Removed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Members";

                        strOp = "";

                        string newValue = "";

                        if (teamsAuditData.Members.Count > 0)
                        {
                            foreach (Members Members in teamsAuditData.Members)
                            {
                                strOp += Members.UPN;
                                strOp += ",";

                                int roleAss = (int)Members.Role;
                                string asRole = roleAss.ToString();

                                if (Members.Role == MemberRole.Owner)
                                {
                                    asRole = "Owner";
                                }
                                else if (Members.Role == MemberRole.Member)
                                {
                                    asRole = "Member";
                                }
                                else if (Members.Role == MemberRole.Guest)
                                {
                                    asRole = "Guest";
                                }

                                newValue = newValue + "Member Name: " + Members.DisplayName;
                                newValue += System.Environment.NewLine;
                                newValue = newValue + "Role : " + asRole;
                                newValue += System.Environment.NewLine;
                                newValue = newValue + "Member UPN: " + Members.UPN;
                                newValue += System.Environment.NewLine;
                            }
                        }

                        if (strOp == "")
                        {
                            strOp = "N/A";
                        }
                        else if (strOp.Contains(","))
                        {
                            strOp = strOp.Substring(0, strOp.LastIndexOf(","));
                        }

                        TeamsAuditData.ObjectId = strOp;

                        if (newValue == "")
                        {
                            newValue = "N/A";
                        }

                        strDetailedOperation = "Member(s) removed from: " + teamsAuditData.CommunicationType + " '" + teamsAuditData.ItemName + "'" + System.Environment.NewLine + "with following details: " + System.Environment.NewLine + newValue;
                        break;
                    }
                // Bots added are Medium. The bot name from AddOnName becomes ObjectId, or 'N/A'
                // when it is empty.
                case "BotAddedToTeam":
                    {
                        strOperation = "Added";
                        strObject = "Medium";

                        TeamsAuditData.ItemType = "Bot";

                        if (teamsAuditData.AddOnName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.AddOnName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Bot '" + strOp + "' added to Team: '" + teamsAuditData.TeamName + "'";

                        break;
                    }
                // Mirrors BotAddedToTeam at High.
                case "BotRemovedFromTeam":
                    {
                        strOperation = "Removed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Bot";

                        if (teamsAuditData.AddOnName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.AddOnName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Bot '" + strOp + "' removed from Team: '" + teamsAuditData.TeamName + "'";
                        break;
                    }
                // New channels are Low. The channel name is the ObjectId.
                case "ChannelAdded":
                    {
                        strOperation = "Added";
                        strObject = "Low";

                        TeamsAuditData.ItemType = "Channel";

                        if (teamsAuditData.ChannelName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.ChannelName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Channel '" + strOp + "' added to Team: '" + teamsAuditData.TeamName + "'";
                        break;
                    }
                // Connectors use AddOnName for ObjectId, and the detail names channel and team.
                case "ConnectorAdded":
                    {
                        strOperation = "Added";
                        strObject = "Low";

                        TeamsAuditData.ItemType = "Connector";

                        if (teamsAuditData.AddOnName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.AddOnName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Connector '" + strOp + "' added to Channel: '" + teamsAuditData.ChannelName + "' in Team: '" + teamsAuditData.TeamName + "'";

                        break;
                    }
                // ObjectId is the channel name, without the 'N/A' fallback used elsewhere, so an
                // empty channel name is stored as empty.
                case "TabAdded":
                    {
                        strOperation = "Added";
                        strObject = "Low";

                        TeamsAuditData.ItemType = "Tab";

                        strOp = teamsAuditData.ChannelName;

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Tab type: '" + teamsAuditData.TabType + "' added to Channel: '" + teamsAuditData.ChannelName + "' in Team: '" + teamsAuditData.TeamName + "'";
                        break;
                    }
                // The record's Name, OldValue and NewValue describe the changed property and are
                // printed as they come.
                case "ChannelSettingChanged":
                    {
                        strOperation = "Settings Changed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Channel";

                        if (teamsAuditData.ChannelName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.ChannelName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Channel settings changed for Channel '" + strOp + "' in Team: '" + teamsAuditData.TeamName + "'" + System.Environment.NewLine
                           + "Property Modified: " + teamsAuditData.Name + System.Environment.NewLine + "Old value: " + teamsAuditData.OldValue
                           + System.Environment.NewLine + "New Value: " + teamsAuditData.NewValue;

                        break;
                    }
                // Mirrors ChannelAdded at High.
                case "ChannelDeleted":
                    {
                        strOperation = "Deleted";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Channel";

                        if (teamsAuditData.ChannelName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.ChannelName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Channel '" + strOp + "' deleted from Team: '" + teamsAuditData.TeamName + "'";

                        break;
                    }
                // Same ObjectId rule as TabAdded, at High.
                case "TabRemoved":
                    {
                        strOperation = "Removed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Tab";

                        strOp = teamsAuditData.ChannelName;

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Tab type: '" + teamsAuditData.TabType + "' removed from Channel: '" + teamsAuditData.ChannelName + "' in Team: '" + teamsAuditData.TeamName + "'";

                        break;
                    }
                // Updated tabs are High, with the tab's GUID and each extra property in the
                // detail.
                case "TabUpdated":
                    {
                        strOperation = "Updated";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Tab";

                        strOp = teamsAuditData.ChannelName;

                        TeamsAuditData.ObjectId = strOp;

                        string newValue = "";

                        // Each extra property prints as Key: Value on its own line. A null Key or
                        // Value throws in ToString, and a null list throws in foreach.
                        foreach (ExtraProperties ExtraProperties in teamsAuditData.ExtraProperties)
                        {
                            newValue += ExtraProperties.Key.ToString();
                            newValue += ": ";
                            newValue += ExtraProperties.Value.ToString();
                            newValue += System.Environment.NewLine;
                        }
                        if (newValue == "")
                        {
                            newValue = "N/A";
                        }

                        strDetailedOperation = "Tab type: '" + teamsAuditData.TabType + "' with GUID: '" + teamsAuditData.AddOnGuid + "' in Channel: '" + teamsAuditData.ChannelName + "' and Team: '" + teamsAuditData.TeamName + "'" + System.Environment.NewLine + "updated with following details: " + System.Environment.NewLine + newValue;
                        break;
                    }
                // The signed-in user becomes the ObjectId, with an empty UserId stored as 'N/A'.
                case "TeamsSessionStarted":
                    {
                        strOperation = "Teams Session Started";
                        strObject = "Low";

                        TeamsAuditData.ItemType = "Member";

                        if (teamsAuditData.UserId == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.UserId;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "User '" + strOp + "' signed in to Microsoft Teams client.";
                        break;
                    }
                // Same member joining as MemberAdded, at High, with the 'Role :' wording.
                case "MemberRoleChanged":
                    {
                        strOperation = "Members Role Changed";
                        strObject = "High";

                        strOp = "";

                        string newValue = "";

                        TeamsAuditData.ItemType = "Members";

                        if (teamsAuditData.Members.Count > 0)
                        {
                            foreach (Members Members in teamsAuditData.Members)
                            {
                                strOp += Members.UPN;
                                strOp += ",";

                                int roleAss = (int)Members.Role;
                                string asRole = roleAss.ToString();

                                if (Members.Role == MemberRole.Owner)
                                {
                                    asRole = "Owner";
                                }
                                else if (Members.Role == MemberRole.Member)
                                {
                                    asRole = "Member";
                                }
                                else if (Members.Role == MemberRole.Guest)
                                {
                                    asRole = "Guest";
                                }

                                newValue = newValue + "Member Name: " + Members.DisplayName;
                                newValue += System.Environment.NewLine;
                                newValue = newValue + "Role : " + asRole;
                                newValue += System.Environment.NewLine;
                                newValue = newValue + "Member UPN: " + Members.UPN;
                                newValue += System.Environment.NewLine;
                            }
                        }

                        if (strOp == "")
                        {
                            strOp = "N/A";
                        }
                        else if (strOp.Contains(","))
                        {
                            strOp = strOp.Substring(0, strOp.LastIndexOf(","));
                        }

                        TeamsAuditData.ObjectId = strOp;

                        if (newValue == "")
                        {
                            newValue = "N/A";
                        }

                        strDetailedOperation = "Member(s) role modified in : " + teamsAuditData.CommunicationType + " '" + teamsAuditData.ItemName + "'" + System.Environment.NewLine + "with following details: " + System.Environment.NewLine + newValue;
                        break;
                    }
                // The team name becomes ObjectId, and the detail shows the changed property with
                // its old and new values.
                case "TeamSettingChanged":
                    {
                        strOperation = "Team Setting Changed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Team";

                        if (teamsAuditData.TeamName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.TeamName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Team settings changed for Team: '" + strOp + "'" + System.Environment.NewLine
                            + "Property Modified: " + teamsAuditData.Name + System.Environment.NewLine + "Old value: " + teamsAuditData.OldValue
                            + System.Environment.NewLine + "New Value: " + teamsAuditData.NewValue;

                        break;
                    }
                // Removing a connector is Low, the same as adding one.
                case "ConnectorRemoved":
                    {
                        strOperation = "Removed";
                        strObject = "Low";

                        TeamsAuditData.ItemType = "Connector";

                        if (teamsAuditData.AddOnName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.AddOnName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "Connector '" + strOp + "' removed from Channel: '" + teamsAuditData.ChannelName + "' in Team: '" + teamsAuditData.TeamName + "'";

                        break;
                    }
                // Tenant-wide Teams settings are High, and the detail adds the extra properties
                // after the old and new values.
                case "TeamsTenantSettingChanged":
                    {
                        strOperation = "Tenant Setting Changed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "Tenant";

                        // ObjectId is the changed property's name rather than a team or channel.
                        TeamsAuditData.ObjectId = teamsAuditData.Name;

                        string newValue = "";

                        foreach (ExtraProperties ExtraProperties in teamsAuditData.ExtraProperties)
                        {
                            newValue += ExtraProperties.Key.ToString();
                            newValue += ": ";
                            newValue += ExtraProperties.Value.ToString();
                            newValue += System.Environment.NewLine;
                        }
                        if (newValue == "")
                        {
                            newValue = "N/A";
                        }

                        strDetailedOperation = "Teams Tenant setting changed." + System.Environment.NewLine
                            + "Property Modified: " + teamsAuditData.Name + System.Environment.NewLine + "Old value: " + teamsAuditData.OldValue
                            + System.Environment.NewLine + "New Value: " + teamsAuditData.NewValue + System.Environment.NewLine + "Additional details: " + System.Environment.NewLine + newValue;

                        break;
                    }
                // Installed apps are Medium, and the detail names the team.
                case "AppInstalled":
                    {
                        strOperation = "Added";
                        strObject = "Medium";

                        TeamsAuditData.ItemType = "App";

                        if (teamsAuditData.AddOnName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.AddOnName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "App '" + strOp + "' added to Team: '" + teamsAuditData.TeamName + "'";
                        break;
                    }
                // Uninstalls are High. The detail names only the app.
                case "AppUninstalled":
                    {
                        strOperation = "Removed";
                        strObject = "High";

                        TeamsAuditData.ItemType = "App";

                        if (teamsAuditData.AddOnName == "")
                        {
                            strOp = "N/A";
                        }
                        else
                        {
                            strOp = teamsAuditData.AddOnName;
                        }

                        TeamsAuditData.ObjectId = strOp;

                        strDetailedOperation = "App '" + strOp + "' removed";

                        break;
                    }
                // Any Teams operation not listed here is dropped.
                default:
                    {
                        return null;
                    }
            }

            // The triple is built once after the switch, so each listed case must set label,
            // criticality and detail.
            var msTeams = new Tuple<string, string, string>(strOperation, strObject, strDetailedOperation);

            return msTeams;
        }

        /// <summary>
        /// Turns a Skype for Business cmdlet record into a label, criticality and detail. The item
        /// type is the noun after '-Cs'. Explicit cases handle a few cmdlets; every other name is
        /// mapped by its verb in GetSFBOperation. Parameters other than Identity are appended to
        /// the detail.
        /// </summary>
        private Tuple<string, string, string> GetSkypeForBusinessObjectAndOperation(ref IAuditData skypeAuditData)
        {
            string strOperation = skypeAuditData.Operation;
            string strObject = string.Empty;
            string strDetailedOperation = string.Empty;

            // Regex.Split on '-cs', ignoring case, splits Set-CsUser into Set and User. Last takes
            // User, which SplitCamelCase turns into the item type. A name without '-cs' is kept
            // whole.
            var p = Regex.Split(strOperation, "-cs", RegexOptions.IgnoreCase).Last();
            p = Common.SplitCamelCase(p);
            // The item type is set before the switch, so even a dropped Viewed record leaves this
            // method with it rewritten.
            skypeAuditData.ItemType = p;

            // The switch is case-sensitive. A cmdlet whose casing differs from these entries goes
            // to the verb mapping, which gives the same result for the verbs used here as long as
            // the verb's casing matches.
            switch (strOperation)
            {
                // Every Get cmdlet maps to Viewed at Low, and the check near the end drops Viewed
                // records.
                case "Get-CSAudioConferencingProvider":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsMeetingConfiguration":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsOnlineDialinConferencingTenantConfiguration":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsOnlineDialInConferencingTenantSettings":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsOnlineDialinConferencingUserInfo":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsOnlineUser":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsPrivacyConfiguration":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsPushNotificationConfiguration":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CsTenant":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CSTenantFederationConfiguration":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                case "Get-CSTenantLicensingConfiguration":
                    {
                        strOperation = "Viewed";
                        strObject = "Low";
                        break;
                    }
                // Grant cmdlets are High, matching the verb mapping's result for Grant.
                case "Grant-CsVoiceRoutingPolicy":
                    {
                        strOperation = "Granted";
                        strObject = "High";
                        break;
                    }
                case "Grant-CsConferencingPolicy":
                    {
                        strOperation = "Granted";
                        strObject = "High";
                        break;
                    }
                case "Grant-CsExternalAccessPolicy":
                    {
                        strOperation = "Granted";
                        strObject = "High";

                        break;
                    }
                // Removing a user's audio conferencing provider is High, like other Remove
                // cmdlets.
                case "Remove-CsUserAcp":
                    {
                        strOperation = "Removed";
                        strObject = "High";

                        break;
                    }
                // The Set cmdlets listed here are Medium, the same as the Set verb mapping.
                case "Set-CsUser":
                    {
                        strOperation = "Modified";
                        strObject = "Medium";

                        break;
                    }
                case "Set-CsUserAcp":
                    {
                        strOperation = "Modified";
                        strObject = "Medium";

                        break;
                    }
                case "Set-CSTenantFederationConfiguration":
                    {
                        strOperation = "Modified";
                        strObject = "Medium";

                        break;
                    }
                case "Set-CsPrivacyConfiguration":
                    {
                        strOperation = "Modified";
                        strObject = "Medium";

                        break;
                    }
                // GetSFBOperation rewrites both the label and the criticality through the ref
                // arguments.
                default:
                    {
                        GetSFBOperation(ref strOperation, ref strObject);
                        break;
                    }
            }
            // The detail starts as the item type, ' : ' and the label, and gains the parameter
            // list below.
            strDetailedOperation = p + " : " + strOperation;
            var strParameters = string.Empty;

            SkypeAuditData SkypeAuditData = (SkypeAuditData)skypeAuditData;

            // Parameters other than Identity are listed one per tab-indented line. The record must
            // carry a non-null Parameters list, or this line throws.
            if (SkypeAuditData.Parameters.Count > 0)
            {
                foreach (var parameter in SkypeAuditData.Parameters)
                {
                    // Identity is not listed but fills an empty ObjectId. Only the first Identity
                    // parameter does so, because ObjectId is no longer empty afterwards.
                    if (string.IsNullOrEmpty(skypeAuditData.ObjectId) && parameter.Name.Equals("Identity", StringComparison.OrdinalIgnoreCase))
                    {
                        skypeAuditData.ObjectId = parameter.Value;
                    }

                    // Identity is compared without regard to case, so identity and IDENTITY are
                    // excluded from the list as well.
                    if (!parameter.Name.Equals("Identity", StringComparison.OrdinalIgnoreCase))
                    {
                        strParameters = strParameters + "\t\t\t" + parameter.Name + " : " + parameter.Value + Environment.NewLine;
                    }
                }

                // The details header is added only when at least one non-Identity parameter was
                // listed.
                if (!string.IsNullOrEmpty(strParameters))
                {
                    strDetailedOperation = strDetailedOperation + " with following details :" + Environment.NewLine + strParameters;
                }
            }

            // An ObjectId that neither the record nor its Identity parameter filled becomes "N/A".
            if (string.IsNullOrEmpty(skypeAuditData.ObjectId))
            {
                skypeAuditData.ObjectId = "N/A";
            }

            // A distinguished-name ObjectId, one starting with CN=, is replaced by 'N/A' as well.
            if (skypeAuditData.ObjectId.StartsWith("CN="))
            {
                skypeAuditData.ObjectId = "N/A";
            }

            // The record's Operation is overwritten with the label before the Viewed check, so
            // even a dropped record leaves this method rewritten.
            skypeAuditData.Operation = strOperation;

            // The comparison ignores case. Every Get cmdlet, explicit or mapped by verb, ends here
            // and is not stored.
            if (strOperation.Equals("viewed", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var sfb = new Tuple<string, string, string>(strOperation, strObject, strDetailedOperation);

            return sfb;
        }

        /// <summary>
        /// Maps the verb before '-CS', compared case-sensitively, to a past-tense label and a
        /// criticality, returned through the ref arguments. An unknown verb keeps the verb itself
        /// as the label at High, so Test-CsThing becomes Test, High.
        /// </summary>
        private void GetSFBOperation(ref string strOperation, ref string strCriticality)
        {
            // First takes the text before the first '-CS' in any case, so Set-CsUser gives Set.
            var p1 = Regex.Split(strOperation, "-CS", RegexOptions.IgnoreCase).First();

            // Only verbs written with this exact casing match. Any other casing goes to the
            // default case at High.
            switch (p1)
            {
                case "Add":
                    {
                        strOperation = "Added";
                        strCriticality = "Medium";
                        break;
                    }
                case "Approve":
                    {
                        strOperation = "Approved";
                        strCriticality = "Medium";
                        break;
                    }
                case "Backup":
                    {
                        strOperation = "Backed up";
                        strCriticality = "Low";
                        break;
                    }
                case "Clear":
                    {
                        strOperation = "Cleared";
                        strCriticality = "Medium";
                        break;
                    }
                case "Complete":
                    {
                        strOperation = "Completed";
                        strCriticality = "Low";
                        break;
                    }
                case "Convert":
                    {
                        strOperation = "Converted";
                        strCriticality = "Low";
                        break;
                    }
                // ConvertTo matches only when the whole verb before -CS is ConvertTo; Convert is a
                // separate entry.
                case "ConvertTo":
                    {
                        strOperation = "Converted To";
                        strCriticality = "Low";
                        break;
                    }
                case "Copy":
                    {
                        strOperation = "Copied";
                        strCriticality = "High";
                        break;
                    }
                case "Disable":
                    {
                        strOperation = "Disabled";
                        strCriticality = "Medium";
                        break;
                    }
                case "Enable":
                    {
                        strOperation = "Enabled";
                        strCriticality = "Medium";
                        break;
                    }
                case "Export":
                    {
                        strOperation = "Exported";
                        strCriticality = "Medium";
                        break;
                    }
                // Get maps to Viewed, so the caller drops records whose verb is Get even when
                // their full cmdlet name is not listed.
                case "Get":
                    {
                        strOperation = "Viewed";
                        strCriticality = "Low";
                        break;
                    }
                case "Grant":
                    {
                        strOperation = "Granted";
                        strCriticality = "High";
                        break;
                    }
                case "Import":
                    {
                        strOperation = "Imported";
                        strCriticality = "Medium";
                        break;
                    }
                case "Install":
                    {
                        strOperation = "Installed";
                        strCriticality = "Low";
                        break;
                    }
                case "Invoke":
                    {
                        strOperation = "Invoked";
                        strCriticality = "Low";
                        break;
                    }
                case "Lock":
                    {
                        strOperation = "Locked";
                        strCriticality = "High";
                        break;
                    }
                case "Merge":
                    {
                        strOperation = "Merged";
                        strCriticality = "Medium";
                        break;
                    }
                case "Move":
                    {
                        strOperation = "Moved";
                        strCriticality = "Medium";
                        break;
                    }
                case "New":
                    {
                        strOperation = "Created";
                        strCriticality = "Medium";
                        break;
                    }
                case "Publish":
                    {
                        strOperation = "Published";
                        strCriticality = "Low";
                        break;
                    }
                case "Register":
                    {
                        strOperation = "Registered";
                        strCriticality = "Low";
                        break;
                    }
                case "Remove":
                    {
                        strOperation = "Removed";
                        strCriticality = "High";
                        break;
                    }
                case "Request":
                    {
                        strOperation = "Requested";
                        strCriticality = "Low";
                        break;
                    }
                case "Reset":
                    {
                        strOperation = "Reset";
                        strCriticality = "Medium";
                        break;
                    }
                case "Restore":
                    {
                        strOperation = "Restored";
                        strCriticality = "Low";
                        break;
                    }
                case "Revoke":
                    {
                        strOperation = "Revoked";
                        strCriticality = "High";
                        break;
                    }
                case "Search":
                    {
                        strOperation = "Searched";
                        strCriticality = "Medium";
                        break;
                    }
                case "Select":
                    {
                        strOperation = "Selected";
                        strCriticality = "Low";
                        break;
                    }
                case "Set":
                    {
                        strOperation = "Modified";
                        strCriticality = "Medium";
                        break;
                    }
                case "Show":
                    {
                        strOperation = "Showed";
                        strCriticality = "Low";
                        break;
                    }
                case "Start":
                    {
                        strOperation = "Started";
                        strCriticality = "Medium";
                        break;
                    }
                case "Stop":
                    {
                        strOperation = "Stopped";
                        strCriticality = "Medium";
                        break;
                    }
                case "Sync":
                    {
                        strOperation = "Synced";
                        strCriticality = "High";
                        break;
                    }
                case "Uninstall":
                    {
                        strOperation = "Uninstalled";
                        strCriticality = "High";
                        break;
                    }
                case "Unlock":
                    {
                        strOperation = "Unlocked";
                        strCriticality = "High";
                        break;
                    }
                case "Unpublish":
                    {
                        strOperation = "Unpublished";
                        strCriticality = "High";
                        break;
                    }
                case "Unregister":
                    {
                        strOperation = "Unregistered";
                        strCriticality = "High";
                        break;
                    }
                case "Update":
                    {
                        strOperation = "Updated";
                        strCriticality = "Medium";
                        break;
                    }
                // The split is the same as the one above, so the label is the verb text as the
                // cmdlet wrote it.
                default:
                    {
                        strOperation = Regex.Split(strOperation, "-CS", RegexOptions.IgnoreCase).First();
                        strCriticality = "High";

                        break;
                    }
            }
            return;
        }

        /// <summary>
        /// Reads one dump file holding a JSON array of audit records and inserts each usable record
        /// into O365_EVENT_DETAILS, O365_MAIN and O365_MAIN_Tha over one connection. Records are
        /// handled one at a time; a failure in one is logged and the loop continues. The file is
        /// deleted after the loop whether or not individual records failed. Only an error outside
        /// the per-record handling, such as a failed open or unreadable JSON, keeps it.
        /// </summary>
        public void WriteXmlToSql(SourceDomainInfo sourceDomainInfo, string backupDumpFilePath, ErrorAndLog errorAndLog)
        {
            try
            {
                // The domain name is passed with every log call here, so the entries for this file
                // can be grouped by domain.
                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Writing data to SQL for file: " + backupDumpFilePath);

                // One connection serves every record of the file. The cleanup below opens a
                // separate one.
                using (var sqlCon = new SqlConnection(sourceDomainInfo.SqlConnectionString))
                {
                    sqlCon.Open();

                    // totalRowsUpdated only decides whether the success message is recorded. It is
                    // not returned.
                    int totalRowsUpdated = 0;

                    // The O365_MAIN_Tha cleanup runs when 24 hours or more have passed since the
                    // domain's recorded last cleanup: at 25 hours it runs, at 23 it does not. This
                    // method reads LastOldRecordsCleanupTime but does not update it. The cleanup
                    // logs failures rather than throwing them.
                    if (DateTime.Now.Subtract(sourceDomainInfo.LastOldRecordsCleanupTime).TotalHours >= 24)
                    {
                        ExecuteCleanUpProceduresPredefinedTHa(sourceDomainInfo.SqlConnectionString, sourceDomainInfo.DomainName, errorAndLog);
                    }

                    // The whole file is read and parsed into a dynamic Json.NET token, and
                    // iterating it yields the array's elements. A file that is not valid JSON
                    // throws here and reaches the outer catch.
                    dynamic tempJson = JsonConvert.DeserializeObject(File.ReadAllText(backupDumpFilePath));

                    // Each element is handled in its own try, so one bad record does not stop the
                    // loop.
                    foreach (var dynUsers in tempJson)
                    {
                        try
                        {
                            // Workload selects the concrete record type. An element whose Workload
                            // is missing gives a null string, which matches none of the four
                            // names.
                            string strWorkload = dynUsers.Workload;

                            IAuditData objUsers = null;

                            // Each element is turned back into JSON text and deserialised again
                            // with JavaScriptSerializer into the chosen type. The same text is
                            // kept for the DefaultCase check further down.
                            string json = dynUsers.ToString();

                            if (strWorkload == "AzureActiveDirectory")
                            {
                                objUsers = new JavaScriptSerializer().Deserialize<AzureADAuditData>(json);
                            }
                            if (strWorkload == "OneDrive")
                            {
                                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "One Drive audit data object found in file: " + backupDumpFilePath);
                                objUsers = new JavaScriptSerializer().Deserialize<OneDriveAuditData>(json);
                            }

                            string strOperation = dynUsers.Operation;
                            if (strWorkload == "SkypeForBusiness")
                            {
                                objUsers = new JavaScriptSerializer().Deserialize<SkypeAuditData>(json);
                            }
                            if (strWorkload == "MicrosoftTeams")
                            {
                                objUsers = new JavaScriptSerializer().Deserialize<TeamsAuditData>(json);

                                // Teams MessagesListed records are skipped before mapping, so they
                                // never reach the tables.
                                if (objUsers.Operation == "MessagesListed")
                                {
                                    continue;
                                }
                            }

                            // Reached for any workload other than the four names, and for a
                            // deserialiser that returned null. The record is logged and skipped.
                            if (objUsers == null)
                            {
                                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Audit data Object found null in file: " + backupDumpFilePath);
                                continue;
                            }

                            // Records without an operation are skipped, as are any whose operation
                            // contains 'page viewed' or 'pageviewed' in any case.
                            if (string.IsNullOrEmpty(objUsers.Operation))
                            {
                                continue;
                            }
                            if (objUsers.Operation.ToLower().Contains("page viewed"))
                            {
                                continue;
                            }
                            if (objUsers.Operation.ToLower().Contains("pageviewed"))
                            {
                                continue;
                            }

                            // The mapping rewrites fields of objUsers in place through the ref
                            // argument. A null result means the operation is dropped or the
                            // mapping failed; either way nothing is inserted.
                            var tuple = GetEventFriendlyNameAndCriticality(ref objUsers);

                            if (tuple == null)
                            {
                                continue;
                            }

                            // A OneDrive record whose mapping left ItemType empty takes the
                            // ItemType from the raw JSON element, split into words. The empty
                            // catch keeps the record going if reading or splitting it throws.
                            if (objUsers is OneDriveAuditData)
                            {
                                try
                                {
                                    if (objUsers.ItemType == "")
                                    {
                                        string dynItemType = dynUsers.ItemType;

                                        objUsers.ItemType = dynItemType;

                                        objUsers.ItemType = Common.SplitCamelCase(objUsers.ItemType);
                                    }
                                }
                                catch
                                { }
                            }

                            // An ObjectId longer than 1024 characters is cut to its first 1020, so
                            // a 1500-character id is stored as 1020 characters. A null ObjectId
                            // throws here, and the per-record catch records that as a failed
                            // insertion.
                            if (objUsers.ObjectId.Length > 1024)
                            {
                                objUsers.ObjectId = objUsers.ObjectId.Substring(0, 1020);
                            }

                            // 'Not Available' in any letter case is stored as 'N/A'.
                            if (objUsers.ObjectId.Equals("Not Available", StringComparison.OrdinalIgnoreCase))
                            {
                                objUsers.ObjectId = "N/A";
                            }

                            if (tuple == null)
                            {
                                continue;
                            }

                            // The label is checked too, so a mapping whose label contains 'page
                            // viewed' is dropped even when the raw operation passed the earlier
                            // checks.
                            if (tuple.Item1.ToLower().Contains("page viewed"))
                            {
                                continue;
                            }

                            // A OneDrive SourceFileName beginning with '//' gets 'https:' in front
                            // before it is stored.
                            if (objUsers is OneDriveAuditData)
                            {
                                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Audit data Object found as OneDrive audit data at stage 2 in file: " + backupDumpFilePath);
                                if (((OneDriveAuditData)objUsers).SourceFileName != null && ((OneDriveAuditData)objUsers).SourceFileName.StartsWith("//"))
                                {
                                    ((OneDriveAuditData)objUsers).SourceFileName = "https:" + ((OneDriveAuditData)objUsers).SourceFileName;
                                }
                            }

                            // DomainName comes from the source domain and replaces anything the
                            // JSON carried. It fills the DomainName column of all three tables.
                            objUsers.DomainName = sourceDomainInfo.DomainName;

                            string strModifiedProperties = string.Empty;

                            // Modified properties are flattened into one text block, one line per
                            // property: name, the ##LEPSPOABREAK## separator, old value,
                            // separator, new value. A property named Title changed from A to B
                            // gives Title##LEPSPOABREAK##A##LEPSPOABREAK##B and a line break. Null
                            // values leave their slot empty.
                            if (objUsers.ModifiedProperties != null)
                            {
                                string strTempSeperator = "##LEPSPOABREAK##";

                                foreach (ModifiedProperties modifiedProperty in objUsers.ModifiedProperties)
                                {
                                    strModifiedProperties += modifiedProperty.Name?.ToString();
                                    strModifiedProperties += strTempSeperator;
                                    if (modifiedProperty.OldValue != null)
                                    {
                                        strModifiedProperties += modifiedProperty.OldValue?.ToString();
                                    }
                                    strModifiedProperties += strTempSeperator;
                                    if (modifiedProperty.NewValue != null)
                                    {
                                        strModifiedProperties += modifiedProperty.NewValue?.ToString();
                                    }
                                    strModifiedProperties += System.Environment.NewLine;
                                }
                            }

                            // A second copy of the properties goes in as JSON. It stays empty when
                            // there are none.
                            string strModifiedPropertiesJson = string.Empty;
                            if (objUsers.ModifiedProperties != null && objUsers.ModifiedProperties.Length > 0)
                            {
                                strModifiedPropertiesJson = new JavaScriptSerializer().Serialize(objUsers.ModifiedProperties);
                            }

                            // Read after the mapping, so it holds the item type the branches
                            // chose, not the one in the JSON.
                            var itemType = objUsers.ItemType;

                            var workLoad = string.Empty;

                            // This workload label, taken from the record's type, is what O365_MAIN
                            // and O365_MAIN_Tha store as Component. The raw Workload text goes to
                            // O365_EVENT_DETAILS.Workload separately.
                            if (objUsers is OneDriveAuditData)
                            {
                                workLoad = "OneDrive";
                            }
                            else if (objUsers is AzureADAuditData)
                            {
                                workLoad = "Azure Active Directory";
                            }
                            else if (objUsers is SkypeAuditData)
                            {
                                workLoad = "Skype For Business";
                            }
                            else if (objUsers is TeamsAuditData)
                            {
                                workLoad = "Microsoft Teams";
                            }

                            // CreationTime.ToLocalTime is what goes into CreationTime and _When,
                            // so stored times are in the local zone of the machine running this
                            // code. These log lines show the value before and after that
                            // conversion.
                            string timeStampStr = objUsers.CreationTime.ToString();
                            string localTimeStampStr = objUsers.CreationTime.ToLocalTime().ToString();

                            errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Timestamp received in Audit Object: " + timeStampStr);
                            errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Local Timestamp received in Audit Object: " + localTimeStampStr);

                            // Logging the invariant form has its own try, so a conversion error
                            // only adds a log line and never stops the insert.
                            try
                            {
                                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Local Timestamp received in Audit Object in yyyy-MM-dd format: " + objUsers.CreationTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                            }
                            catch (Exception e)
                            {
                                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "error in converting dataTime to Local Timestamp received in Audit Object, Exception: " + e.ToString());
                            }

                            // strCriticality holds the detail text that goes into the _What
                            // column: Item3 when present, otherwise the label in Item1, with each
                            // single quote turned into a backtick. The criticality itself is
                            // Item2.
                            string strCriticality = string.IsNullOrEmpty(tuple.Item3) ? tuple.Item1.Replace("'", "`") : tuple.Item3.Replace("'", "`");

                            // A detail of exactly 'DefaultCase' is replaced by the record's whole
                            // JSON text, with single quotes turned into backticks.
                            if (strCriticality == "DefaultCase")
                            {
                                strCriticality = json.Replace("'", "`");
                            }

                            try
                            {
                                // The batch inserts into three tables inside a T-SQL TRY block
                                // whose CATCH is empty. An error there, such as a stored EventId
                                // clashing with a primary key, is handled inside SQL Server, so
                                // ExecuteNonQuery does not throw. Rows inserted by earlier
                                // statements of the batch stay, because the transaction lines are
                                // commented out.
                                using (SqlCommand sqlCmd = new SqlCommand())
                                {
                                    sqlCmd.Connection = sqlCon;
                                    // O365_MAIN and O365_MAIN_Tha get the same values: EventID
                                    // @p9, Component @p40, DomainName @p6, ObjectName and
                                    // ObjectPath both @p16, _When @p1, _Where @p0, _Who @p30,
                                    // _What @p38, Operation @p36, Criticality @p37 and
                                    // SourceFileName @p24. The Tha copy also starts its four alert
                                    // status columns empty and sets AlertStatus and status_alert
                                    // to 'N/A'.
                                    string strQuery =
                                        "-- IF NOT EXISTS (Select ID from SPOA_MAIN where EventId = @p9)\r\n" +
                                        "                                                        begin Try\r\n" +
                                        "\t                                                       --Begin Transaction\r\n" +
                                        "\t\t                                                      INSERT INTO O365_EVENT_DETAILS ([ClientIP],[CreationTime],[CustomEvent],[DestinationFileExtension],\r\n" +
                                        "                                                                                              [DestinationFileName],[DestinationRelativeURL],[DomainName],\r\n" +
                                        "                                                                                              [EventData],[EventSource],[EventId],[ItemType],[ListId],\r\n" +
                                        "                                                                                              [ListItemUniqueId],[MachineDomainInfo],[MachineId],\r\n" +
                                        "                                                                                              [ModifiedProperties],[ObjectId],[Operation],[OrganisationId],[RecordType],\r\n" +
                                        "                                                                                              [ResultStatus],[SharingType],[Site],[SourceFileExtension],\r\n" +
                                        "                                                                                              [SourceFileName],[SourceName],[SourceRelativeUrl],[TargetUserOrGroupName],\r\n" +
                                        "                                                                                              [TargetUserOrGroupType],[UserAgent],[UserId],[UserKey],[UserSharedWith],[UserType],[Version],[Workload],[ModifiedPropertiesJson])\r\n" +
                                        "                                                                                       VALUES(@p0,@p1,@p2,@p3,\r\n" +
                                        "                                                                                              @p4,@p5,@p6,\r\n" +
                                        "                                                                                              @p7,@p8,@p9,@p10,@p11,\r\n" +
                                        "                                                                                              @p12,@p13,@p14,\r\n" +
                                        "                                                                                              @p15,@p16,@p17,@p18,@p19,\r\n" +
                                        "                                                                                              @p20,@p21,@p22,@p23,\r\n" +
                                        "                                                                                              @p24,@p25,@p26,@p27,@p28,\r\n" +
                                        "                                                                                              @p29,@p30,@p31,@p32,@p33,@p34,@p35, @p39);\r\n" +
                                        "                                                               INSERT INTO O365_MAIN ([EventID], [Component], [DomainName], [ObjectName], [ObjectClass], [ObjectPath], [_When], [_Where], [_Who], [_What], [Operation], [Criticality], [SourceFileName])\r\n" +
                                        "                                                                                        VALUES (@p9, @p40, @p6, @p16, @p10,@p16, @p1, @p0, @p30, @p38, @p36, @p37, @p24);\r\n" +
                                        "                                                                --Start_To Add Tha table for Alerts\r\n" +
                                        "                                                               INSERT INTO O365_MAIN_Tha ([EventID], [Component], [DomainName], [ObjectName], [ObjectClass], [ObjectPath], [_When], [_Where], [_Who], [_What], [Operation], [Criticality], [SourceFileName],[AOBH_NorAlert_Status],[AOBH_ThreAlert_Status],[AER_NorAlert_Status],[AER_ThreAlert_Status],[AlertStatus],[status_alert])\r\n" +
                                        "                                                                                        VALUES (@p9, @p40, @p6, @p16, @p10,@p16, @p1, @p0, @p30, @p38, @p36, @p37, @p24, N'', N'', N'', N'',N'N/A',N'N/A');\r\n" +
                                        "                                                                --End_To Add Tha table for Alerts\r\n" +
                                        "\t                                                        --commit transaction;\r\n" +
                                        "                                                        end try\r\n" +
                                        "                                                        begin catch\r\n" +
                                        "\t                                                        --rollback transaction;\r\n" +
                                        "                                                        end catch";
                                    // Element n is bound to @pn by the loop below, so adding or
                                    // removing an element means renumbering the SQL. String values
                                    // have single quotes replaced with backticks, and
                                    // OneDrive-only fields are empty strings for other types.
                                    // ListId and ListItemUniqueId are always NULL; Site is NULL
                                    // unless present. Fields read without a null check, such as
                                    // UserId, UserKey, UserType, Version and RecordType, throw
                                    // when missing, and the inner catch only logs that.
                                    object[] queryValues = new object[] {
                                                          (string.IsNullOrEmpty(objUsers.ClientIP) ? "N/A" : objUsers.ClientIP.Replace("'", "`")) //0
                                                        , objUsers.CreationTime.ToLocalTime() //1
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).CustomEvent != null ? ((OneDriveAuditData)objUsers).CustomEvent.Replace("'", "`") : "" //2
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).DestinationFileExtension != null ? ((OneDriveAuditData)objUsers).DestinationFileExtension.Replace("'", "`") : ""//3
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).DestinationFileName != null ? ((OneDriveAuditData)objUsers).DestinationFileName.Replace("'", "`") : ""//4
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).DestinationRelativeUrl != null ? ((OneDriveAuditData)objUsers).DestinationRelativeUrl.Replace("'", "`") : ""//5
                                                        , objUsers.DomainName.Replace("'", "`") //6
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).EventData != null ? ((OneDriveAuditData)objUsers).EventData.Replace("'", "`") : ""//7
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).EventSource != null ? ((OneDriveAuditData)objUsers).EventSource.Replace("'", "`") : ""//8
                                                        , objUsers.Id.ToString().Replace("'", "`") //9
                                                        , itemType?.Replace("'", "`") ?? "" //10
                                                        , DBNull.Value //11
                                                        , DBNull.Value //12
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).MachineDomainInfo != null ? ((OneDriveAuditData)objUsers).MachineDomainInfo.Replace("'", "`") : ""//13
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).MachineId != null ? ((OneDriveAuditData)objUsers).MachineId.Replace("'", "`") : ""//14
                                                        , strModifiedProperties.Replace("'", "`") //15
                                                        , objUsers.ObjectId.Replace("'", "`") //16
                                                        , objUsers.Operation.Replace("'", "`") //17
                                                        , objUsers.OrganizationId.ToString().Replace("'", "`") //18
                                                        , objUsers.RecordType.Replace("'", "`") //19
                                                        , objUsers.ResultStatus != null ? objUsers.ResultStatus.Replace("'", "`") : "" //20
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).SharingType != null ? ((OneDriveAuditData)objUsers).SharingType.Replace("'", "`") : "" //21
                                                        , (objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).Site != null) ? (object)((OneDriveAuditData)objUsers).Site.ToString().Replace("'", "`") : DBNull.Value //22
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).SourceFileExtension != null ? ((OneDriveAuditData)objUsers).SourceFileExtension.Replace("'", "`") : "" //23
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).SourceFileName != null ? ((OneDriveAuditData)objUsers).SourceFileName.Replace("'", "`") : ""//24
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).SourceName != null ? ((OneDriveAuditData)objUsers).SourceName.Replace("'", "`") : "" //25
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).SourceRelativeUrl != null ? ((OneDriveAuditData)objUsers).SourceRelativeUrl.Replace("'", "`") : ""//26
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).TargetUserOrGroupName != null ? ((OneDriveAuditData)objUsers).TargetUserOrGroupName.Replace("'", "`") : "" //27
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).TargetUserOrGroupType != null ? ((OneDriveAuditData)objUsers).TargetUserOrGroupType.Replace("'", "`") : "" //28
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).UserAgent != null ? ((OneDriveAuditData)objUsers).UserAgent.Replace("'", "`") : "" //29
                                                        , objUsers.UserId.Replace("'", "`") //30
                                                        , objUsers.UserKey.Replace("'", "`") //31
                                                        , objUsers is OneDriveAuditData && ((OneDriveAuditData)objUsers).UserSharedWith != null ? ((OneDriveAuditData)objUsers).UserSharedWith.Replace("'", "`") : "" //32
                                                        , objUsers.UserType.Replace("'", "`") //33
                                                        , objUsers.Version.Replace("'", "`") //34
                                                        , objUsers.Workload.Replace("'", "`") //35
                                                        , tuple.Item1.Replace("'", "`") //36
                                                        , tuple.Item2.Replace("'", "`") //37
                                                        , strCriticality //38
                                                        , strModifiedPropertiesJson.Replace("'", "`") //39
                                                        , workLoad };  //40
                                    sqlCmd.CommandText = strQuery;
                                    // The loop index doubles as the parameter number, so the array
                                    // order is the binding.
                                    for (int i = 0; i < queryValues.Length; i++)
                                    {
                                        // AddWithValue infers each SQL type from the .NET value,
                                        // and a null element is sent as DBNull. CreationTime goes
                                        // in as a DateTime and the rest as text, which SQL Server
                                        // converts for the uniqueidentifier Site column and the
                                        // int Version column.
                                        sqlCmd.Parameters.AddWithValue("@p" + i, queryValues[i] ?? DBNull.Value);
                                    }
                                    // The logged text is the SQL with parameter names, not their
                                    // values.
                                    errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Audit data Object Query for file: " + backupDumpFilePath + "is :" + strQuery);

                                    // The connection is reopened if something closed it between
                                    // records, since the same connection serves the whole file.
                                    if (sqlCon.State != ConnectionState.Open)
                                    {
                                        sqlCon.Open();
                                    }

                                    // The affected-row count is added, then one more. Any record
                                    // that reaches this point therefore counts toward the success
                                    // message, even if the batch's CATCH absorbed every insert.
                                    totalRowsUpdated += sqlCmd.ExecuteNonQuery();
                                    totalRowsUpdated += 1;

                                    sqlCmd.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors in building or running this record's insert are only
                                // logged. They do not write the failure message that the outer
                                // per-record catch writes.
                                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Exception caught while Writing data to SQL3, Exception : " + ex.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors earlier in the record's handling, such as a null ObjectId or
                            // a failed deserialisation, are logged and passed to
                            // WriteLogToRegistry under 'Changes' and DT_INST. The loop then moves
                            // on to the next record.
                            errorAndLog.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSql", DateTime.Now, ex.Message, ex.StackTrace);
                            errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Exception caught while Writing data to SQL2, Exception : " + ex.ToString());

                            // The timestamp joins an invariant yyyy/MM/dd date with the current
                            // culture's long time, so only the time part varies with locale.
                            string currentDate_dd = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                            string strMessage_dd = "Data insertion failed on : " + currentDate_dd + "\n Reason : " + ex.Message;
                            errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", strMessage_dd);
                        }
                    }

                    // The connection is closed before the success message is recorded, so that
                    // step holds no database connection.
                    sqlCon.Close();
                    sqlCon.Dispose();

                    // Successfully Updated the Service
                    if (totalRowsUpdated > 0)
                    {
                        // Recorded when at least one record reached its insert, even if other
                        // records of the file failed.
                        string currentDate_dd = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                        string strMessage_dd = "Data insertion successful on : " + currentDate_dd;
                        errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", strMessage_dd);
                    }

                    GC.Collect();
                }

                // Deletion comes after the loop and does not depend on per-record failures. The
                // file survives only when an exception escapes to the catch below.
                if (File.Exists(backupDumpFilePath))
                {
                    File.Delete(backupDumpFilePath);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and recorded first. A move that throws below, because the
                // name is already taken in SqlFailed, then cannot hide it, and the caller, which
                // logs the exception, keeps the file where it is.
                errorAndLog.WriteLog(LogType.Error, "SqlUtility", "WriteXmlToSql", DateTime.Now, ex.Message, ex.StackTrace);
                errorAndLog.WriteErrorLogs(sourceDomainInfo.DomainName, "Exception caught while Writing data to SQL, Exception1 : " + ex.ToString());
                string currentDate_dd = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                string strMessage_dd = "Connection failed on : " + currentDate_dd + ".Reason : " + ex.Message;
                errorAndLog.WriteLogToRegistry("Changes", sourceDomainInfo.DomainName, "DT_INST", strMessage_dd);
                // On an outer failure, such as a connection error or an unreadable file, the dump
                // file is moved into a SqlFailed subfolder so it is kept for another attempt. A
                // file already inside SqlFailed is left in place, so nesting never deepens, and a
                // file that is already gone has nothing to keep.
                FileInfo fInfo = new FileInfo(backupDumpFilePath);
                if (fInfo.Exists && !fInfo.DirectoryName.EndsWith("SqlFailed", StringComparison.OrdinalIgnoreCase))
                {
                    if (!Directory.Exists(fInfo.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed"))
                    {
                        Directory.CreateDirectory(fInfo.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed");
                    }
                    File.Move(backupDumpFilePath, fInfo.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed" + Path.DirectorySeparatorChar + fInfo.Name);
                }
            }
        }
        
        /// <summary>
        /// Returns 'Group' when the operation contains 'group' in any case, and 'User' otherwise.
        /// The Target count check assigns the value already held, so Target does not change the
        /// result. A null Operation or Target throws.
        /// </summary>
        private string GetAzureAdItemType(AzureADAuditData objAuditData)
        {
            string itemType = "User";

            if (objAuditData.Target.Count > 0)
            {
                itemType = "User";
            }

            if (objAuditData.Operation.ToLower().Contains("group"))
            {
                itemType = "Group";
            }

            return itemType;
        }

        /// <summary>
        /// Substitutes the catalog name for each ##DATABASE_NAME## token in the schema script. A
        /// script with no token comes back unchanged.
        /// </summary>
        private static string GetDbCreationString(string initialCatalog)
        {
            string sql = m_strDbCreationString;

            sql = sql.Replace("##DATABASE_NAME##", initialCatalog);

            return sql;
        }

        /// <summary>
        /// Returns the schema script that ValidateSqlConnection runs after USE. Each object is
        /// guarded by an existence check, so the script works on an empty or an existing catalog.
        /// It covers two full-text catalogs, the four tables O365_MAIN, O365_MAIN_Tha,
        /// O365_EVENT_DETAILS and AllEnvTempTable, and a descending time index on each. EventID is
        /// the clustered primary key of the first three tables, so one record id is stored at most
        /// once per table.
        /// </summary>
        private static string m_strDbCreationString
        {
            get
            {
                // For tables that already exist, the ELSE branches add missing columns instead of
                // recreating anything. AlertStatus and status_alert are added together, only when
                // AlertStatus is absent. The EXTSHAREO365 columns added that way get a 'Processed'
                // default, so existing rows hold NULL while new inserts that omit them, as
                // WriteXmlToSql's do, get 'Processed'. In freshly created tables these columns
                // have no default and stay NULL.
                return "IF NOT EXISTS (SELECT * FROM sysfulltextcatalogs ftc WHERE ftc.name = N'index_O365_event_details')\r\n" +
                    "                        CREATE FULLTEXT CATALOG [index_O365_event_details]WITH ACCENT_SENSITIVITY = ON\r\n" +
                    "                        AUTHORIZATION [dbo];\r\n" +
                    "\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sysfulltextcatalogs ftc WHERE ftc.name = N'index_O365_main')\r\n" +
                    "                        CREATE FULLTEXT CATALOG [index_O365_main]WITH ACCENT_SENSITIVITY = ON\r\n" +
                    "                        AUTHORIZATION [dbo];\r\n" +
                    "\r\n" +
                    "                        SET ANSI_NULLS ON;\r\n" +
                    "                        SET QUOTED_IDENTIFIER ON;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[O365_MAIN]') AND type in (N'U'))\r\n" +
                    "                        BEGIN\r\n" +
                    "                        CREATE TABLE [dbo].[O365_MAIN](\r\n" +
                    "\t                        [ID] [int] IDENTITY(1,1) NOT NULL,\r\n" +
                    "\t                        [EventID] [uniqueidentifier] NOT NULL,\r\n" +
                    "\t                        [DomainName] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [ObjectName] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [ObjectClass] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [ObjectPath] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [_When] [datetime] NOT NULL,\r\n" +
                    "\t                        [_Where] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [_Who] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [_What] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [Operation] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [Criticality] [nvarchar](10) NOT NULL,\r\n" +
                    "\t                        [SourceFileName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [Component] [nvarchar](50) NOT NULL,\r\n" +
                    "                         CONSTRAINT [PK_O365_MAIN] PRIMARY KEY CLUSTERED \r\n" +
                    "                        (\r\n" +
                    "\t                        [EventID] ASC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n" +
                    "                        ) ON [PRIMARY]\r\n" +
                    "                        END;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[O365_MAIN]') AND name = N'IX_O365_MAIN')\r\n" +
                    "                        CREATE NONCLUSTERED INDEX [IX_O365_MAIN] ON [dbo].[O365_MAIN] \r\n" +
                    "                        (\r\n" +
                    "\t                        [_When] DESC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];\r\n" +
                    "                      --Start_To Add Tha table for Alerts                        \r\n" +
                    "                        SET ANSI_NULLS ON;\r\n" +
                    "                        SET QUOTED_IDENTIFIER ON;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[O365_MAIN_Tha]') AND type in (N'U'))\r\n" +
                    "                        BEGIN\r\n" +
                    "                        CREATE TABLE [dbo].[O365_MAIN_Tha](\r\n" +
                    "\t                        [ID] [int] IDENTITY(1,1) NOT NULL,\r\n" +
                    "\t                        [EventID] [uniqueidentifier] NOT NULL,\r\n" +
                    "\t                        [DomainName] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [ObjectName] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [ObjectClass] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [ObjectPath] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [_When] [datetime] NOT NULL,\r\n" +
                    "\t                        [_Where] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [_Who] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [_What] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [Operation] [nvarchar](max) NOT NULL,\r\n" +
                    "\t                        [Criticality] [nvarchar](10) NOT NULL,\r\n" +
                    "\t                        [SourceFileName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [Component] [nvarchar](50) NOT NULL,\r\n" +
                    "                            [AOBH_NorAlert_Status] [nvarchar](max) NULL,\r\n" +
                    "                            [AOBH_ThreAlert_Status] [nvarchar](max) NULL,\r\n" +
                    "                            [AER_NorAlert_Status] [nvarchar](max) NULL,\r\n" +
                    "                            [AER_ThreAlert_Status] [nvarchar](max) NULL,\r\n" +
                    "                            [AlertStatus]  [nvarchar](max) NULL,\r\n" +
                    "\t\t\t\t\t\t\t[status_alert] [nvarchar](256) NULL,\r\n" +
                    "                            [EXTSHAREO365_NorAlert_Status] nvarchar(max) NULL,\r\n" +
                    "                            [EXTSHAREO365_ThreAlert_Status] nvarchar(max) NULL \r\n" +
                    "                         CONSTRAINT [PK_O365_MAIN_Tha] PRIMARY KEY CLUSTERED \r\n" +
                    "                        (\r\n" +
                    "\t                        [EventID] ASC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n" +
                    "                        ) ON [PRIMARY]\r\n" +
                    "                        END\r\n" +
                    "                        ELSE\r\n" +
                    "                        IF NOT EXISTS (SELECT [name] FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[O365_MAIN_Tha]') AND [name] = N'AlertStatus'  ) BEGIN ALTER TABLE [dbo].[O365_MAIN_Tha] ADD [AlertStatus] nvarchar(max) NULL ,[status_alert] nvarchar(256) NULL END\r\n" +
                    "                        IF NOT EXISTS(SELECT [name] FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[O365_MAIN_Tha]') AND [name] = N'EXTSHAREO365_ThreAlert_Status' )\r\n" +
                    "                        BEGIN\r\n" +
                    "                        ALTER TABLE [O365_MAIN_Tha] ADD [EXTSHAREO365_NorAlert_Status] nvarchar(max) NULL DEFAULT  'Processed', [EXTSHAREO365_ThreAlert_Status] nvarchar(max) NULL DEFAULT  'Processed'\r\n" +
                    "                        END;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[O365_MAIN_Tha]') AND name = N'IX_O365_MAIN_tha')\r\n" +
                    "                        CREATE NONCLUSTERED INDEX [IX_O365_MAIN_Tha] ON [dbo].[O365_MAIN_Tha] \r\n" +
                    "                        (\r\n" +
                    "\t                        [_When] DESC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];\r\n" +
                    "                      --End_To Add Tha table for Alerts\r\n" +
                    "                        SET ANSI_NULLS ON;\r\n" +
                    "                        SET QUOTED_IDENTIFIER ON;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[O365_EVENT_DETAILS]') AND type in (N'U'))\r\n" +
                    "                        BEGIN\r\n" +
                    "                        CREATE TABLE [dbo].[O365_EVENT_DETAILS](\r\n" +
                    "\t                        [ID] [int] IDENTITY(1,1) NOT NULL,\r\n" +
                    "\t                        [ClientIP] [nvarchar](max) NULL,\r\n" +
                    "\t                        [CreationTime] [datetime] NOT NULL,\r\n" +
                    "\t                        [CustomEvent] [nvarchar](max) NULL,\r\n" +
                    "\t                        [DestinationFileExtension] [nvarchar](max) NULL,\r\n" +
                    "\t                        [DestinationFileName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [DestinationRelativeURL] [nvarchar](max) NULL,\r\n" +
                    "\t                        [DomainName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [EventData] [nvarchar](max) NULL,\r\n" +
                    "\t                        [EventSource] [nvarchar](max) NULL,\r\n" +
                    "\t                        [EventId] [uniqueidentifier] NOT NULL,\r\n" +
                    "\t                        [ItemType] [nvarchar](max) NULL,\r\n" +
                    "\t                        [ListId] [uniqueidentifier] NULL,\r\n" +
                    "\t                        [ListItemUniqueId] [uniqueidentifier] NULL,\r\n" +
                    "\t                        [MachineDomainInfo] [nvarchar](max) NULL,\r\n" +
                    "\t                        [MachineId] [nvarchar](max) NULL,\r\n" +
                    "\t                        [ModifiedProperties] [nvarchar](max) NULL,\r\n" +
                    "\t                        [ObjectId] [nvarchar](max) NULL,\r\n" +
                    "\t                        [Operation] [nvarchar](max) NULL,\r\n" +
                    "\t                        [OrganisationId] [nvarchar](max) NULL,\r\n" +
                    "\t                        [RecordType] [nvarchar](max) NULL,\r\n" +
                    "\t                        [ResultStatus] [nvarchar](max) NULL,\r\n" +
                    "\t                        [SharingType] [nvarchar](max) NULL,\r\n" +
                    "\t                        [Site] [uniqueidentifier] NULL,\r\n" +
                    "\t                        [SourceFileExtension] [nvarchar](max) NULL,\r\n" +
                    "\t                        [SourceFileName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [SourceName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [SourceRelativeUrl] [nvarchar](max) NULL,\r\n" +
                    "\t                        [TargetUserOrGroupName] [nvarchar](max) NULL,\r\n" +
                    "\t                        [TargetUserOrGroupType] [nvarchar](max) NULL,\r\n" +
                    "\t                        [UserAgent] [nvarchar](max) NULL,\r\n" +
                    "\t                        [UserId] [nvarchar](max) NULL,\r\n" +
                    "\t                        [UserKey] [nvarchar](max) NULL,\r\n" +
                    "\t                        [UserSharedWith] [nvarchar](max) NULL,\r\n" +
                    "\t                        [UserType] [nvarchar](max) NULL,\r\n" +
                    "\t                        [Version] [int] NULL,\r\n" +
                    "\t                        [Workload] [nvarchar](max) NULL,\r\n" +
                    "\t                        [ModifiedPropertiesJson] [nvarchar](max) NULL,\r\n" +
                    "                            [EXTSHAREO365_NorAlert_Status] nvarchar(max) NULL,\r\n" +
                    "                            [EXTSHAREO365_ThreAlert_Status] nvarchar(max) NULL \r\n" +
                    "                         CONSTRAINT [PK_Table] PRIMARY KEY CLUSTERED \r\n" +
                    "                        (\r\n" +
                    "\t                        [EventId] ASC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n" +
                    "                        ) ON [PRIMARY]\r\n" +
                    "                         END\r\n" +
                    "                        ELSE\r\n" +
                    "                        IF NOT EXISTS(SELECT [name] FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[O365_EVENT_DETAILS]') AND [name] = N'EXTSHAREO365_ThreAlert_Status' )\r\n" +
                    "                        BEGIN\r\n" +
                    "                        ALTER TABLE [O365_EVENT_DETAILS] ADD [EXTSHAREO365_NorAlert_Status] nvarchar(max) NULL DEFAULT  'Processed', [EXTSHAREO365_ThreAlert_Status] nvarchar(max) NULL DEFAULT  'Processed'\r\n" +
                    "                        END;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[O365_EVENT_DETAILS]') AND name = N'IX_O365_EVENT_DETAILS')\r\n" +
                    "                        CREATE NONCLUSTERED INDEX [IX_O365_EVENT_DETAILS] ON [dbo].[O365_EVENT_DETAILS] \r\n" +
                    "                        (\r\n" +
                    "\t                        [CreationTime] DESC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];\r\n" +
                    "\r\n" +
                    "                        SET ANSI_NULLS ON;\r\n" +
                    "                        SET QUOTED_IDENTIFIER ON;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[AllEnvTempTable]') AND type in (N'U'))\r\n" +
                    "                        BEGIN\r\n" +
                    "                        CREATE TABLE [dbo].[AllEnvTempTable](\r\n" +
                    "\t                        [Component] [nvarchar](8) NULL,\r\n" +
                    "\t                        [ObjectName] [nvarchar](1024) NULL,\r\n" +
                    "\t                        [ObjectType] [nvarchar](128) NULL,\r\n" +
                    "\t                        [Who] [nvarchar](256) NULL,\r\n" +
                    "\t                        [_When] [datetime] NULL,\r\n" +
                    "\t                        [Operation] [nvarchar](128) NULL,\r\n" +
                    "\t                        [What] [nvarchar](max) NULL,\r\n" +
                    "\t                        [_Where] [nvarchar](256) NULL,\r\n" +
                    "\t                        [Severity] [nvarchar](16) NULL,\r\n" +
                    "\t                        [ServerName] [nvarchar](256) NULL\r\n" +
                    "                        ) ON [PRIMARY]\r\n" +
                    "                        END;\r\n" +
                    "                        IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[dbo].[AllEnvTempTable]') AND name = N'ClustIndex-AllEnvTempTable-_When')\r\n" +
                    "                        CREATE CLUSTERED INDEX [ClustIndex-AllEnvTempTable-_When] ON [dbo].[AllEnvTempTable] \r\n" +
                    "                        (\r\n" +
                    "\t                        [_When] DESC\r\n" +
                    "                        )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY];";
            }
        }
    }
}
