// Stand-in for the product console: writes one tenant's settings to the registry keys that the
// service reads, and makes the tenant folder beside the service's folder. It writes no licence
// values, so with no licence data the service does not queue the tenant.
using System;
using System.IO;
using Microsoft.Win32;
using O365Audit;

namespace O365Console
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 8)
            {
                Console.Error.WriteLine("usage: O365Console.exe tenant clientId secret sqlServer database login password components [serviceFolder]");
                return 2;
            }
            string strServiceFolder = args.Length > 8 ? args[8] : Common.ExecutionPath;
            Console.WriteLine(WriteTenant(args[0], args[1], args[2], args[3], args[4], args[5], args[6], args[7], strServiceFolder));
            return 0;
        }

        /// <summary>
        /// Writes the tenant's keys and returns its folder, "&lt;tenant&gt;(Office 365)" in the
        /// parent of the service's folder, with its .dat file and ErrorLogs folder.
        /// </summary>
        public static string WriteTenant(string strTenant, string strClientId, string strSecret, string strSqlServer, string strDatabase, string strLogin, string strPassword, string strComponents, string strServiceFolder)
        {
            string strList = Common.RegistryDefaultSpDomainsList;
            using (RegistryKey tenantKey = Registry.LocalMachine.CreateSubKey(strList + "\\" + strTenant))
            {
                tenantKey.SetValue("Component", strComponents);
                using (RegistryKey adminKey = tenantKey.CreateSubKey("Globaladmininfo"))
                {
                    adminKey.SetValue("m_strClientID", strClientId);
                    adminKey.SetValue("m_strSecretValue", Common.EncryptString(strSecret));
                    adminKey.SetValue("SubscriptionType", "Enterprise plan");
                }
                using (RegistryKey databaseKey = tenantKey.CreateSubKey("Auditdatabaseinfo"))
                {
                    databaseKey.SetValue("strServerName", strSqlServer);
                    databaseKey.SetValue("strDBName", strDatabase);
                    databaseKey.SetValue("strSQLAuthn", "SQL Server Authentication");
                    databaseKey.SetValue("strLogin", strLogin);
                    databaseKey.SetValue("strPassword", Common.EncryptString(strPassword));
                }
                tenantKey.CreateSubKey("AG_COMM").Close();
                tenantKey.CreateSubKey("Changes").Close();
            }
            using (RegistryKey threadsKey = Registry.LocalMachine.CreateSubKey(strList.Replace("O365DomainsList", "TOTAL_THREADS")))
            {
                if (threadsKey.GetValue("TOTAL_THREADS") == null)
                {
                    threadsKey.SetValue("TOTAL_THREADS", "2");
                }
            }
            using (RegistryKey intervalKey = Registry.LocalMachine.CreateSubKey(strList.Replace("O365DomainsList", "SpOnlineDomainsList")))
            {
                if (intervalKey.GetValue("m_strTimeIntervel") == null)
                {
                    intervalKey.SetValue("m_strTimeIntervel", "5");
                }
            }

            string strFileName = Common.AlterUrlToFileName(strTenant) + "(Office 365)";
            string strFolder = Path.Combine(Directory.GetParent(Path.GetFullPath(strServiceFolder).TrimEnd(Path.DirectorySeparatorChar)).FullName, strFileName);
            Directory.CreateDirectory(Path.Combine(strFolder, "ErrorLogs"));
            File.AppendAllText(Path.Combine(strFolder, strFileName + ".dat"), "");
            return strFolder;
        }
    }
}
