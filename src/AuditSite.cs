/*
 * Pulls Office 365 Management Activity API audit records for one tenant and hands them to the host
 * in batches through the AuditComplete event. AuditOffice365 asks CWebHook.RetrieveContent for
 * three content types in turn, and all three fill one dictionary keyed by record type.
 * RetrieveContent pages through the content listing and downloads each new blob with a bearer
 * token that OAuthMessageHandler attaches; JsonPrettify then splits each blob into per-record JSON
 * strings. CSqlLiteHandler keeps a SQLite file per tenant and content type holding the IDs of
 * blobs and records already handled, so later runs skip them, and it purges rows older than two
 * days when closed. AuditOffice365 then posts the record types enabled in ComponentsToAudit as
 * partial batches, writes a status string per component through ErrorAndLog, and ends with an
 * empty final batch or a failure event.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Globalization;
using System.Data.SQLite;

namespace O365Audit
{
    /// <summary>
    /// Runs one audit pass for the tenant described by SourceDomainInfo and reports results only
    /// through AuditComplete; each batch and the final status are separate raises of the event.
    /// </summary>
    public class AuditSite : IDisposable
    {
        public delegate void AuditCompleteHandler(object sender, AuditFinishEventArgs e);
        /// <summary>
        /// Raised once per posted record batch and once more to end the run or report failure; the
        /// sender passed is the SourceDomainInfo, not this object, and the event is invoked
        /// directly, so a subscriber has to be attached before AuditOffice365 runs.
        /// </summary>
        public event AuditCompleteHandler AuditComplete;
        string[] m_strNoisyPageNames = { "/sitepages/home.aspx", "/gettingstarted.aspx", "/_catalogs/masterpage/oslo.preview", "/_catalogs/masterpage/seattle.master", "/_catalogs/masterpage/oslo.master", "/_catalogs/masterpage/seattle.preview", "/_catalogs/masterpage/minimal.master", "/_catalogs/masterpage/v4.master", "/sitepages/how to use this library.aspx", "/editform.aspx", "/dispform.aspx", "/upload.aspx", "/newform.aspx", "/allitems.aspx" };

        /// <summary>
        /// Stores the domain settings and logger used by every later call; neither is checked here,
        /// and AuditOffice365 dereferences both on its first line, outside its try block.
        /// </summary>
        public AuditSite(SourceDomainInfo sourceDomainInfo, ErrorAndLog errorAndLog)
        {
            m_sourceDomainInfo = sourceDomainInfo;
            m_errorAndLog = errorAndLog;
        }

        #region Public members

        /// <summary>
        /// Exposes the same settings object the audit reads; replacing it between runs changes the
        /// tenant, credentials, API host and component flags used by the next AuditOffice365 call.
        /// </summary>
        public SourceDomainInfo SourceDomainInfo
        {
            get
            {
                return m_sourceDomainInfo;
            }
            set
            {
                m_sourceDomainInfo = value;
            }
        }

        string m_strNoisyFolderNames
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Runs a whole pass synchronously on the calling thread: fetch three content types, post
        /// the enabled record types, record status per component, then finish. A normal run ends
        /// with an empty batch whose IsPartial is false. A failed run that received no data ends
        /// with a Success=false event carrying a readable message. Any thrown exception ends with
        /// the generic failure event from the catch block.
        /// </summary>
        public void AuditOffice365()
        {
            
            m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "in AuditOffice365");
            // Used only for the failure events; batch events build their own args in
            // PostCollectedData.
            AuditFinishEventArgs objAuditFinishdEventArgs = new AuditFinishEventArgs();
            List<AuditData> m_filteredAuditDetails = new List<AuditData>();
            try
            {
                // Audit Strings as Key and List of JSON data as Value
                Dictionary<string, List<string>> keyValuePairs = new Dictionary<string, List<string>>();

                // One CWebHook serves all three content types; its logger must be set before
                // RetrieveContent because its catch blocks and the SQLite helper write through it.
                CWebHook objCWebHook = new CWebHook();
                objCWebHook.m_errorAndLog = m_errorAndLog;
                // The existence of this folder only switches on an extra trace line; nothing else
                // here depends on it.
                if (System.IO.Directory.Exists(@"C:\365LogDeep\"))
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "before RetrieveContent");
                }
                // Each call fills the shared dictionary by reference and returns an empty string
                // on success or the error text it gathered; a failure in one content type does not
                // stop the next, so records from the others can still be posted.
                string errorStringAD = objCWebHook.RetrieveContent(m_sourceDomainInfo.DomainName, m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretKey, "Audit.AzureActiveDirectory", ref keyValuePairs , m_sourceDomainInfo.ApiHost);
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "after RetrieveContent " + m_filteredAuditDetails.ToString() + "Exception : " + errorStringAD);
                
                string errorStringSP = objCWebHook.RetrieveContent(m_sourceDomainInfo.DomainName, m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretKey, "Audit.SharePoint", ref keyValuePairs, m_sourceDomainInfo.ApiHost);
                m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "after RetrieveContent " + m_filteredAuditDetails.ToString() + "Exception : " + errorStringSP);
                
                // Audit.General records land in the same dictionary, but only the record-type keys
                // checked below are ever posted.
                string errorStringGen = objCWebHook.RetrieveContent(m_sourceDomainInfo.DomainName, m_sourceDomainInfo.ClientID, m_sourceDomainInfo.SecretKey, "Audit.General", ref keyValuePairs, m_sourceDomainInfo.ApiHost);

                // Builds a de-duplicated list of the non-empty error strings in AD, SharePoint,
                // General order; for example, SharePoint and General returning the same reason
                // phrase leaves a single entry.
                List<string> strErrorList = new List<string>();
                if(errorStringAD!="")
                {
                    strErrorList.Add(errorStringAD);
                }
                if(errorStringSP!="" && !strErrorList.Contains(errorStringSP))
                {
                    strErrorList.Add(errorStringSP);
                }
                if (errorStringGen != "" && !strErrorList.Contains(errorStringGen))
                {
                    strErrorList.Add(errorStringGen);
                }

                if (strErrorList.Count > 0)
                {
                    // From here errorStringAD holds the combined text of all three calls and
                    // decides the success or failure branch below; with no errors it stays empty.
                    errorStringAD = string.Join(Environment.NewLine, strErrorList.ToArray());
                }

                // Records whether any batch was posted; in the failure branch it decides between
                // ending normally and raising the failure event.
                bool bSomeDataReceived = false;

                // Each enabled component posts only its own record-type keys, one event per key in
                // the order written, and a key not listed under an enabled component is dropped.
                // For example, with only AzureAD enabled and keys "8" (3 records) and "25" (2
                // records), one batch of 3 is posted and the 2 Teams records are discarded.
                if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.AzureAD))
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "in AzureAD");

                    if (keyValuePairs.ContainsKey("8"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 8 AzureActiveDirectory" + keyValuePairs["8"].Count().ToString());
                        bSomeDataReceived = true;
                        // During each batch event the sender carries DataIsPartial true, matching
                        // IsPartial in the event args.
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["8"], true);
                    }
                    if (keyValuePairs.ContainsKey("9"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 9 AzureActiveDirectoryAccountLogon" + keyValuePairs["9"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["9"], true);
                    }
                    if (keyValuePairs.ContainsKey("15"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 15 AzureActiveDirectoryStsLogon" + keyValuePairs["15"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["15"], true);
                    }
                }
                // The OneDrive flag covers four keys, including those logged as SharePoint file,
                // sharing and generic SharePoint records.
                if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.OneDrive))
                {
                    if (keyValuePairs.ContainsKey("7"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 7 OneDrive" + keyValuePairs["7"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["7"], true);
                    }
                    if (keyValuePairs.ContainsKey("14"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 14 SharePointSharingOperation" + keyValuePairs["14"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["14"], true);
                    }
                    if (keyValuePairs.ContainsKey("6"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 6 SharePointFileOperation" + keyValuePairs["6"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["6"], true);
                    }
                    if (keyValuePairs.ContainsKey("4"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 4 SharePoint" + keyValuePairs["4"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["4"], true);
                    }
                }
                if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.Skype))
                {
                    if (keyValuePairs.ContainsKey("16"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 16 SkypeForBusinessPSTNUsage" + keyValuePairs["16"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["16"], true);
                    }
                    if (keyValuePairs.ContainsKey("17"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 17 SkypeForBusinessUsersBlocked" + keyValuePairs["17"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["17"], true);
                    }
                    if (keyValuePairs.ContainsKey("23"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 23 SkypeForBusinessCmdlets" + keyValuePairs["23"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["23"], true);
                    }
                }
                if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.Teams))
                {
                    if (keyValuePairs.ContainsKey("25"))
                    {
                        m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "found records type 25 MicrosoftTeams" + keyValuePairs["25"].Count().ToString());
                        bSomeDataReceived = true;
                        m_sourceDomainInfo.DataIsPartial = true;
                        PostCollectedData(keyValuePairs["25"], true);
                    }
                }
                // Success branch: stamps a connection-successful message under the AG_COMM
                // registry key for each enabled component.
                if (errorStringAD == "")
                {
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Runspace Connection Successful for respective domain name.");
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.AzureAD))
                    {
                        // The date uses the invariant culture with a yyyy/MM/dd pattern, so its
                        // separators do not follow local settings; the time uses the local long
                        // time format.
                        string strConnSuccessful = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_AD", strConnSuccessful);
                    }

                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.OneDrive))
                    {
                        string strConnSuccessful = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_OD", strConnSuccessful);
                    }
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.Skype))
                    {
                        string strConnSuccessful = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_SKYPE", strConnSuccessful);
                    }
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.Teams))
                    {
                        string strConnSuccessful = "Connection successful on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString();
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_TEAMS", strConnSuccessful);
                    }
                    
                }
                else
                {
                    // Failure branch: the combined error text is logged, then written for each
                    // enabled component with a fixed hint about connectivity and credentials
                    // prepended to it.
                    m_errorAndLog.WriteErrorLogs(m_sourceDomainInfo.DomainName, "Runspace Connection failed for respective domain name.");

                    m_errorAndLog.WriteLog(LogType.Error, "AuditOffice365", "AuditOffice365", DateTime.Now, errorStringAD, errorStringAD);
                    string strError = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString() + ".Reason : Make sure you are connected to the internet and the credentials provided are valid for a global administrator account. : " + errorStringAD;
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.AzureAD))
                    {
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_AD", strError);
                    }
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.OneDrive))
                    {
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_OD", strError);
                    }
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.Skype))
                    {
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_SKYPE", strError);
                    }
                    if (m_sourceDomainInfo.ComponentsToAudit.HasFlag(ComponentToAudit.Teams))
                    {
                        m_errorAndLog.WriteLogToRegistry("AG_COMM", m_sourceDomainInfo.DomainName, "AG_COMM_TEAMS", strError);
                    }
                    // When some batches were already posted, the run does not report failure and
                    // falls through to the final empty batch, so the host still sees the run
                    // close. When nothing arrived, the failure event ends the run and the return
                    // skips that final batch.
                    if(bSomeDataReceived == false)
                    {
                        
                        // IsPartial false marks this as the last event of the run.
                        objAuditFinishdEventArgs.IsPartial = false;
                        objAuditFinishdEventArgs.Success = false;
                        objAuditFinishdEventArgs.ErrorString = strError;
                        AuditComplete(m_sourceDomainInfo, objAuditFinishdEventArgs);
                        return;
                    }
                }

                // The final event carries no records, Success true and IsPartial false, which marks
                // the end of this run for the host, so it moves the audit window.
                m_sourceDomainInfo.DataIsPartial = false;
                PostCollectedData(new List<string>(), false);

                // Forces a collection once the large JSON strings from this pass are no longer
                // referenced by the dictionary.
                GC.Collect();
            }
            catch (Exception e)
            {
                // Any exception that the helpers did not catch lands here; the raw message and
                // stack go to the log, while the host receives a generic message without the
                // exception text.
                m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "AuditOffice365", DateTime.Now, e.Message, e.StackTrace);

                string strError = "Make sure you are connected to the internet and the credentials provided are valid for a global administrator account.";
                string strHumanReadableError = "Connection failed on : " + DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " " + DateTime.Now.ToLongTimeString() + ".Reason : " + strError;

                objAuditFinishdEventArgs.Success = false;
                objAuditFinishdEventArgs.ErrorString = strHumanReadableError;
                // Cleared so the sender no longer reads as mid-run when the failure event arrives.
                m_sourceDomainInfo.DataIsPartial = false;
                AuditComplete(m_sourceDomainInfo, objAuditFinishdEventArgs);

            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// The finalizer calls Dispose, which only drops the two references and forces a
        /// collection.
        /// </summary>
        ~AuditSite()
        {
            Dispose();
        }

        /// <summary>
        /// Wraps one batch of record JSON strings into an event with Success true and the given
        /// IsPartial, copying them into a new list so the caller's dictionary list is not handed
        /// out. An exception from the subscriber is logged and swallowed, so the next batch is
        /// still posted. An empty list with isPartial false is the end-of-run marker.
        /// </summary>
        void PostCollectedData(List<string> recordsCollected, bool isPartial)
        {
            try
            {
                AuditFinishEventArgs objAuditFinishEventArgs = new AuditFinishEventArgs();
                objAuditFinishEventArgs.IsPartial = isPartial;
                objAuditFinishEventArgs.Success = true;
                objAuditFinishEventArgs.AuditDataJSONCollection = new List<string>();
                foreach (string it in recordsCollected)
                {
                    objAuditFinishEventArgs.AuditDataJSONCollection.Add(it);
                }
                
                AuditComplete(m_sourceDomainInfo, objAuditFinishEventArgs);
            }
            catch (Exception e)
            { 
                m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", " PostCollectedData " + m_sourceDomainInfo.DomainName, DateTime.Now, e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Maps an audit Operation to a display label by case-insensitive substring match. Tests
        /// run in order and the first hit wins, so an operation containing two of these fragments
        /// gets the earlier label. For example, "NetworkAccessPolicyChanged" lowers to contain
        /// "networkaccesspolicy" and yields "Network Access Policy". No match gives an empty
        /// string, and a null Operation throws inside the try, which also gives an empty string.
        /// </summary>
        string GetTenantItemName(AuditData objAuditData)
        {
            string strTenantItemName = String.Empty;

            try
            {
                if (objAuditData.Operation.ToLower().Contains("sharingpolicy"))
                {
                    strTenantItemName = "Sharing Policy";
                }
                else if (objAuditData.Operation.ToLower().Contains("termstore"))
                {
                    strTenantItemName = "Term Store";
                }
                else if (objAuditData.Operation.ToLower().Contains("networkaccesspolicy"))
                {
                    strTenantItemName = "Network Access Policy";
                }
                else if (objAuditData.Operation.ToLower().Contains("deviceaccesspolicy"))
                {
                    strTenantItemName = "Device Access Policy";
                }
                else if (objAuditData.Operation.ToLower().Contains("previewmodeenabledset"))
                {
                    strTenantItemName = "Preview Features";
                }
                else if (objAuditData.Operation.ToLower().Contains("irmenabledset"))
                {
                    strTenantItemName = "Information Rights Management (IRM)";
                }
                else if (objAuditData.Operation.ToLower().Contains("groupsettingchanged"))
                {
                    strTenantItemName = "Group Setting";
                }
                else if (objAuditData.Operation.ToLower().Contains("odbnextuxsettings"))
                {
                    strTenantItemName = "OneDrive for Business experience";
                }
                else if (objAuditData.Operation.ToLower().Contains("splistnextuxsettings"))
                {
                    strTenantItemName = "SharePoint Lists and Libraries experience";
                }
                else if (objAuditData.Operation.ToLower().Contains("azurestreamingenabledset"))
                {
                    strTenantItemName = "Streaming Video Service";
                }
                else if (objAuditData.Operation.ToLower().Contains("teamsitesyncbuttonmodechanged"))
                {
                    strTenantItemName = "Sync Client for SharePoint";
                }
                else if (objAuditData.Operation.ToLower().Contains("newsubsiteinmodernsetting"))
                {
                    strTenantItemName = "Subsite Creation";
                }
                else if (objAuditData.Operation.ToLower().Contains("officeondemandset"))
                {
                    strTenantItemName = "Office On Demand";
                }
            }
            catch { }

            return strTenantItemName;
        }

        /// <summary>
        /// Accepts every record; no field of the record is examined.
        /// </summary>
        bool FilterAuditData(AuditData objAuditData)
        {
            return true;
        }

        /// <summary>
        /// Translates an exact, case-sensitive operation name to a display verb, with several names
        /// collapsing to one label. For example, FileAccessed, FileAccessedExtended, FileFetched
        /// and FileViewed all become "Viewed", and FolderCreated and SiteCollectionCreated both
        /// become "Created". Any other name, null included, falls to Common.SplitCamelCase.
        /// </summary>
        string GetOperationName(string operationName)
        {
            string strTranslatedOperation = null;

            switch (operationName)
            {
                case "FileCheckedIn":
                    strTranslatedOperation = "Checked In";
                    break;
                case "FileCheckedOut":
                    strTranslatedOperation = "Checked Out";
                    break;
                case "FileCheckOutDiscarded":
                    strTranslatedOperation = "Check Out Discarded";
                    break;
                case "FileCopied":
                case "FolderCopied":
                    strTranslatedOperation = "Copied";
                    break;
                case "FileDeleted":
                case "FileDeletedFirstStageRecycleBin":
                case "FileDeletedSecondStageRecycleBin":
                case "FolderDeleted":
                    strTranslatedOperation = "Deleted";
                    break;
                case "FileDownloaded":
                    strTranslatedOperation = "Downloaded";
                    break;
                case "FileAccessed":
                case "FileAccessedExtended":
                case "FileFetched":
                case "FileViewed":
                    strTranslatedOperation = "Viewed";
                    break;
                case "FolderModified":
                case "FileModified":
                    strTranslatedOperation = "Updated";
                    break;
                case "FolderCreated":
                    strTranslatedOperation = "Created";
                    break;
                case "FileMoved":
                case "FolderMoved":
                    strTranslatedOperation = "Moved";
                    break;
                case "FolderRenamed":
                case "FileRenamed":
                    strTranslatedOperation = "Renamed";
                    break;
                case "FolderRestored":
                case "FileRestored":
                    strTranslatedOperation = "Restored";
                    break;
                case "FileUploaded":
                    strTranslatedOperation = "Uploaded";
                    break;
                case "SharingRevoked":
                    strTranslatedOperation = "Permissions Revoked";
                    break;
                case "SharingSet":
                    strTranslatedOperation = "Permissions Granted";
                    break;
                case "SharedLinkCreated":
                    strTranslatedOperation = "Anonymous Link Created";
                    break;
                case "SharedLinkRemoved":
                    strTranslatedOperation = "Anonymous Link Removed";
                    break;
                case "SharedLinkDisabled":
                    strTranslatedOperation = "Anonymous Link Disabled";
                    break;
                case "AnonymousLinkUpdated":
                case "AccessInvitationUpdated":
                    strTranslatedOperation = "Anonymous Link Updated";
                    break;
                case "SharingInvitationAccepted":
                    strTranslatedOperation = "Access Request Accepted";
                    break;
                case "AccessInvitationExpired":
                    strTranslatedOperation = "Access Request Expired";
                    break;
                case "ManagedSyncClientAllowed":
                    strTranslatedOperation = "Allowed Computer To Sync Files";
                    break;
                case "UnmanagedSyncClientBlocked":
                    strTranslatedOperation = "Blocked Computer To Sync Files";
                    break;
                case "FileSyncDownloadedFull":
                    strTranslatedOperation = "Downloaded Files To Computer";
                    break;
                case "SyncGetChanges":
                    strTranslatedOperation = "Downloaded File Changes To Computer";
                    break;
                case "FileSyncUploadedFull":
                    strTranslatedOperation = "Uploaded Files To Document Library";
                    break;
                case "FileSyncDownloadedPartial":
                    strTranslatedOperation = "Downloaded Files To Computer Partially";
                    break;
                case "FileSyncUploadedPartial":
                    strTranslatedOperation = "Uploaded Files To Document Library Partially";
                    break;
                case "GroupAdded":
                    strTranslatedOperation = "Group Created";
                    break;
                case "SiteCollectionAdminAdded":
                    strTranslatedOperation = "Admin Added";
                    break;
                case "SiteCollectionCreated":
                    strTranslatedOperation = "Created";
                    break;
                case "SiteCollectionAdminRemoved":
                    strTranslatedOperation = "Admin Removed";
                    break;
                case "AddedToGroup":
                case "UserAddedToGroup":
                    strTranslatedOperation = "Members Added";
                    break;
                case "RemovedFromGroup":
                case "UserRemovedFromGroup":
                    strTranslatedOperation = "Members Removed";
                    break;
                case "AllowGroupCreationSet":
                    strTranslatedOperation = "Permission Modified";
                    break;
                case "eDiscoveryHoldApplied":
                    strTranslatedOperation = "eDiscovery Hold Applied";
                    break;
                case "eDiscoveryHoldRemoved":
                    strTranslatedOperation = "eDiscovery Hold Removed";
                    break;
                default:
                    strTranslatedOperation = Common.SplitCamelCase(operationName);
                    break;
            }

            return strTranslatedOperation;
        }
        /// <summary>
        /// Auto-properties that Dispose sets to null; AuditOffice365 reads both before its try
        /// block, so a disposed instance must not be audited again.
        /// </summary>
        private SourceDomainInfo m_sourceDomainInfo { get; set; }
        private ErrorAndLog m_errorAndLog { get; set; }


        /// <summary>
        /// Drops both references and forces a garbage collection; it is also called from the
        /// finalizer, and a second call only assigns null again.
        /// </summary>
        public void Dispose()
        {
            m_sourceDomainInfo = null;
            m_errorAndLog = null;
            GC.Collect();
        }
        #endregion

        #region CWebHook Class

        /// <summary>
        /// Fetches one content type at a time from the Management Activity API and sorts its
        /// records into the caller's dictionary; its creator must set the logger field before use,
        /// since every catch block writes through it.
        /// </summary>
        public class CWebHook
        {
            /// <summary>
            /// Replaced on each RetrieveContent call, so every content type is fetched with a
            /// freshly acquired token.
            /// </summary>
            OAuthMessageHandler messageHandler;

            public ErrorAndLog m_errorAndLog;

            public CWebHook()
            {
            }
            /// <summary>
            /// Parses one downloaded blob, a JSON array of audit records, and appends each record's
            /// JSON text to the list for its RecordType key, creating the list on first use. Each
            /// record Id is looked up and then marked in the SQLite table, so a record seen in an
            /// earlier run or in an overlapping blob is skipped. A failure on one record is logged
            /// and the rest continue; the return value is always an empty string.
            /// </summary>
            public string JsonPrettify(string json, ref Dictionary<string, List<string>> objListAllRecords , ref CSqlLiteHandler objCSqlLiteHandler)
            {
                try
                {
                    dynamic parsedJson = JsonConvert.DeserializeObject(json);

                    foreach (var item in parsedJson)
                    {
                        try
                        {
                            string id = item.Id;
                            // Record Ids and blob content IDs share the same table column, so one
                            // lookup serves both levels of de-duplication.
                            if (objCSqlLiteHandler.GetIfProcessed(id))
                                continue;

                            // Marked before the UserType test, so records dropped by that test are
                            // not read again while their row lasts either.
                            objCSqlLiteHandler.SetProcessedTrue(id);

                            string strUserType = item.UserType;

                            // Records whose UserType is "3" or "4" are excluded; the comparison is
                            // on the string form of the JSON value.
                            if (strUserType == "3" || strUserType == "4")
                                continue;

                            // The RecordType string becomes the dictionary key that AuditOffice365
                            // matches, so a record with RecordType 25 lands under "25".
                            string strRecordType = item.RecordType;

                            // The stored text is the record re-serialized by Json.NET, not the
                            // exact bytes received.
                            string itemString = item.ToString();

                            if (!objListAllRecords.ContainsKey(strRecordType))
                            {
                                objListAllRecords.Add(strRecordType , new List<string>());
                            }
                            objListAllRecords[strRecordType].Add(itemString);
                        }
                        catch (Exception e)
                        {
                            m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "JsonPrettify", DateTime.Now, e.Message, e.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "JsonPrettify", DateTime.Now, ex.Message, ex.StackTrace);
                }

                return "";
            }

            public string RetrieveContent(string tenantId , string clientId , string secret  , string AuditType , ref Dictionary<string, List<string>> objListAllRecords , string strUrl)
            {
                string strExceptions = "";
                // Created before the try so that CloseDatabase, placed after it, runs on every
                // path, including a failed token request.
                CSqlLiteHandler objCSqlLiteHandler = new CSqlLiteHandler(tenantId + AuditType, m_errorAndLog);


                string strFinalOp = "";

                try
                {
                    // The token is acquired inside this constructor; if that fails, the exception
                    // reaches the outer catch and the whole content type is reported as failed.
                    messageHandler =
                        new OAuthMessageHandler(
                            tenantId, clientId, secret, new HttpClientHandler(),strUrl);

                    using (HttpClient httpClient = new HttpClient(messageHandler))
                    {
                        httpClient.BaseAddress = new Uri("https://" + strUrl);
                        // Five minutes per request, applying to listing pages and blob downloads
                        // alike.
                        httpClient.Timeout = new TimeSpan(0, 5, 0);

                        // We're using server-to-server mode
                        string feedUri = "";

                        // The first pass uses the built listing URL and later passes use the
                        // NextPageUri header value; the loop stops when a page has no such header
                        // or a listing request fails.
                        do
                        {
                            feedUri.Trim();
                            HttpResponseMessage feedResponse;

                            if(feedUri == "")
                            {
                                feedResponse = httpClient.GetAsync("https://" + strUrl + "/api/v1.0/" + tenantId + "/activity/feed/subscriptions/content?contentType=" + AuditType + "&PublisherIdentifier=" + tenantId, HttpCompletionOption.ResponseContentRead).Result;
                            }
                            else
                            {
                                feedResponse = httpClient.GetAsync(feedUri, HttpCompletionOption.ResponseContentRead).Result;
                            }

                            if (feedResponse.IsSuccessStatusCode)
                            {
                                string feedContent = new StreamReader(feedResponse.Content.ReadAsStreamAsync().Result).ReadToEnd();
                                // Reset before the header is read, so a page without NextPageUri
                                // ends the loop.
                                feedUri = "";
                                IEnumerable<string> temp;
                                if (feedResponse.Headers.TryGetValues("NextPageUri", out temp))
                                { 
                                    feedUri = temp.First();
                                }

                                System.Console.WriteLine("Processing completed");

                                // Collects the page's unseen contentId and contentUri pairs first,
                                // then downloads them; a blob already marked in the table is not
                                // fetched again.
                                List<KeyValuePair<string, string>> lstRecords = new List<KeyValuePair<string, string>>();
                                dynamic parsedJson = JsonConvert.DeserializeObject(feedContent);

                                foreach (var item in parsedJson)
                                {
                                    string contentUri = item.contentUri;
                                    string contentId = item.contentId;

                                    if (!objCSqlLiteHandler.GetIfProcessed(contentId))
                                    {
                                        lstRecords.Add(new KeyValuePair<string, string>(contentId, contentUri));
                                    }
                                }
                                foreach (KeyValuePair<string, string> it in lstRecords)
                                {
                                    try
                                    {
                                        // Result blocks the calling thread, and a faulted request
                                        // surfaces as an AggregateException in the catch below.
                                        var response = httpClient.GetAsync(it.Value);
                                        if (response.Result.IsSuccessStatusCode)
                                        {
                                            var item = response.Result.Content.ReadAsStringAsync().Result;
                                            item = JsonPrettify(item, ref objListAllRecords, ref objCSqlLiteHandler);
                                            // The blob is marked only after its download succeeds
                                            // and JsonPrettify has run; because JsonPrettify
                                            // catches its own errors, a blob whose JSON fails to
                                            // parse is still marked.
                                            objCSqlLiteHandler.SetProcessedTrue(it.Key);
                                            strFinalOp += item;
                                        }
                                        else
                                        {
                                            // A refused download is reported like a thrown one;
                                            // the blob keeps no marker and is asked for again.
                                            strExceptions = strExceptions + "\n" + response.Result.ReasonPhrase;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "RetrieveContent", DateTime.Now, e.Message, e.StackTrace);
                                        // Per-blob errors accumulate on new lines and do not stop
                                        // the remaining blobs or pages.
                                        strExceptions = strExceptions + "\n" + e.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // A failed listing page replaces any blob errors gathered so far
                                // with its own reason phrase and ends paging; blobs already
                                // handled from earlier pages stay marked.
                                strExceptions = feedResponse.ReasonPhrase;
                                break;
                            }
                        } while (feedUri != "");
                    }
                }
                catch (Exception e)
                {
                    m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "RetrieveContent", DateTime.Now, e.Message, e.StackTrace);
                    // An exception outside the per-blob handler, such as one from the token
                    // request or a listing call, replaces the error text with its full
                    // description.
                    strExceptions = e.ToString();
                }

                // Purges old rows and closes the file whether or not retrieval succeeded.
                objCSqlLiteHandler.CloseDatabase();

                return strExceptions;
            }

            /// <summary>
            /// Adds one bearer token, obtained at construction, to every request that passes
            /// through it.
            /// </summary>
            public class OAuthMessageHandler : DelegatingHandler
            {
                public OAuthMessageHandler(string tenantId, string clientId, string secret, HttpMessageHandler innerHandler , string strUrl)
                    : base(innerHandler)
                {
                    string authority = "https://login.windows.net/" + tenantId;
                    AuthenticationContext authenticationContext = new AuthenticationContext(authority, false);
                    ClientCredential clientCred = new ClientCredential(clientId, secret);
                    AuthenticationResult authenticationResult = null;

                    // Task.Run followed by Wait blocks the constructor until the token arrives,
                    // keeping the await on a pool thread; a failure surfaces from Wait as an
                    // AggregateException.
                    Task.Run(async () =>
                    {
                        authenticationResult = await authenticationContext.AcquireTokenAsync(
                        "https://"+strUrl, clientCred);
                    }).Wait();

                    // This handler never refreshes the token; each handler lives for only one
                    // RetrieveContent call.
                    string token = authenticationResult.AccessToken;

                    AuthenticationHeaderValue authHeader = new AuthenticationHeaderValue("Bearer", token);

                    this.authHeader = authHeader;
                }

                private AuthenticationHeaderValue authHeader;

                protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                    System.Threading.CancellationToken cancellationToken)
                {
                    // Overwrites any Authorization header already set on the request.
                    request.Headers.Authorization = authHeader;
                    return base.SendAsync(request, cancellationToken);
                }
            }

            /// <summary>
            /// Wraps one SQLite file of handled IDs: the constructor opens it, GetIfProcessed and
            /// SetProcessedTrue query and insert, and CloseDatabase purges and closes. Every method
            /// logs and swallows its own errors.
            /// </summary>
            public class CSqlLiteHandler
            {
                private SQLiteConnection m_objSQLite;

                public ErrorAndLog m_errorAndLog;

                /// <summary>
                /// Deletes rows older than two days before now, then closes the connection; the two
                /// steps sit in separate try blocks, so a failed purge still closes it. An ID
                /// therefore blocks its blob or record from being handled again for about two days.
                /// </summary>
                public void CloseDatabase()
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            string strSQL = "Delete from PROCESSED_RECORD where date_inserted<@date_inserted ";
                            SQLiteCommand comm = new SQLiteCommand(strSQL, m_objSQLite);
                            comm.Parameters.AddWithValue("@date_inserted", DateTime.Now.AddDays(-2));
                            comm.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e1)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "CloseDatabase", DateTime.Now, e1.Message, e1.StackTrace);
                    }

                    try
                    {
                        if (m_objSQLite != null)
                        {
                            m_objSQLite.Close();
                        }
                    }
                    catch (Exception e1)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "CloseDatabase", DateTime.Now, e1.Message, e1.StackTrace);
                    }
                }

                /// <summary>
                /// Opens or creates the SQLite file that records handled content and record IDs for
                /// one tenant and feed key, and makes sure the table and indexes exist. The logger is
                /// set first, because the steps below log their own failures.
                /// </summary>
                public CSqlLiteHandler(string strTanentId, ErrorAndLog errorAndLog)
                {
                    m_errorAndLog = errorAndLog;
                    // Builds the path from the running executable's folder; for example, an
                    // executable at C:\App\agent.exe and the key "dAudit.General" give
                    // C:\App\ProcessedDb\dAudit.General.
                    string strDBFilePath = System.Windows.Forms.Application.ExecutablePath;
                    int nInd = strDBFilePath.LastIndexOf(Path.DirectorySeparatorChar);
                    strDBFilePath = strDBFilePath.Substring(0, nInd);
                    // Adds the separator only if it is missing; the cut at the last separator
                    // leaves it off, so one is normally added here.
                    if (strDBFilePath[strDBFilePath.Length - 1] != Path.DirectorySeparatorChar)
                    {
                        strDBFilePath += Path.DirectorySeparatorChar;
                    }
                    strDBFilePath += "ProcessedDb" + Path.DirectorySeparatorChar;

                    if (!System.IO.Directory.Exists(strDBFilePath))
                    {
                        System.IO.Directory.CreateDirectory(strDBFilePath);
                    }

                    strDBFilePath += strTanentId;

                    if (System.IO.File.Exists(strDBFilePath))
                    {
                        m_objSQLite = new SQLiteConnection("Data Source=\"" + strDBFilePath + "\";Version=3;");
                    }
                    else
                    {
                        // The connection string differs only by New = true when no file exists
                        // yet.
                        m_objSQLite = new SQLiteConnection("Data Source=\"" + strDBFilePath + "\";Version=3;New = true");
                    }

                    try
                    {
                        // An open failure is only logged; the connection object stays non-null, so
                        // later commands fail inside their own try blocks, and lookups then read
                        // as not processed.
                        m_objSQLite.Open();
                    }
                    catch (Exception e1)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "CSqlLiteHandler", DateTime.Now, e1.Message, e1.StackTrace);
                    }

                    try
                    {
                        if (m_objSQLite != null)
                        {

                            // With synchronous OFF and the journal kept in memory, SQLite skips
                            // disk syncs on the frequent single-row inserts, at the cost of
                            // durability if the process stops mid-write.
                            SQLiteCommand comm10 = new SQLiteCommand("PRAGMA synchronous = OFF", m_objSQLite);
                            comm10.ExecuteNonQuery();

                            comm10.CommandText = "PRAGMA journal_mode = MEMORY";
                            comm10.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e1)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "CSqlLiteHandler", DateTime.Now, e1.Message, e1.StackTrace);
                    }

                    try
                    {
                        if(m_objSQLite!=null)
                        {
                            // The table has no primary key or unique constraint, so an ID can
                            // appear more than once; lookups use LIMIT 1 and purges go by date, so
                            // duplicates do not change results.
                            SQLiteCommand comm9 = new SQLiteCommand("CREATE TABLE IF NOT EXISTS 'PROCESSED_RECORD' ( " +
                                    "  date_inserted datetime , " +//SQLite does not have a storage class set aside for storing dates and/or times
                                    "  m_record_ID TEXT " +
                                    " )", m_objSQLite);
                            comm9.ExecuteNonQuery();

                            // One index serves the ID lookups and the other the date-based purge
                            // in CloseDatabase.
                            comm9.CommandText = "CREATE INDEX IF NOT EXISTS PROCESSED_RECORD_dt_idx ON PROCESSED_RECORD (date_inserted);" +
                                "CREATE INDEX IF NOT EXISTS PROCESSED_RECORD_record_ID_idx ON PROCESSED_RECORD (m_record_ID);" ;
                            comm9.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e1)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "CSqlLiteHandler", DateTime.Now, e1.Message, e1.StackTrace);
                    }
                }

                /// <summary>
                /// Returns true when the ID has any row and false when it has none; it also returns
                /// false when the query fails, so a read error makes the item be fetched again.
                /// </summary>
                public bool GetIfProcessed(string strcontentId)
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            // The command and its reader are disposed on every path, so no
                            // statement stays open on the database file.
                            using (SQLiteCommand commA2 = new SQLiteCommand("select date_inserted from PROCESSED_RECORD where m_record_ID = @m_record_ID LIMIT 1", m_objSQLite))//content Id is being used 
                            {
                                commA2.Parameters.AddWithValue("@m_record_ID", strcontentId);
                                using (SQLiteDataReader reflector2 = commA2.ExecuteReader())
                                {
                                    if (reflector2.HasRows)
                                    {
                                        while (reflector2.Read())
                                        {
                                            // Reads the date column of the first row; the method
                                            // returns as soon as one row is read.
                                            DateTime dateInserted = reflector2.GetDateTime(0);     

                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "GetIfProcessed", DateTime.Now, e.Message, e.StackTrace);
                    }
                    return false;
                }

                /// <summary>
                /// Inserts one row stamped with the current local time, without checking for an
                /// existing row; failures are logged and swallowed, so the ID can be handled again
                /// on a later run.
                /// </summary>
                public void SetProcessedTrue(string strcontentId)
                {
                    try
                    {
                        if (m_objSQLite != null)
                        {
                            SQLiteCommand comm2 = new SQLiteCommand("INSERT INTO PROCESSED_RECORD (  date_inserted  , m_record_ID ) VALUES(@date_inserted, @m_record_ID)", m_objSQLite);//content Id is being used
                            comm2.Parameters.AddWithValue("@date_inserted", DateTime.Now);
                            comm2.Parameters.AddWithValue("@m_record_ID", strcontentId);//content Id is being used 
                            comm2.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e1)
                    {
                        m_errorAndLog.WriteLog(LogType.Error, "O365AuditSite", "SetProcessedTrue", DateTime.Now, e1.Message, e1.StackTrace);

                    }
                }

            }
        }
        #endregion
    }
}
