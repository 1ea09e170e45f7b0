/*
 * Runs as an invisible Windows Forms window that hosts BackgroundWorker loops forming a tenant
 * audit pipeline driven by registry settings. QueueTenants checks each registered domain's
 * per-component license status, writes a registry reason for each component it will not audit, and
 * queues the rest in m_domainInfoWaitQueue. bgWPAuditO365_DoWork moves queued domains onto
 * dedicated audit threads up to a registry-configured limit. AuditSite_SiteAuditingComplete writes
 * each finished audit's data to a .dat dump file and queues the domain in m_auditFinishWaitQueue,
 * which bgWPAddToSql_DoWork loads into SQL. bgWPAddFromFile_DoWork retries dumps parked in each
 * tenant's SqlFailed folder, and bgWPLicenseChecker_DoWork refreshes licensed user counts, while
 * the two queues, the under-audit list and the running-thread count are shared across these
 * threads under locks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Globalization;

namespace O365Audit
{
    /// <summary>
    /// Subclasses Form only to host its workers; the designer settings in InitializeComponent keep
    /// it hidden, and nothing in this class draws on it or handles input.
    /// </summary>
    public class O365BG : Form
    {
        #region Constructor
        /// <summary>
        /// Order matters here: InitializeComponent creates the BackgroundWorker instances, and the
        /// logger, registry settings and shared collections must all exist before any
        /// RunWorkerAsync call, because each worker reads them as soon as it starts on a
        /// thread-pool thread.
        /// </summary>
        public O365BG()
        {
            InitializeComponent();

            m_errorAndLog = new ErrorAndLog(DateTime.Now, false);
            // Both settings are read once here and read again on every five-second cycle of
            // bgWPAuditO365_DoWork, so registry changes take effect without restarting the
            // process.
            m_nMaxDegreeOfParallelism = RegistryUtility.GetMaxDegreeOfParallelism(m_errorAndLog);
            m_nWaitInterval = RegistryUtility.GetWaitInterval(m_errorAndLog);
            // Each Lazy creates its collection with the default constructor on first Value access;
            // the wrapper objects made here are also used as lock objects by the workers.
            m_domainInfoWaitQueue = new Lazy<WaitingQueue<SourceDomainInfo>>();
            m_auditFinishWaitQueue = new Lazy<WaitingQueue<SourceDomainInfo>>();

            m_strTenantsUnderAudit = new Lazy<List<string>>();

            //Start the workes
            bgWPPrepareForAudit.RunWorkerAsync();
            bgWPAuditO365.RunWorkerAsync();
            // bgWPAddToSql and bgWPAddFromFile are the only workers with RunWorkerCompleted
            // handlers, which start them again if their DoWork ever ends.
            bgWPAddToSql.RunWorkerAsync();
            bgWPAddFromFile.RunWorkerAsync();
            bgWPLicenseChecker.RunWorkerAsync();

        }
        #endregion

        #region Properties
        /// <summary>
        /// Shared logger created with the form's start time; each audit thread gets its own
        /// ErrorAndLog instead, built in bgWPAuditO365_DoWork.
        /// </summary>
        private ErrorAndLog m_errorAndLog { get; set; }
        private DateTime m_dtLastLicenseCheckedTime { get; set; }
        /// <summary>
        /// Time of the last launch pass that actually dequeued work; its default of
        /// DateTime.MinValue makes the first interval check in bgWPAuditO365_DoWork pass at once.
        /// </summary>
        private DateTime m_dtLastEnqueueTime { get; set; }
        /// <summary>
        /// Upper bound on concurrent audit threads, compared against m_nThreadRunningCount; for
        /// example with a limit of 3 and 1 thread running, one launch pass starts at most 2 more.
        /// </summary>
        private int m_nMaxDegreeOfParallelism { get; set; }
        /// <summary>
        /// Minutes that must pass after a launch pass before the next one; the check uses
        /// TotalMinutes of the elapsed time.
        /// </summary>
        private int m_nWaitInterval { get; set; }
        /// <summary>
        /// Domains waiting for an audit thread; QueueTenants enqueues and bgWPAuditO365_DoWork
        /// dequeues, and both lock on this Lazy wrapper object rather than on its Value.
        /// </summary>
        private Lazy<WaitingQueue<SourceDomainInfo>> m_domainInfoWaitQueue { get; set; }
        /// <summary>
        /// Finished audits whose dump files wait for bgWPAddToSql_DoWork; the enqueue in the
        /// completion handler and the dequeue in the SQL worker both lock on the queue instance
        /// (Value).
        /// </summary>
        private Lazy<WaitingQueue<SourceDomainInfo>> m_auditFinishWaitQueue { get; set; }
        /// <summary>
        /// Names of domains whose audit thread has started and not fully finished; guarded,
        /// together with m_nThreadRunningCount, by locking on this Lazy wrapper.
        /// </summary>
        private Lazy<List<string>> m_strTenantsUnderAudit { get; set; }
        /// <summary>
        /// Audit threads counted as running; raised when a thread is launched and lowered only by a
        /// non-partial completion, never below zero.
        /// </summary>
        private int m_nThreadRunningCount { get; set; }
        #endregion

        #region BackgroundWorker DoWork Methods

        /// <summary>
        /// Keeps preparing list of domains waiting to be audited.
        /// </summary>
        private void bgWPPrepareForAudit_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs forever; QueueTenants catches its own exceptions, so a failed pass simply waits
            // one minute (60000 ms) and the next pass starts over with a fresh domain list.
            while (true)
            {
                QueueTenants();
                Thread.Sleep(60000);
                continue;
            }
        }

        /// <summary>
        /// Makes one pass over the registered domains. A domain already waiting in the queue or
        /// under audit is skipped; otherwise its license status decides which components are
        /// audited, and it is queued only when its tenant folder and tenant .dat file exist and at
        /// least one licensed, configured component remains. One try covers the whole loop, so an
        /// exception for one domain ends the pass and the remaining domains wait for the next
        /// minute.
        /// </summary>
        private void QueueTenants()
        {
            try
            {
                foreach (string strDomain in RegistryUtility.GetDomainList(m_errorAndLog))
                {
                    m_errorAndLog.WriteErrorLogs(strDomain, "Queue Tenants Initiated for domain : " + strDomain);
                    {
                        SourceDomainInfo domainInfoToEnqueue = null;
                        bool blAuditStarted = false;

                        //To ensure that we don't enqueue duplicate entries for postponed domains.
                        if (m_domainInfoWaitQueue.Value.Count > 0)
                        {
                            // A match here leaves domainInfoToEnqueue non-null, which both skips
                            // the license work below and keeps the cleanup block off, since
                            // blDataTableInsertion then stays false.
                            domainInfoToEnqueue = m_domainInfoWaitQueue.Value.Find(site => site.DomainName == strDomain);
                        }

                        // A tenant with a running audit is also skipped, so one tenant never has
                        // two audit threads at once. The list is shared with the audit threads,
                        // so every use of it, and of the running count, holds its lock.
                        lock (m_strTenantsUnderAudit)
                        {
                            blAuditStarted = m_strTenantsUnderAudit.Value.Contains(strDomain);
                        }
                        // The cleanup block at the end runs only when this flag is true, that is
                        // when the domain was queued for an audit that inserts into its tables.
                        bool blDataTableInsertion = false;

                        if (domainInfoToEnqueue == null && !blAuditStarted)
                        {
                            // Settings are read from the registry on every pass, so changes to
                            // credentials, configured components or license state are picked up
                            // within a minute.
                            domainInfoToEnqueue = RegistryUtility.GetSourceDomainInfo(strDomain, m_errorAndLog, false);
                            bool blOD = false, blAD = false, blSkype = false, blTeams = false;
                            foreach (ComponentWiseLicenseStatus CLS in domainInfoToEnqueue.ComponentWiseLicenseStatus)
                            {
                                // An entry with component None carries a tenant-wide status. Every
                                // branch of this switch ends in continue, which applies to the
                                // foreach, so such an entry never reaches the per-component
                                // switches below; expired support, license or trial writes the
                                // same reason to all four AG_COMM values.
                                if (CLS.ComponentName == LicensedComponent.None)
                                {
                                    switch (CLS.ReasonForInvalid)
                                    {
                                        case LicenseStatus.SupportExpired:
                                            // Each reason message starts with the local date as
                                            // year/month/day with slashes, fixed by the invariant
                                            // culture, followed by the long time in the current
                                            // culture.
                                            string strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : Support has Expired. Please contact sales@vendor.example";

                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_AD", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_OD", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_SKYPE", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_TEAMS", strReasonForNotAuditingLicenseValid);
                                            continue;
                                        case LicenseStatus.LicenseExpired:
                                            strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : License Expired. Please contact sales@vendor.example";

                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_AD", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_OD", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_SKYPE", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_TEAMS", strReasonForNotAuditingLicenseValid);
                                            continue;
                                        case LicenseStatus.TrialExpired:
                                            strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : Trial has Expired. Please contact sales@vendor.example";

                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_AD", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_OD", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_SKYPE", strReasonForNotAuditingLicenseValid);
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_TEAMS", strReasonForNotAuditingLicenseValid);
                                            continue;
                                        default:
                                            continue;
                                    }
                                }

                                // Maps the component to its registry value suffix; a component
                                // outside these four leaves the suffix empty, so its messages go
                                // to the plain AG_COMM value.
                                string strValueNameSuffix = "";
                                switch (CLS.ComponentName)
                                {
                                    case LicensedComponent.AzureAD:
                                        strValueNameSuffix = "_AD";
                                        break;
                                    case LicensedComponent.OneDrive:
                                        strValueNameSuffix = "_OD";
                                        break;
                                    case LicensedComponent.Skype:
                                        strValueNameSuffix = "_SKYPE";
                                        break;
                                    case LicensedComponent.Teams:
                                        strValueNameSuffix = "_TEAMS";
                                        break;
                                }

                                // Invalid statuses are written under the component's own value
                                // name, and only LicenseValid sets a flag; for example a OneDrive
                                // entry with NoLicenseFound writes AG_COMM_OD and leaves blOD
                                // false.
                                switch (CLS.ReasonForInvalid)
                                {
                                    case LicenseStatus.EnabledUsersExceedLicCount:
                                        string strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        strReasonForNotAuditingLicenseValid += ".Reason : Not tracking changes as number of enabled users has exceeded the number of licensed users. Please contact sales@vendor.example";
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                        break;

                                    case LicenseStatus.LicenseExpired:
                                        strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        strReasonForNotAuditingLicenseValid += ".Reason : License Expired. Please contact sales@vendor.example";
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                        break;

                                    case LicenseStatus.NoLicenseFound:
                                        strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        strReasonForNotAuditingLicenseValid += ".Reason : No License Found. Please contact sales@vendor.example";
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                        break;

                                    // Unlike the cases above, SupportExpired and TrialExpired
                                    // write to the fixed AG_COMM_AD, AG_COMM_OD and AG_COMM_SKYPE
                                    // values rather than using the suffix.
                                    case LicenseStatus.SupportExpired:
                                        strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        strReasonForNotAuditingLicenseValid += ".Reason : Support has Expired. Please contact sales@vendor.example";
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_AD", strReasonForNotAuditingLicenseValid);
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_OD", strReasonForNotAuditingLicenseValid);
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_SKYPE", strReasonForNotAuditingLicenseValid);
                                        break;

                                    case LicenseStatus.TrialExpired:
                                        strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                        strReasonForNotAuditingLicenseValid += ".Reason : Trial has Expired. Please contact sales@vendor.example";
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_AD", strReasonForNotAuditingLicenseValid);
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_OD", strReasonForNotAuditingLicenseValid);
                                        m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM_SKYPE", strReasonForNotAuditingLicenseValid);
                                        break;

                                    case LicenseStatus.LicenseValid:
                                        if (CLS.ComponentName == LicensedComponent.AzureAD)
                                        {
                                            blAD = true;
                                        }
                                        else if (CLS.ComponentName == LicensedComponent.OneDrive)
                                        {
                                            blOD = true;
                                        }
                                        else if (CLS.ComponentName == LicensedComponent.Skype)
                                        {
                                            blSkype = true;
                                        }
                                        else if (CLS.ComponentName == LicensedComponent.Teams)
                                        {
                                            blTeams = true;
                                        }
                                        break;
                                }
                            }

                            // Queues only when at least one component is licensed and both
                            // credentials are non-empty. Otherwise the else branch records invalid
                            // reasons per component; when licenses are valid but a credential is
                            // missing, no LicenseValid case exists there, so nothing new is
                            // written.
                            if ((blOD || blAD || blSkype || blTeams) && !string.IsNullOrEmpty(domainInfoToEnqueue.ClientID) && !string.IsNullOrEmpty(domainInfoToEnqueue.SecretKey))
                            {
                                string CurDir = Common.ExecutionPath;
                                // Tenant folders sit beside the executable's folder: a trailing
                                // separator is ensured, GetParent then returns the executable's
                                // folder itself, and Parent goes one level up. For example an
                                // execution path of C:\App\bin gives C:\App\ followed by the
                                // converted domain name and "(Office 365)".
                                string TenantFolder = (Directory.GetParent(CurDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? CurDir : CurDir + Path.DirectorySeparatorChar).Parent).FullName
                                    + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(Office 365)";

                                // Both the tenant folder and its "(Office 365).dat" file must
                                // exist; if either is missing the domain is skipped this pass with
                                // no reason written.
                                if (Directory.Exists(TenantFolder))
                                {
                                    if (File.Exists(TenantFolder + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(Office 365).dat"))
                                    {
                                        // ConfiguredComponents is taken before the flags are
                                        // cleared, so the HasFlag checks below read the configured
                                        // components, not the partly stripped value.
                                        ComponentToAudit ConfiguredComponents = domainInfoToEnqueue.ComponentsToAudit;

                                        // Each unlicensed component is removed from
                                        // ComponentsToAudit only if it was configured. Example:
                                        // configured AzureAD and OneDrive with only OneDrive
                                        // licensed clears AzureAD, leaves OneDrive, and the domain
                                        // is still queued.
                                        if (!blOD)
                                        {
                                            if (ConfiguredComponents.HasFlag(ComponentToAudit.OneDrive))
                                                domainInfoToEnqueue.ComponentsToAudit &= ~ComponentToAudit.OneDrive;
                                        }
                                        if (!blAD)
                                        {
                                            if (ConfiguredComponents.HasFlag(ComponentToAudit.AzureAD))
                                                domainInfoToEnqueue.ComponentsToAudit &= ~ComponentToAudit.AzureAD;
                                        }
                                        if (!blSkype)
                                        {
                                            if (ConfiguredComponents.HasFlag(ComponentToAudit.Skype))
                                                domainInfoToEnqueue.ComponentsToAudit &= ~ComponentToAudit.Skype;
                                        }
                                        if (!blTeams)
                                        {
                                            if (ConfiguredComponents.HasFlag(ComponentToAudit.Teams))
                                                domainInfoToEnqueue.ComponentsToAudit &= ~ComponentToAudit.Teams;
                                        }

                                        // A domain left with none of the four components after the
                                        // stripping is dropped without a message and considered
                                        // again on the next pass.
                                        if (domainInfoToEnqueue.ComponentsToAudit.HasFlag(ComponentToAudit.AzureAD) || domainInfoToEnqueue.ComponentsToAudit.HasFlag(ComponentToAudit.OneDrive) || domainInfoToEnqueue.ComponentsToAudit.HasFlag(ComponentToAudit.Skype) || domainInfoToEnqueue.ComponentsToAudit.HasFlag(ComponentToAudit.Teams))
                                        {
                                            // Locks the Lazy wrapper, the same object
                                            // bgWPAuditO365_DoWork locks when it dequeues;
                                            // blDataTableInsertion becomes true only after Enqueue
                                            // has returned.
                                            lock (m_domainInfoWaitQueue)
                                            {
                                                m_errorAndLog.WriteErrorLogs(strDomain, "Before Enqueuing Domain for auditing: " + strDomain);
                                                m_domainInfoWaitQueue.Value.Enqueue(domainInfoToEnqueue);
                                                blDataTableInsertion = true;
                                                m_errorAndLog.WriteErrorLogs(strDomain, "After Enqueuing Domain for auditing: " + strDomain);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reached when no component is licensed or a credential is empty;
                                // only reasons are recorded and the domain is not queued, so it is
                                // tried again on the next one-minute pass.
                                foreach (ComponentWiseLicenseStatus CLS in domainInfoToEnqueue.ComponentWiseLicenseStatus)
                                {
                                    // Each component gets its own suffix, as in the switch above;
                                    // any other component stays under "_OD".
                                    string strValueNameSuffix = (CLS.ComponentName == LicensedComponent.AzureAD) ? "_AD" : (CLS.ComponentName == LicensedComponent.Skype) ? "_SKYPE" : (CLS.ComponentName == LicensedComponent.Teams) ? "_TEAMS" : "_OD";
                                    switch (CLS.ReasonForInvalid)
                                    {
                                        case LicenseStatus.EnabledUsersExceedLicCount:
                                            string strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : Not tracking changes as number of enabled users has exceeded the number of licensed users. Please contact sales@vendor.example";
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                            break;

                                        case LicenseStatus.LicenseExpired:
                                            strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : License Expired. Please contact sales@vendor.example";
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                            break;

                                        case LicenseStatus.NoLicenseFound:
                                            strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : No License Found. Please contact sales@vendor.example";
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                            break;

                                        case LicenseStatus.SupportExpired:
                                            strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : Support has Expired. Please contact sales@vendor.example";
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                            break;

                                        case LicenseStatus.TrialExpired:
                                            strReasonForNotAuditingLicenseValid = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                                            strReasonForNotAuditingLicenseValid += ".Reason : Trial has Expired. Please contact sales@vendor.example";
                                            m_errorAndLog.WriteLogToRegistry("AG_COMM", strDomain, "AG_COMM" + strValueNameSuffix, strReasonForNotAuditingLicenseValid);
                                            break;
                                    }
                                }
                            }
                        }

                        // Old-record cleanup runs only on a pass that queued this domain, for a
                        // domain with a SQL connection string, and once 24 hours have passed since
                        // LastOldRecordsCleanupTime. Example: a last cleanup at 09:00 and a pass
                        // the next day at 08:59 gives about 23.98 hours, so nothing runs until a
                        // pass at or after 09:00.
                        if (domainInfoToEnqueue != null && blDataTableInsertion && domainInfoToEnqueue.SqlConnectionString != null)
                        {
                            DateTime dtCurrent = DateTime.Now;
                            if (dtCurrent.Subtract(domainInfoToEnqueue.LastOldRecordsCleanupTime).TotalHours >= 24)
                            {
                                try
                                {
                                    // The two procedures take different names for the same tenant,
                                    // DomainName for the first and Modern_DomainName for the
                                    // second; a failure in either is logged and the domain loop
                                    // carries on.
                                    SqlUtility.ExecuteCleanUpProcedures(domainInfoToEnqueue.SqlConnectionString, domainInfoToEnqueue.DomainName, m_errorAndLog);
                                    SqlUtility.ExecuteCleanUpProceduresPredefinedTHa(domainInfoToEnqueue.SqlConnectionString, domainInfoToEnqueue.Modern_DomainName, m_errorAndLog);
                                }
                                catch (Exception exc)
                                {
                                    m_errorAndLog.WriteLog(LogType.Error, "Office365Audit", "AddSiteCollection", DateTime.Now, exc.Message, exc.StackTrace);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                m_errorAndLog.WriteLog(LogType.Error, "Office365Audit", "QueueTenants", DateTime.Now, exc.Message, exc.StackTrace);
            }
        }

        /// <summary>
        /// Keeps starting another audit thread either in case previous thread finished the auditing to get next site collection info or was postponed for some time as some other thread is running on same..
        /// </summary>
        private void bgWPAuditO365_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every five seconds: if m_nWaitInterval minutes have passed since the last launch
            // pass, audits are launched until the running count reaches the limit or the queue is
            // empty, then the limit and interval are reloaded. Example: with an interval of 10 and
            // a last launch at 10:00, checks at 10:05 do nothing and the first check at or after
            // 10:10 launches.
            while (true)
            {
                DateTime dtCurrent = DateTime.Now;
                if (dtCurrent.Subtract(m_dtLastEnqueueTime).TotalMinutes >= m_nWaitInterval)
                {
                    // With no free slot this loop does not run and m_dtLastEnqueueTime is left
                    // alone, so the next five-second check tries again.
                    while (m_nThreadRunningCount < m_nMaxDegreeOfParallelism)
                    {
                        if (m_domainInfoWaitQueue.Value.Count > 0)
                        {
                            // The timestamp moves only when something is dequeued, so an empty
                            // queue never delays the next launch.
                            m_dtLastEnqueueTime = dtCurrent;
                            SourceDomainInfo domainInfo = null;
                            lock (m_domainInfoWaitQueue)
                            {
                                domainInfo = m_domainInfoWaitQueue.Value.Dequeue();
                            }
                            if (domainInfo != null)
                            {
                                // Each audit gets its own ErrorAndLog stamped with this pass's
                                // time.
                                AuditSite auditSite = new AuditSite(domainInfo, new ErrorAndLog(m_dtLastEnqueueTime, true));

                                // Start and end dates come from the registry at launch time; after
                                // a full successful run the completion handler writes dates back
                                // through SetStartAndEndDate for the next audit.
                                auditSite.SourceDomainInfo.StartDate = RegistryUtility.GetStartDate(domainInfo.DomainName,m_errorAndLog);
                                auditSite.SourceDomainInfo.EndDate = RegistryUtility.GetEndDate(domainInfo.DomainName,m_errorAndLog);

                                // The handler is attached before the thread starts, so a
                                // completion raised as soon as the thread runs is still handled.
                                auditSite.AuditComplete += new AuditSite.AuditCompleteHandler(AuditSite_SiteAuditingComplete);
                                // The domain is marked as under audit before its thread starts.
                                // This keeps QueueTenants from queuing it again. The counter goes
                                // up on this loop's thread and down in the completion handler,
                                // which runs on whichever thread raises AuditComplete; both change
                                // under one lock, as they do there.
                                lock (m_strTenantsUnderAudit)
                                {
                                    m_strTenantsUnderAudit.Value.Add(domainInfo.DomainName);
                                    m_nThreadRunningCount += 1;
                                }

                                m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Starting Auditing Thread for respective component.");

                                // A dedicated Thread, not the thread pool, runs AuditOffice365; no
                                // reference to it is kept, and the completion handler is the only
                                // place that frees its slot.
                                Thread thrToAuditO365 = new Thread(new ThreadStart(auditSite.AuditOffice365));
                                thrToAuditO365.Start();
                            }
                            domainInfo = null;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // A full collection is forced after every launch pass that got past the
                    // interval check, whether or not anything was launched.
                    GC.Collect();
                }

                // The limit is reloaded on every cycle, so lowering it stops new launches while
                // threads already running carry on.
                m_nMaxDegreeOfParallelism = RegistryUtility.GetMaxDegreeOfParallelism(m_errorAndLog);
                int nNewTime = RegistryUtility.GetWaitInterval(m_errorAndLog);
                if (nNewTime != m_nWaitInterval)
                {
                    m_nWaitInterval = nNewTime;
                }
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Actions taken after finishing the auditing for single site.
        /// </summary>
        private void AuditSite_SiteAuditingComplete(object sender, AuditFinishEventArgs e)
        {
            // Runs on whichever thread raises AuditComplete, not on this form's thread. The sender
            // is cast to SourceDomainInfo; any other sender leaves domainInfo null, the first use
            // throws, and only the general error log records it. A partial completion keeps the
            // domain in the under-audit list and keeps its slot counted, so it is not queued again
            // and the parallelism limit still counts it.
            SourceDomainInfo domainInfo = null;
            try
            {
                domainInfo = (sender as SourceDomainInfo);

                m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Auditing Complete action called for respective component.");

                if (!e.IsPartial)
                {
                    // The slot and the domain name are released before the SQL and file work
                    // below, so they are freed even when that work throws or the run was not a
                    // success.
                    lock (m_strTenantsUnderAudit)
                    {
                        if (m_nThreadRunningCount > 0)
                            m_nThreadRunningCount -= 1;
                        m_strTenantsUnderAudit.Value.Remove(domainInfo.DomainName);
                    }
                }

                using (SqlUtility sqlUtility = new SqlUtility(m_errorAndLog))
                {
                    string strError = string.Empty;
                    if (domainInfo.SqlConnectionString != null)
                    {
                        if (strError != string.Empty)
                        {
                            m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Error in Audit Complete action while Validating SQL connection: " + strError);
                        }
                    }

                    // Only a successful run with at least one collected item produces a dump file;
                    // a successful run with an empty collection only writes the start and end
                    // dates back, and only when it is not partial.
                    if (e.Success)
                    {
                        // Local completion time, in the same year/month/day plus long time form as
                        // the reason messages.
                        string CurrentDateTime = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();

                        if (e.AuditDataJSONCollection.Count > 0)
                        {
                            // Stamps the tenant's Changes registry value with the completion time
                            // before the dump file is written.
                            m_errorAndLog.WriteLogToRegistry("Changes", domainInfo.DomainName, "Changes", CurrentDateTime);
                            Thread.Sleep(1000);

                            // The file name is the local time down to ten-thousandths of a second,
                            // so 13:45:07.1234 gives a name ending in _13_45_07_1234.dat, placed
                            // under the tenant's DT_INST_FAILD folder, which is created on first
                            // use.
                            string CurrentDateTimeFileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffff", CultureInfo.InvariantCulture);
                            string CurDir = Common.ExecutionPath;
                            string BasePath = (Directory.GetParent(CurDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? CurDir : CurDir + Path.DirectorySeparatorChar).Parent).FullName
                                   + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(domainInfo.DomainName) + "(Office 365)" + Path.DirectorySeparatorChar + "DT_INST_FAILD";

                            if (!Directory.Exists(BasePath))
                            {
                                Directory.CreateDirectory(BasePath);
                            }

                            domainInfo.BackupDumpFileBaseName = BasePath + Path.DirectorySeparatorChar + CurrentDateTimeFileName + ".dat";

                            if (domainInfo != null && e.AuditDataJSONCollection.Count > 0)
                            {                              

                                // BackupDumpFileBaseName is set before this call, which receives
                                // the domain inside AuditFinishData together with its collected
                                // data; afterwards the name is forced to end in .dat.
                                sqlUtility.AddDataToXMLFile(new AuditFinishData
                                {
                                    SourceDomainInfo = domainInfo,
                                    AuditData = e.AuditDataJSONCollection
                                });

                                if (!domainInfo.BackupDumpFileBaseName.EndsWith(".dat"))
                                {
                                    domainInfo.BackupDumpFileBaseName = domainInfo.BackupDumpFileBaseName + ".dat";
                                }

                                // The domain object itself is queued, so bgWPAddToSql_DoWork works
                                // on this same instance and disposes it only when DataIsPartial is
                                // false.
                                lock (m_auditFinishWaitQueue.Value)
                                {
                                    m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Pushing domain info structure in Audit finish wait queue.");
                                    m_auditFinishWaitQueue.Value.Enqueue(domainInfo);
                                }
                            }
                        }
                        if (!e.IsPartial)
                        {
                            // Only a full run writes the dates back, so a partial run leaves the
                            // registry date range unchanged.
                            RegistryUtility.SetStartAndEndDate( domainInfo.DomainName,  domainInfo.EndDate,  domainInfo.EndDate, m_errorAndLog);
                        }
                    }
                    else
                    {
                        m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Audit finish even argument was not succeded , so SQL utility section not called up!");
                    }
                }

                if (e != null)
                {
                    e = null;
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                if (domainInfo != null)
                {
                    m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Exception encountered in Auditing completed action: " + ex.ToString());
                }
                m_errorAndLog.WriteLog(LogType.Error, "Form1", "AuditSite_SiteAuditingComplete", DateTime.Now, ex.Message, ex.StackTrace);
            }
            GC.Collect();
        }
        /// <summary>
        /// Appends a framed entry to ActivityLogs.txt only when the C:\O365ErrorLogs folder already
        /// exists; the folder is never created. Both catch clauses swallow everything, the second
        /// one catching non-CLS exceptions, so this method never throws into the worker loops that
        /// call it.
        /// </summary>
        public void WriteErrorLogsLocal(string strLog)
        {
            try
            {
                string strFlPath = @"C:\O365ErrorLogs";
                if (Directory.Exists(strFlPath))
                {
                    strFlPath += Path.DirectorySeparatorChar + "ActivityLogs.txt";
                    string strAppendText = "-------------------------------Error------------------------\n";
                    strAppendText += strLog;
                    strAppendText += "\n-----------------------------Error-----------------------------\n\n";
                    File.AppendAllText(strFlPath, strAppendText);
                }
            }
            catch (Exception ex)
            {
            }
            catch
            {
            }
        }
        /// <summary>
        /// Worker thread for bgWPAddToSql, keeps checking for xml files and adds data to sql db.
        /// </summary>
        private void bgWPAddToSql_DoWork(object sender, DoWorkEventArgs e)
        {
            // One endless loop drains m_auditFinishWaitQueue and then sleeps 10 seconds. The
            // empty-queue message is written once, when the worker starts. Three levels of catch
            // keep failures inside the loop and log them locally, and the RunWorkerCompleted
            // handler restarts the worker if DoWork still ends.
            try
            {
                if (m_auditFinishWaitQueue.Value.Count == 0)
                {
                    m_errorAndLog.WriteLog(LogType.Error, "Form1.cs", "bgWPAddToSql_DoWork_CountNull", DateTime.Now, "Audit finish wait queue size is 0 in Add to SQL thread", "");
                }
                while (true)
                {
                    try
                    {
                        while (m_auditFinishWaitQueue.Value.Count > 0)
                        {
                            try
                            {
                                SourceDomainInfo domainInfo = null;
                                lock (m_auditFinishWaitQueue.Value)
                                {
                                    domainInfo = m_auditFinishWaitQueue.Value.Dequeue();
                                }
                                if (domainInfo.BackupDumpFilePath != null)
                                {
                                    // Files are taken from the front of BackupDumpFilePath and
                                    // removed after each attempt, whether it succeeded, failed
                                    // validation or threw, so the list shrinks by one per file; a
                                    // listed file that no longer exists is just dropped from the
                                    // list.
                                    while (domainInfo.BackupDumpFilePath.Count != 0)
                                    {
                                        string strFilePath = string.Empty;
                                        try
                                        {
                                            strFilePath = domainInfo.BackupDumpFilePath[0];

                                            m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Processing file in Add to SQL worker thread: " + strFilePath);

                                            if (File.Exists(strFilePath))
                                            {
                                                m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "File found in Add to SQL worker thread: " + strFilePath);

                                                // The connection string is reloaded from the
                                                // registry for every file, so a changed setting also
                                                // applies to dumps already queued; the comparison
                                                // ignores case.
                                                string strCurrentSqlConnectionString = domainInfo.SqlConnectionString;
                                                string strSqlConnectionString = RegistryUtility.GetSourceDomainInfo(domainInfo.DomainName, m_errorAndLog, true).SqlConnectionString;
                                                if (!strCurrentSqlConnectionString.Equals(strSqlConnectionString, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    domainInfo.SqlConnectionString = strSqlConnectionString;
                                                }
                                                string strSqlError = string.Empty;
                                                // When validation fails the dump is kept for
                                                // bgWPAddFromFile_DoWork: a non-empty file moves to
                                                // a SqlFailed subfolder beside it, and an empty one
                                                // is deleted.
                                                if (SqlUtility.ValidateSqlConnection(domainInfo.SqlConnectionString, ref strSqlError, m_errorAndLog))
                                                {
                                                    using (SqlUtility sqlUtility = new SqlUtility(m_errorAndLog))
                                                    {
                                                        m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Validate SQL connection Success in Add to SQL worker thread, Writing data to SQL.");
                                                        sqlUtility.WriteXmlToSql(domainInfo, strFilePath, m_errorAndLog);
                                                        sqlUtility.Dispose();
                                                    }
                                                }
                                                else
                                                {
                                                    m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "Validate SQL connection failed in Add to SQL worker thread, Error: " + strSqlError);
                                                    FileInfo fl = new FileInfo(strFilePath);
                                                    if (fl.Length > 0)
                                                    {
                                                        if (!Directory.Exists(fl.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed"))
                                                        {
                                                            Directory.CreateDirectory(fl.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed");
                                                        }
                                                        File.Move(strFilePath, fl.DirectoryName + Path.DirectorySeparatorChar + "SqlFailed" + Path.DirectorySeparatorChar + fl.Name);
                                                    }
                                                    else
                                                    {
                                                        fl.Delete();
                                                    }
                                                }
                                                // After a validated write the dump is deleted here;
                                                // if WriteXmlToSql throws, this step is skipped and
                                                // the file stays in DT_INST_FAILD, where
                                                // bgWPAddFromFile_DoWork moves it to SqlFailed the
                                                // next time it starts.
                                                if (File.Exists(strFilePath))
                                                {
                                                    File.Delete(strFilePath);
                                                }
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "bgWPAddToSql_DoWork_1 , Exception: " + exc.ToString());
                                            m_errorAndLog.WriteLog(LogType.Error, "Form1.cs", "bgWPAddToSql_DoWork_1", DateTime.Now, exc.Message, exc.StackTrace);
                                        }
                                        if (!string.IsNullOrEmpty(strFilePath))
                                        {
                                            domainInfo.BackupDumpFilePath.Remove(strFilePath);
                                        }
                                    }
                                    // Only a complete result is disposed; a partial one is left as
                                    // it is.
                                    if (!domainInfo.DataIsPartial)
                                    {
                                        domainInfo.Dispose();
                                        domainInfo = null;
                                    }
                                }
                                else
                                {
                                    m_errorAndLog.WriteErrorLogs(domainInfo.DomainName, "XML dumping path encountered null in Add to SQL worker thread!");
                                }
                                GC.Collect();
                            }
                            catch (Exception exc)
                            {
                                WriteErrorLogsLocal("Exception inner loop in Add to SQL Do Work(), Exception: " + exc.StackTrace.ToString());
                                m_errorAndLog.WriteLog(LogType.Error, "Form1.cs", "bgWPAddToSql_DoWork", DateTime.Now, exc.Message, exc.StackTrace);
                            }
                            catch
                            {
                                WriteErrorLogsLocal("Default Exception inner loop in Add to SQL Do Work()");
                            }
                        }
                        // Once the queue is empty, one collection and a ten-second pause come
                        // before the next check.
                        GC.Collect();
                        Thread.Sleep(10000);
                    }
                    catch (Exception exc)
                    {
                        WriteErrorLogsLocal("Exception outer loop in Add to SQL Do Work(), Exception: " + exc.StackTrace.ToString());
                    }
                    catch
                    {
                        WriteErrorLogsLocal("Default Exception Outer loop in Add to SQL Do Work()");
                    }
                }
            }
            catch (Exception exc)
            {
                WriteErrorLogsLocal("Exception in most outer loop in Add to SQL Do Work(), Exception: " + exc.StackTrace.ToString());
            }
            catch
            {
                WriteErrorLogsLocal("Exception in most outer loop in Add to SQL Do Work()");
            }
        }



        private void bgWPLicenseChecked_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// At start, moves every .dat dump left directly in each tenant's DT_INST_FAILD folder into
        /// its SqlFailed subfolder; GetFiles is not recursive, so files already in SqlFailed stay
        /// where they are. Then, every 10 seconds, it retries each tenant's SqlFailed dumps against
        /// SQL for tenants with at least one licensed component. A restart through
        /// bgWPAddFromFile_RunWorkerCompleted repeats the startup move.
        /// </summary>
        private void bgWPAddFromFile_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //Move all the previously failed files to SqlFailed
                try
                {
                    foreach (string strDomain in RegistryUtility.GetDomainList(m_errorAndLog))
                    {
                        // The trailing separator is trimmed and then added back, so the base
                        // directory matches the one QueueTenants builds whichever way
                        // ExecutionPath ends.
                        string CurDir = Common.ExecutionPath.TrimEnd(Path.DirectorySeparatorChar);
                        string strBaseDir = (Directory.GetParent(CurDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? CurDir : CurDir + Path.DirectorySeparatorChar).Parent).FullName + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(Office 365)" + Path.DirectorySeparatorChar + "DT_INST_FAILD" + Path.DirectorySeparatorChar;
                        if (Directory.Exists(strBaseDir))
                        {
                            if (!Directory.Exists(strBaseDir + Path.DirectorySeparatorChar + "SqlFailed"))
                                Directory.CreateDirectory(strBaseDir + Path.DirectorySeparatorChar + "SqlFailed");
                            string[] fileEntries = Directory.GetFiles(strBaseDir, "*.dat");
                            foreach (string strFile in fileEntries)
                            {
                                FileInfo fl = new FileInfo(strFile);
                                File.Move(strFile, strBaseDir + Path.DirectorySeparatorChar + "SqlFailed" + Path.DirectorySeparatorChar + fl.Name);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    m_errorAndLog.WriteLog(LogType.Error, "Form1.cs", "bgWPAddFromFile_DoWork_1", DateTime.Now, exc.Message, exc.StackTrace);
                }


                while (true)
                {
                    try
                    {
                        foreach (string strDomain in RegistryUtility.GetDomainList(m_errorAndLog))
                        {
                            try
                            {
                               
                                string CurDir = Common.ExecutionPath.TrimEnd(Path.DirectorySeparatorChar);
                                string strBaseDir = (Directory.GetParent(CurDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? CurDir : CurDir + Path.DirectorySeparatorChar).Parent).FullName + Path.DirectorySeparatorChar + Common.AlterUrlToFileName(strDomain) + "(Office 365)" + Path.DirectorySeparatorChar + "DT_INST_FAILD" + Path.DirectorySeparatorChar + "SqlFailed";
                                if (Directory.Exists(strBaseDir))
                                {
                                    string[] fileEntries = Directory.GetFiles(strBaseDir, "*.dat");
                                    Regex myRegex = new Regex("https://", RegexOptions.IgnoreCase);
                                    if (myRegex.Matches(strDomain).Count > 1)
                                        continue;
                                    if (strDomain.EndsWith("(Office 365)", StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }
                                    SourceDomainInfo domainInfo = RegistryUtility.GetSourceDomainInfo(strDomain, m_errorAndLog, false);
                                    bool blOD = false, blAD = false, blSkype = false, blTeams = false;
                                    // Only LicenseValid counts here; the component None and every
                                    // invalid status are ignored, and no registry reason is
                                    // written.
                                    foreach (ComponentWiseLicenseStatus CLS in domainInfo.ComponentWiseLicenseStatus)
                                    {
                                        if (CLS.ComponentName == LicensedComponent.AzureAD && CLS.ReasonForInvalid == LicenseStatus.LicenseValid)
                                            blAD = true;

                                        if (CLS.ComponentName == LicensedComponent.OneDrive && CLS.ReasonForInvalid == LicenseStatus.LicenseValid)
                                            blOD = true;

                                        if (CLS.ComponentName == LicensedComponent.Skype && CLS.ReasonForInvalid == LicenseStatus.LicenseValid)
                                            blSkype = true;

                                        if (CLS.ComponentName == LicensedComponent.Teams && CLS.ReasonForInvalid == LicenseStatus.LicenseValid)
                                            blTeams = true;
                                    }

                                    if (blOD || blAD || blSkype || blTeams)
                                    {
                                        // The domain's dump list is replaced with the files found
                                        // in SqlFailed, and each is retried in turn.
                                        domainInfo.BackupDumpFilePath = fileEntries.ToList();
                                        
                                        using (SqlUtility sqlUtility = new SqlUtility(m_errorAndLog))
                                        {
                                            foreach (string strXmlFile in domainInfo.BackupDumpFilePath)
                                            {
                                                try
                                                {
                                                    FileInfo fl = new FileInfo(strXmlFile);
                                                    if (fl.Length > 0)
                                                    {
                                                        // Skips a file whose exact path is still listed by a
                                                        // domain of the same name waiting in
                                                        // m_auditFinishWaitQueue.
                                                        if (m_auditFinishWaitQueue.Value.Find(itm => itm.DomainName == strDomain && itm.BackupDumpFilePath.Contains(strXmlFile)) != null)
                                                            continue;

                                                        string strSqlError = string.Empty;
                                                        string strCurrentSqlConnectionString = domainInfo.SqlConnectionString;
                                                        // As in the SQL worker, the connection string is
                                                        // reloaded from the registry for every file.
                                                        string strSqlConnectionString = RegistryUtility.GetSourceDomainInfo(domainInfo.DomainName, m_errorAndLog, true).SqlConnectionString;
                                                        if (!strCurrentSqlConnectionString.Equals(strSqlConnectionString, StringComparison.OrdinalIgnoreCase))
                                                        {
                                                            domainInfo.SqlConnectionString = strSqlConnectionString;
                                                        }
                                                        // A failed validation leaves the file in SqlFailed
                                                        // for the next ten-second pass, while an empty file
                                                        // is deleted instead of retried.
                                                        if (SqlUtility.ValidateSqlConnection(domainInfo.SqlConnectionString, ref strSqlError, m_errorAndLog))
                                                        {
                                                            sqlUtility.WriteXmlToSql(domainInfo, strXmlFile, m_errorAndLog);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        fl.Delete();
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                    m_errorAndLog.WriteLog(LogType.Error, "Form1.cs", "bgWPAddFromFile_DoWork_3", DateTime.Now, "Error in dump file : " + strXmlFile + Environment.NewLine + exc.Message, exc.StackTrace);
                                                }
                                            }
                                            sqlUtility.Dispose();
                                            GC.Collect();
                                        }
                                       
                                    }
                                    // Disposed for every domain that gets this far, whether or not
                                    // any files were retried.
                                    domainInfo.Dispose();
                                    domainInfo = null;
                                }
                            }
                            catch (Exception exc)
                            {
                                m_errorAndLog.WriteLog(LogType.Error, "Form1.cs", "bgWPAddFromFile_DoWork_2", DateTime.Now, exc.Message, exc.StackTrace);
                            }
                        }
                        GC.Collect();
                        Thread.Sleep(10000);
                    }
                    catch (Exception exc)
                    {
                        WriteErrorLogsLocal("Exception inner caught in Add From File Do work function, Exception: " + exc.StackTrace.ToString());
                    }
                    catch
                    {
                        WriteErrorLogsLocal("Exception inner caught in Add From File Do work function");
                    }
                }
            }
            catch (Exception exc)
            {
                WriteErrorLogsLocal("Exception outer caught in Add From File Do work function, Exception: " + exc.StackTrace.ToString());
            }
            catch
            {
                WriteErrorLogsLocal("Exception outer caught in Add From File Do work function");
            }
        }
        /// <summary>
        /// Once a minute, for each domain, refreshes the licensed user count when 720 minutes (12
        /// hours) have passed since LicensedUsersCheckTime. Example: a check at 08:00 is next due
        /// at 20:00 and runs on the first one-minute tick at or after it. The new check time is
        /// written to the registry even when the count is skipped for missing credentials. This
        /// loop has no try/catch, and this worker has no RunWorkerCompleted handler.
        /// </summary>
        private void bgWPLicenseChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                foreach (string strDomain in RegistryUtility.GetDomainList(m_errorAndLog))
                {
                    DateTime dtCurrent = DateTime.Now;
                    SourceDomainInfo domainInfo = RegistryUtility.GetSourceDomainInfo(strDomain, m_errorAndLog, true);
                    if (dtCurrent.Subtract(domainInfo.LicensedUsersCheckTime).TotalMinutes >= 720)
                    {
                        domainInfo.LicensedUsersCheckTime = dtCurrent;
                        GetNumberOfUsersForDomains(domainInfo);
                        // The time is stored as MM/dd/yyyy HH:mm:ss in the invariant culture;
                        // GetNumberOfUsersForDomains has just written the same text, since the
                        // invariant culture's default DateTime format has that form.
                        RegistryUtility.SetUserUpdateTime(domainInfo.DomainName, domainInfo.LicensedUsersCheckTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), m_errorAndLog);
                    }
                    domainInfo = null;
                }
                GC.Collect();
                Thread.Sleep(1000 * 60);
            }
        }
        /// <summary>
        /// Counts licensed users through LicenseHelper with the domain's client ID, secret and
        /// Modern_DomainName, then stores the count as a string in the registry together with the
        /// check time; without both credentials nothing is written here.
        /// </summary>
        private void GetNumberOfUsersForDomains(SourceDomainInfo sourceDomainInfo)
        {
            if (!string.IsNullOrEmpty(sourceDomainInfo.ClientID) && !string.IsNullOrEmpty(sourceDomainInfo.SecretKey))
            {
                int nTotalLicensedUsers = LicenseHelper.GetLicensedUserCountModernAuth(
                    sourceDomainInfo.ClientID,
                    sourceDomainInfo.SecretKey,
                    sourceDomainInfo.Modern_DomainName,
                    m_errorAndLog);
                RegistryUtility.SetUserCount(sourceDomainInfo.DomainName, nTotalLicensedUsers.ToString(), m_errorAndLog);
                RegistryUtility.SetUserUpdateTime(sourceDomainInfo.DomainName, sourceDomainInfo.LicensedUsersCheckTime.ToString(CultureInfo.InvariantCulture), m_errorAndLog);
            }
            GC.Collect();
        }
        /// <summary>
        /// Logs a faulted run's stack trace locally and starts the worker again. DoWork never sets
        /// Cancel, so Cancelled stays false and every completion leads to a restart.
        /// </summary>
        private void bgWPAddFromFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                WriteErrorLogsLocal("Error Encountered in bgWPAddFromFile worker thread, Error: " + e.Error.StackTrace.ToString());
            }
            if (!e.Cancelled)
            {
                bgWPAddFromFile.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Same restart rule as bgWPAddFromFile_RunWorkerCompleted, applied to the SQL worker.
        /// </summary>
        private void bgWPAddToSql_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                WriteErrorLogsLocal("Error Encountered in bgWPAddToSql worker thread, Error: " + e.Error.StackTrace.ToString());
            }
            if (!e.Cancelled)
            {
                bgWPAddToSql.RunWorkerAsync();
            }
        }
        #endregion

        #region Back end code for windows form designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;

         private System.ComponentModel.BackgroundWorker bgWPPrepareForAudit;
        private System.ComponentModel.BackgroundWorker bgWPAuditO365;
        private System.ComponentModel.BackgroundWorker bgWPAddToSql;
        private System.ComponentModel.BackgroundWorker bgWPLicenseChecked;
        private System.ComponentModel.BackgroundWorker bgWPAddFromFile;
        private System.ComponentModel.BackgroundWorker bgWPLicenseChecker;
        /// <summary>
        /// Creates the six workers and wires their handlers; only bgWPAddToSql and bgWPAddFromFile
        /// get RunWorkerCompleted handlers. The form settings make the window invisible: zero
        /// client size, opacity 0, minimized, placed off-screen at -2000,-2000, with no taskbar
        /// entry or icon.
        /// </summary>
        private void InitializeComponent()
        {
            this.bgWPPrepareForAudit = new System.ComponentModel.BackgroundWorker();
            this.bgWPAuditO365 = new System.ComponentModel.BackgroundWorker();
            this.bgWPAddToSql = new System.ComponentModel.BackgroundWorker();
            this.bgWPLicenseChecked = new System.ComponentModel.BackgroundWorker();
            this.bgWPAddFromFile = new System.ComponentModel.BackgroundWorker();
            this.bgWPLicenseChecker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // bgWPPrepareForAudit
            // 
            this.bgWPPrepareForAudit.WorkerReportsProgress = true;
            this.bgWPPrepareForAudit.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPPrepareForAudit_DoWork);
            // 
            // bgWPAuditO365
            // 
            this.bgWPAuditO365.WorkerReportsProgress = true;

            this.bgWPAuditO365.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPAuditO365_DoWork);
            // 
            // bgWPAddToSql
            // 
            this.bgWPAddToSql.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPAddToSql_DoWork);
            this.bgWPAddToSql.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWPAddToSql_RunWorkerCompleted);
            // 
            // bgWPLicenseChecked
            // 
            this.bgWPLicenseChecked.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPLicenseChecked_DoWork);
            // 
            // bgWPAddFromFile
            // 
            this.bgWPAddFromFile.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPAddFromFile_DoWork);
            this.bgWPAddFromFile.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWPAddFromFile_RunWorkerCompleted);
            // 
            // bgWPLicenseChecker
            // 
            this.bgWPLicenseChecker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWPLicenseChecker_DoWork);
            // 
            // O365BG
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Location = new System.Drawing.Point(-2000, -2000);
            this.Name = "O365BG";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
        #endregion
    }
}
