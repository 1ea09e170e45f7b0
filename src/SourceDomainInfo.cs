/*
 * Carries the settings for one audited domain: sign-in and client credentials, API host, what to
 * audit, the date range, SQL connection string and backup dump paths, plus license-check and
 * cleanup times. Dispose clears several of these fields and forces a garbage collection, and the
 * finalizer also calls it.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Timers;
using System.Security.Cryptography;
using System.Data.SQLite;
using System.Net.Http.Headers;
using System.Windows.Forms;
using System.Net.Http;
using System.Transactions;
using System.Xml.Serialization;
using System.Web;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace O365Audit
{
    public class SourceDomainInfo : IDisposable
    {
        /// <summary>
        /// Only the license status list is created here; ObjectsToAudit, OperationsToAudit and
        /// BackupDumpFilePath stay null until assigned.
        /// </summary>
        public SourceDomainInfo()
        {
            ComponentWiseLicenseStatus = new List<ComponentWiseLicenseStatus>();
        }

        /// <summary>
        /// Runs Dispose during finalization as well, so it can execute more than once for the same
        /// instance.
        /// </summary>
        ~SourceDomainInfo()
        {
            Dispose();
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string ApiHost { get; set; }
        public string Modern_DomainName { get; set; }
        public string ClientID { get; set; }
        public string SecretKey { get; set; }

        public System.Security.SecureString SecurePassword
        {
            get
            {
                // Builds a new SecureString from Password on each read, so every access returns a
                // separate instance. A null or empty Password gives an empty SecureString rather
                // than null.
                System.Security.SecureString SecurePassword = new System.Security.SecureString();

                if (!string.IsNullOrEmpty(Password))
                {
                    foreach (char c in Password.ToCharArray())
                    {
                        SecurePassword.AppendChar(c);
                    }
                }

                return SecurePassword;
            }
        }
        
        public List<ComponentWiseLicenseStatus> ComponentWiseLicenseStatus { get; set; }
        public DateTime LicensedUsersCheckTime { get; set; }

        
        public bool DataIsPartial { get; set; }

        public string DomainName { get; set; }
        public List<string> ObjectsToAudit { get; set; }
        public List<string> OperationsToAudit { get; set; }
        public string SqlConnectionString { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string BackupDumpFileBaseName { get; set; }
        public List<string> BackupDumpFilePath { get; set; }        
        public ComponentToAudit ComponentsToAudit { get; set; }
        public DateTime LastOldRecordsCleanupTime { get; set; }

        /// <summary>
        /// Nulls the user name, password, domain name, dump paths, connection string and dates; the
        /// other properties keep their values.
        /// </summary>
        public void Dispose()
        {
            UserName = null;
            Password = null;
            DomainName = null;
            BackupDumpFilePath = null;
            SqlConnectionString = null;
            StartDate = null;
            EndDate = null;
            GC.Collect();
        }
    }
}
