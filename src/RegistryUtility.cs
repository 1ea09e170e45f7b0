/*
 * Reads and writes the audit service's settings in the local machine registry, and works out
 * license and support state. Most methods open the domains-list key named by
 * Common.RegistryDefaultSpDomainsList, or a per-domain subkey under it, and read or write one
 * named value. On any exception they log through the given ErrorAndLog and return a default.
 * GetSourceDomainInfo ties the pieces together: it calls HasValidLicense, which reads encrypted
 * per-component status strings through ReadStatusFromRegistry, and then loads schedule times,
 * credentials, the API host, the SQL connection string and component flags into one
 * SourceDomainInfo. GetIfSupportExpired works separately, from two encrypted files beside the
 * entry assembly and the support expiry date given by the license accessor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using CommonLicenseMgrCs;
using Microsoft.Win32;

namespace O365Audit
{
    /// <summary>
    /// Stateless helpers; every method opens its own registry keys, so calls need no particular
    /// order beyond a value being written before it is read.
    /// </summary>
    public static class RegistryUtility
    {
        private static object LicCount = new object();

        /// <summary>
        /// Maps a rule's display text to AuditSelectionRule by exact, case-sensitive match; any
        /// other text, including null (which a string switch sends to default without throwing),
        /// yields All.
        /// </summary>
        private static AuditSelectionRule GetObjectRuleEnumFromString(string objectToAuditString)
        {
            var onObjectRule = AuditSelectionRule.All;

            switch (objectToAuditString)
            {
                case "Selected Only":
                    onObjectRule = AuditSelectionRule.SelectedOnly;
                    break;

                case "All but Excluding Selected":
                    onObjectRule = AuditSelectionRule.AllButExcludingSelected;
                    break;

                default:
                    onObjectRule = AuditSelectionRule.All;
                    break;
            }

            return onObjectRule;
        }

        /// <summary>
        /// Reads TOTAL_THREADS from a sibling of the domains-list key. The path is built by
        /// swapping "O365DomainsList" for "TOTAL_THREADS" in the list path and trimming trailing
        /// backslashes. With no such value the default of 2 stands.
        /// </summary>
        public static int GetMaxDegreeOfParallelism(ErrorAndLog errorAndLog)
        {
            var maxThreadsCount = 2;
            try
            {
                // The replace only changes the path if the configured list path contains
                // "O365DomainsList"; otherwise the list key itself is opened.
                var registryPath = Common.RegistryDefaultSpDomainsList.Replace("O365DomainsList", "TOTAL_THREADS").TrimEnd('\\');
                // If the key does not exist OpenSubKey returns null, GetValueNames then throws,
                // and the catch logs it and keeps the default of 2.
                using (var subKey = Registry.LocalMachine.OpenSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // int.TryParse writes 0 to its out argument when parsing fails, so a present
                    // but non-numeric value returns 0, not 2.
                    if (subKey.GetValueNames().Contains("TOTAL_THREADS"))
                        int.TryParse(subKey.GetValue("TOTAL_THREADS").ToString(), out maxThreadsCount);
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetMaxThreadCount", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return maxThreadsCount;
        }

        /// <summary>
        /// Reads the polling wait from m_strTimeIntervel in the SpOnlineDomainsList sibling key and
        /// clamps it to 5..30. For example, a stored 45 returns 30 and a stored 3 returns 5.
        /// </summary>
        public static int GetWaitInterval(ErrorAndLog errorAndLog)
        {
            var waitInterval = 5;
            try
            {
                var registryPath = Common.RegistryDefaultSpDomainsList.Replace("O365DomainsList", "SpOnlineDomainsList").TrimEnd('\\');
                using (var subKey = Registry.LocalMachine.OpenSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // A missing value makes GetValue return null and ToString throw, so 5 stays.
                    // An unparsable one sets 0, which the clamp below raises to 5.
                    int.TryParse(subKey.GetValue("m_strTimeIntervel").ToString(), out waitInterval);
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetWaitInterval", DateTime.Now, ex.Message, ex.StackTrace);
            }
            // The clamp runs after the catch, so even a failed read returns a value in range.
            if (waitInterval < 5)
            {
                waitInterval = 5;
            }
            else if (waitInterval > 30)
            {
                waitInterval = 30;
            }
            return waitInterval;
        }

        /// <summary>
        /// Returns the LastModifiedRecordTime string stored for the domain exactly as written by
        /// SetLastModifiedRecordTime. It returns an empty string when the value or the domain key
        /// is missing; the missing key is also logged.
        /// </summary>
        public static string GetLastModifiedRecordTime(string domainName, ErrorAndLog errorAndLog)
        {
            var lastModifiedRecordTime = string.Empty;
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    if (subKey.GetValueNames().Contains("LastModifiedRecordTime"))
                        lastModifiedRecordTime = subKey.GetValue("LastModifiedRecordTime").ToString();
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetLastModifiedRecordTime", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return lastModifiedRecordTime;
        }

        /// <summary>
        /// Overwrites LastModifiedRecordTime for the domain. It does not create the domain key: if
        /// that key is absent, the null key throws and the error is only logged.
        /// </summary>
        public static void SetLastModifiedRecordTime(string domainName, string lastModifiedRecordTime, ErrorAndLog errorAndLog)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    subKey.SetValue("LastModifiedRecordTime", lastModifiedRecordTime);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastModifiedRecordTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Lists the subkey names of the domains-list key; other methods use each name as the
        /// domainName that picks a per-domain key. Returns an empty list if the key cannot be
        /// opened.
        /// </summary>
        public static List<string> GetDomainList(ErrorAndLog errorAndLog)
        {
            var lstDomains = new List<string>();
            try
            {
                var registryPath = Common.RegistryDefaultSpDomainsList;

                using (var subKey = Registry.LocalMachine.OpenSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // Every subkey is returned, including a LicInfo key if SetCollectiveUserCount
                    // has created one under this list.
                    lstDomains = subKey.GetSubKeyNames().ToList();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetDomainList", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return lstDomains;

        }

        /// <summary>
        /// Used to write instance status to the registry
        /// </summary>
        /// <param name="strKeyName">Key to write</param>
        /// <param name="strKeyValue">Value (string) which will be written in the registry</param>
        public static bool WriteStatusintoRegistry(string strKeyName, string strKeyValue)
        {
            // The status chain lives under SOFTWARE\Wow6432Node on a 64-bit OS and under Software
            // otherwise; ReadStatusFromRegistry reads the same chain.
            try
            {
                // Both branches do the same steps and differ only in the root key.
                if (Environment.Is64BitOperatingSystem)
                {
                    // Opened writable so CreateSubKey can add children; if this key is absent the
                    // null reference throws and the method returns false.
                    RegistryKey rkSysazo = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true);
                    // CreateSubKey creates the key or opens it if it already exists; its result is
                    // not used, and the next line reopens the child writable by name.
                    rkSysazo.CreateSubKey("SysazoAuditor Suite");

                    // The variable steps one level down each time, building the nested chain: the
                    // suite key twice, then UCEDT.
                    rkSysazo = rkSysazo.OpenSubKey("SysazoAuditor Suite", true);
                    rkSysazo.CreateSubKey("SysazoAuditor Suite");

                    rkSysazo = rkSysazo.OpenSubKey("SysazoAuditor Suite", true);
                    rkSysazo.CreateSubKey("UCEDT");

                    RegistryKey rkLocalMachine = rkSysazo.OpenSubKey("UCEDT", true);
                    // If UCEDT cannot be opened, nothing is written and the method still returns
                    // true.
                    if (rkLocalMachine != null)
                    {
                        rkLocalMachine.SetValue(strKeyName, strKeyValue);
                    }
                }
                else
                {
                    RegistryKey rkSysazo = Registry.LocalMachine.OpenSubKey("Software", true);
                    rkSysazo.CreateSubKey("SysazoAuditor Suite");

                    rkSysazo = rkSysazo.OpenSubKey("SysazoAuditor Suite", true);
                    rkSysazo.CreateSubKey("SysazoAuditor Suite");

                    rkSysazo = rkSysazo.OpenSubKey("SysazoAuditor Suite", true);
                    rkSysazo.CreateSubKey("UCEDT");

                    RegistryKey rkLocalMachine = rkSysazo.OpenSubKey("UCEDT", true);
                    if (rkLocalMachine != null)
                    {
                        rkLocalMachine.SetValue(strKeyName, strKeyValue);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as missing rights on the local machine hive, reports false
                // instead of throwing.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the status of the current instance from the registry
        /// </summary>
        /// <param name="strKeyName">Key from which status has to be read</param>
        /// <returns>Status in string format</returns>
        public static string ReadStatusFromRegistry(string strKeyName)
        {
            // Reads a value from the UCEDT key written by WriteStatusintoRegistry, using the same
            // 64-bit or 32-bit root choice.
            string strRetVal = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    // A missing key at any level, or a missing value, makes a chained call throw
                    // on null; the catch then returns the empty string.
                    strRetVal = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey("UCEDT").GetValue(strKeyName).ToString();

                }
                else
                {
                    strRetVal = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey("UCEDT").GetValue(strKeyName).ToString();
                }
            }
            catch (Exception)
            {
                return strRetVal;
            }

            return strRetVal;

        }

        /// <summary>
        /// Returns true when support counts as expired. The decision combines a value decrypted
        /// from LCILPEL.txt, an optional stored value in MSCilpel.txt, and the support expiry date
        /// from the license accessor. No outer try wraps this method, so failures while reading
        /// files, decrypting or calling the accessor propagate to the caller.
        /// </summary>
        public static bool GetIfSupportExpired(LicenseAccessor licenseAccessor)
        {
            bool supportExpried = false;
            #region "MUTILPC LICENSE CHECK"
            System.Reflection.Assembly entryAssem = System.Reflection.Assembly.GetEntryAssembly();
            // Both files are looked up in the directory of the process's entry assembly.
            string filePath = Path.GetDirectoryName(entryAssem.Location);

            string MC_File = filePath + Path.DirectorySeparatorChar + "LCILPEL.txt";
            double doubLPC = 0;

            string strMac = "";
            if (File.Exists(MC_File))
            {
                bool blnLPC = false;
                // Lines are read as UTF-16. Lines before one containing the marker text are
                // ignored; the marker line itself is skipped.
                foreach (string ln in File.ReadAllLines(MC_File, Encoding.Unicode))
                {
                    if (ln.Contains("CILPEL"))
                    {
                        blnLPC = true;
                        continue;
                    }
                    // Every line after the marker is decrypted and parsed, and each one overwrites
                    // the last, so the final line decides doubLPC and strMac.
                    if (blnLPC)
                    {
                        char[] charsToTrim = { '\r', '\n', ' ' };
                        ln.Trim(charsToTrim);
                        strMac = Common.DecryptStringNew(ln);
                        // Parsing uses the invariant culture, so the decrypted text must use '.'
                        // as the decimal point. A failed parse sets doubLPC to 0.
                        double.TryParse(strMac, NumberStyles.Number, CultureInfo.InvariantCulture, out doubLPC);
                        // Non-finite results are forced to 0, so the checks below treat them the
                        // same as a missing value.
                        if (double.IsNaN(doubLPC) || double.IsInfinity(doubLPC))
                            doubLPC = 0;

                    }
                }
            }

            string expiryFile = filePath + Path.DirectorySeparatorChar + "MSCilpel.txt";
            double doubExpiry = 0;

            if (File.Exists(expiryFile))
            {
                // Only the first line of the expiry file is used, because the loop breaks after
                // one pass; an empty file leaves doubExpiry at 0.
                foreach (string ln in File.ReadAllLines(expiryFile, Encoding.Unicode))
                {
                    char[] charsToTrim = { '\r', '\n', ' ' };
                    ln.Trim(charsToTrim);
                    double.TryParse(Common.DecryptStringNew(ln), NumberStyles.Number, CultureInfo.InvariantCulture, out doubExpiry);
                    if (double.IsNaN(doubExpiry) || double.IsInfinity(doubExpiry))
                    {
                        doubExpiry = 0;
                    }
                    break;
                }
            }

            // With no stored expiry file, the decision rests on the accessor's date and on
            // doubLPC.
            if (!File.Exists(expiryFile))
            {
                string date = licenseAccessor.SupportExpiry();

                var cul = new CultureInfo("en-US");
                var cultureName = CultureInfo.CurrentCulture;
                List<string> L_DateTimePatters = new List<string>();
                // The accepted patterns are every pattern of the current culture plus the two
                // fixed day-first patterns added below, but parsing uses the invariant culture.
                foreach (var pst in cultureName.DateTimeFormat.GetAllDateTimePatterns())
                {
                    L_DateTimePatters.Add(pst);
                }
                if (!L_DateTimePatters.Contains("dd/MM/yyyy HH:mm:ss"))
                    L_DateTimePatters.Add("dd/MM/yyyy HH:mm:ss");

                // The Chinese morning and afternoon markers are replaced with AM and PM so the
                // "tt" pattern can match them under the invariant culture.
                var str = date.Replace("上午", "AM").Replace("下午", "PM");
                if (!L_DateTimePatters.Contains("dd/MM/yyyy tt hh:mm:ss"))
                    L_DateTimePatters.Add("dd/MM/yyyy tt hh:mm:ss");

                // If no pattern matches, TryParseExact leaves expiryDate at DateTime.MinValue, and
                // the subtraction below is then hugely positive, so the result is expired.
                DateTime.TryParseExact(str, L_DateTimePatters.ToArray(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiryDate);
                TimeSpan ts = DateTime.Now.Subtract(expiryDate);
                // A positive span means the current time is past the expiry. For example, an
                // expiry one day ahead gives about -24 hours and falls through to the next check.
                if (ts.TotalHours > 0)
                {
                    supportExpried = true;
                }

                else if (doubLPC == 0)
                {
                    supportExpried = true;
                }

                else
                {

                    // Support is still valid, so the decrypted text behind doubLPC is re-encrypted
                    // and stored as MSCilpel.txt; later calls then take the branch where that file
                    // exists.
                    string strmac = Common.EncryptStringNew(strMac);
                    string DirLocation = filePath + Path.DirectorySeparatorChar + "Temp";
                    if (!Directory.Exists(DirLocation))
                        Directory.CreateDirectory(DirLocation);
                    try
                    {
                        string expiryTempFile = filePath + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt";
                        string expiryFilepath = filePath + Path.DirectorySeparatorChar + "MSCilpel.txt";
                        // The file is first written into a Temp folder beside the program and then
                        // copied into place; overwrite is false, so an existing target makes Copy
                        // throw.
                        File.WriteAllText(expiryTempFile, strmac, Encoding.Unicode);
                        File.Copy(expiryTempFile, expiryFilepath, false);
                        File.Delete(expiryTempFile);

                    }
                    catch
                    {

                        // On any write or copy failure the temp copy is removed, the error is
                        // swallowed, and the result stays not expired.
                        if (File.Exists(filePath + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt"))
                        {
                            File.Delete(filePath + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt");
                        }
                    }

                }

            }
            else
            {
                // With the file present, a zero stored value or a zero doubLPC counts as expired.
                if (doubExpiry == 0)
                {
                    supportExpried = true;
                }

                else if (doubLPC == 0)
                {
                    supportExpried = true;
                }
                else
                {

                    // The date is checked only when doubLPC exceeds the stored value. For example,
                    // doubLPC 6 and stored 5 rechecks the date, while 5 and 5 returns not expired
                    // without reading any date.
                    if (doubLPC > doubExpiry)
                    {

                        // Same pattern list, marker replacement and MinValue fallback as in the
                        // branch where the file is missing.
                        string date = licenseAccessor.SupportExpiry();

                        var cul = new CultureInfo("en-US");
                        var cultureName = CultureInfo.CurrentCulture;
                        List<string> L_DateTimePatters = new List<string>();
                        foreach (var pst in cultureName.DateTimeFormat.GetAllDateTimePatterns())
                        {
                            L_DateTimePatters.Add(pst);
                        }
                        if (!L_DateTimePatters.Contains("dd/MM/yyyy HH:mm:ss"))
                            L_DateTimePatters.Add("dd/MM/yyyy HH:mm:ss");

                        var str = date.Replace("上午", "AM").Replace("下午", "PM");

                        if (!L_DateTimePatters.Contains("dd/MM/yyyy tt hh:mm:ss"))
                            L_DateTimePatters.Add("dd/MM/yyyy tt hh:mm:ss");

                        DateTime.TryParseExact(str, L_DateTimePatters.ToArray(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiryDate);
                        TimeSpan ts = DateTime.Now.Subtract(expiryDate);
                        if (ts.TotalHours > 0)
                        {
                            supportExpried = true;
                        }

                        else
                        {
                            // Same temp-file write sequence as above, with any failure swallowed.
                            string strmac = Common.EncryptStringNew(strMac);
                            string DirLocation = filePath + Path.DirectorySeparatorChar + "Temp";
                            if (!Directory.Exists(DirLocation))
                                Directory.CreateDirectory(DirLocation);
                            try
                            {

                                string expiryTempFile = filePath + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt";
                                string expiryFilepath = filePath + Path.DirectorySeparatorChar + "MSCilpel.txt";
                                File.WriteAllText(expiryTempFile, strmac, Encoding.Unicode);
                                File.Copy(expiryTempFile, expiryFilepath, false);
                                File.Delete(expiryTempFile);



                            }
                            catch
                            {

                                if (File.Exists(filePath + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt"))
                                {
                                    File.Delete(filePath + Path.DirectorySeparatorChar + "Temp" + Path.DirectorySeparatorChar + "MSCilpel.txt");
                                }
                            }
                        }
                    }
                }
            }

            #endregion
            return supportExpried;
        }

        /// <summary>
        /// Same lookup as the one-argument overload, but the last key in the chain is strSubKeyName
        /// instead of UCEDT; it returns an empty string on any missing key or value.
        /// </summary>
        public static string ReadStatusFromRegistry(string strKeyName, string strSubKeyName)
        {
            string strRetVal = "";
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    strRetVal = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey(strSubKeyName).GetValue(strKeyName).ToString();

                }
                else
                {
                    strRetVal = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("SysazoAuditor Suite").OpenSubKey("SysazoAuditor Suite").OpenSubKey(strSubKeyName).GetValue(strKeyName).ToString();
                }
            }
            catch (Exception)
            {
                return strRetVal;
            }

            return strRetVal;

        }

        /// <summary>
        /// Builds per-component license results from encrypted status and error pairs stored under
        /// the LCILPEL subkey, for Azure AD, Skype, OneDrive and Teams. The list is always created,
        /// even when nothing is added to it.
        /// </summary>
        public static void HasValidLicense(string domainName, ErrorAndLog errorAndLog, out List<ComponentWiseLicenseStatus> reasonForInvalid)
        {

            #region License check
            reasonForInvalid = new List<ComponentWiseLicenseStatus>();
            var modernAuthStatus = "";
            var strSPStat = "";
            var strLyncStat = "";
            var strLyncErr = "";
            var strOneDriveStat = "";
            var strOneDriveErr = "";
            var teamsAppStatus = "";
            var teamsAppErr = "";


            #region SKU based License for MA and Manual
            // A stored status is decrypted only when non-empty. An empty or missing status is not
            // "FALSE", so the error text is still read.
            modernAuthStatus = ReadStatusFromRegistry("Azure Active Directory_Stat","LCILPEL");
            if (modernAuthStatus != "")
            {
                modernAuthStatus = Common.DecryptStringNew(modernAuthStatus);                                  
            }
            if (modernAuthStatus != "FALSE")
            {
                // For Azure AD the decrypted error text is kept in strSPStat. That variable also
                // drives the whole-product expiry check below.
                strSPStat = ReadStatusFromRegistry("Azure Active Directory_Err","LCILPEL");
                strSPStat = Common.DecryptStringNew(strSPStat);
            }

            strLyncStat = ReadStatusFromRegistry("Skype For Business_Stat","LCILPEL");
            if (strLyncStat != "")
            {
                strLyncStat = Common.DecryptStringNew(strLyncStat);

            }
            if (strLyncStat != "FALSE")
            {
                strLyncErr = ReadStatusFromRegistry("Skype For Business_Err","LCILPEL");
                strLyncErr = Common.DecryptStringNew(strLyncErr);
            }

            strOneDriveStat = ReadStatusFromRegistry("OneDrive_Stat", "LCILPEL");
            if (strOneDriveStat != "")
            {
                strOneDriveStat = Common.DecryptStringNew(strOneDriveStat);
            }
            if (strOneDriveStat != "FALSE")
            {
                strOneDriveErr = ReadStatusFromRegistry("OneDrive_Err", "LCILPEL");
                strOneDriveErr = Common.DecryptStringNew(strOneDriveErr);
            }

            teamsAppStatus = ReadStatusFromRegistry("MS Teams_Stat", "LCILPEL");
            if (teamsAppStatus != "")
            {
                teamsAppStatus = Common.DecryptStringNew(teamsAppStatus);
            }
            if (teamsAppStatus != "FALSE")
            {
                teamsAppErr = ReadStatusFromRegistry("MS Teams_Err", "LCILPEL");
                teamsAppErr = Common.DecryptStringNew(teamsAppErr);
            }
            #endregion


            //  Handle reasons

            if (strSPStat.Contains("Trial has expired") || strSPStat.Contains("License has expired") || strSPStat.Contains("Support has expired"))
            {
                if (strSPStat.Contains("Trial has expired"))
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.None, ReasonForInvalid = LicenseStatus.TrialExpired });
                else if (strSPStat.Contains("License has expired"))
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.None, ReasonForInvalid = LicenseStatus.LicenseExpired });
                else
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.None, ReasonForInvalid = LicenseStatus.SupportExpired });
            }
            else
            {

                // For each component, a decrypted status of exactly "FALSE" adds a LicenseValid
                // entry. Otherwise an entry is added only when the error text has one of the two
                // known messages, so a component can end up with no entry at all.
                if (modernAuthStatus != "FALSE")
                {
                    if (strSPStat.Contains("No license found"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.AzureAD, ReasonForInvalid = LicenseStatus.NoLicenseFound });
                    else if (strSPStat.Contains("Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.AzureAD, ReasonForInvalid = LicenseStatus.EnabledUsersExceedLicCount });
                }
                else
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.AzureAD, ReasonForInvalid = LicenseStatus.LicenseValid });

                // Example: if Skype's status decrypts to "FALSE" the list gets Skype LicenseValid;
                // if instead its error contains "No license found" it gets Skype NoLicenseFound.
                if (strLyncStat != "FALSE")
                {
                    if (strLyncErr.Contains("No license found"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Skype, ReasonForInvalid = LicenseStatus.NoLicenseFound });
                    else if (strLyncErr.Contains("Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Skype, ReasonForInvalid = LicenseStatus.EnabledUsersExceedLicCount });
                }
                else
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Skype, ReasonForInvalid = LicenseStatus.LicenseValid });

                if (strOneDriveStat != "FALSE")
                {
                    if (strOneDriveErr.Contains("No license found"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.OneDrive, ReasonForInvalid = LicenseStatus.NoLicenseFound });
                    else if (strOneDriveErr.Contains("Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.OneDrive, ReasonForInvalid = LicenseStatus.EnabledUsersExceedLicCount });
                }
                else
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.OneDrive, ReasonForInvalid = LicenseStatus.LicenseValid });

                if (teamsAppStatus != "FALSE")
                {
                    if (teamsAppErr.Contains("No license found"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Teams, ReasonForInvalid = LicenseStatus.NoLicenseFound });
                    else if (teamsAppErr.Contains("Warning: Currently not tracking changes as number of enabled users has exceeded the number of licensed users"))
                        reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Teams, ReasonForInvalid = LicenseStatus.EnabledUsersExceedLicCount });
                }
                else
                    reasonForInvalid.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Teams, ReasonForInvalid = LicenseStatus.LicenseValid });

            }
            #endregion
        }

        /// <summary>
        /// Builds the connection and audit settings for one domain. The result always carries the
        /// domain name and an empty dump-file list; any exception is logged, and the partly filled
        /// object is still returned.
        /// </summary>
        public static SourceDomainInfo GetSourceDomainInfo(string domainName, ErrorAndLog errorAndLog, bool bypassLicenseCheck = false)
        {
            // To clear cache everytime a new connection is made
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
           
            var sourceDomain = new SourceDomainInfo();
            sourceDomain.DomainName = domainName;
            sourceDomain.BackupDumpFilePath = new List<string>();

            try
            {
                // This is replaced by HasValidLicense's output whenever the license check runs.
                var lstComponentWise = new List<ComponentWiseLicenseStatus>();

                var hasValidLicense = false;

                if (!bypassLicenseCheck)
                {
                    HasValidLicense(domainName, errorAndLog, out lstComponentWise);
                    sourceDomain.ComponentWiseLicenseStatus = lstComponentWise;
                    foreach (var status in sourceDomain.ComponentWiseLicenseStatus)
                    {

                        // One component marked LicenseValid is enough to go on reading settings.
                        if (status.ReasonForInvalid.HasFlag(LicenseStatus.LicenseValid))
                        {
                            hasValidLicense = true;
                            break;
                        }
                    }
                }

                // When the check runs and finds nothing valid, only the name, the dump list and
                // the license statuses are returned; no registry settings are read.
                if (!bypassLicenseCheck && !hasValidLicense)
                    return sourceDomain;

                var registryPath = Common.RegistryDefaultSpDomainsList + "\\" + domainName;
                // Opened writable because the schedule values below may be written. A missing
                // domain key throws on null, and the catch logs it.
                using (var subKey = Registry.LocalMachine.OpenSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    var subKeyList = subKey.GetValueNames();
                    var now = DateTime.Now;

                    // The times below are written through this open key: under Mono, closing a
                    // second handle to the same key, as SetLastCleanUpTime does, closes this one.
                    // Last Clean Up
                    if (subKeyList.Contains("DelRecDate"))
                    {
                        var recCleanup = subKey.GetValue("DelRecDate").ToString();
                        if (String.IsNullOrEmpty(recCleanup))
                        {
                            subKey.SetValue("DelRecDate", now.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                            DateTime.TryParse(recCleanup, CultureInfo.InvariantCulture, DateTimeStyles.None, out now);
                    }
                    else
                    {
                        // When absent, now is stored but yesterday is reported. For example, a
                        // first run at 10:00 stores 10:00 today and sets LastOldRecordsCleanupTime
                        // to 10:00 the day before.
                        subKey.SetValue("DelRecDate", now.ToString(CultureInfo.InvariantCulture));
                        now = now.AddDays(-1);
                    }
                    sourceDomain.LastOldRecordsCleanupTime = now;
                    
                    var now2 = DateTime.Now;
                    
                    // Licensed User Check
                    if (subKeyList.Contains("UserUpdateTime"))
                    {
                        var userUpdateTime = subKey.GetValue("UserUpdateTime").ToString();
                        if (string.IsNullOrEmpty(userUpdateTime))
                        {
                            subKey.SetValue("UserUpdateTime", now2.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                            DateTime.TryParse(userUpdateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out now2);
                    }
                    else
                    {
                        now2 = now2.AddDays(-1);
                    }
                    sourceDomain.LicensedUsersCheckTime = now2;

                    // A missing Globaladmininfo subkey throws on null. The catch then skips all
                    // later settings, including the database and component values.
                    using (var subKey2 = subKey.OpenSubKey("Globaladmininfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                    {
                        subKeyList = subKey2.GetValueNames();
                        // The default host stays when SubscriptionType is missing or is none of
                        // the four plan names matched exactly (after trimming) below.
                        sourceDomain.ApiHost = "manage.office.com";
                        if ( subKeyList.Contains("SubscriptionType"))
                        {
                            var type = subKey2.GetValue("SubscriptionType").ToString().Trim();
                            if (type == "Enterprise plan")
                                sourceDomain.ApiHost = "manage.office.com";
                            if (type == "GCC government plan")
                                sourceDomain.ApiHost = "manage-gcc.office.com";
                            if (type == "GCC High government plan")
                                sourceDomain.ApiHost = "manage.office365.us";
                            if (type == "DoD government plan")
                                sourceDomain.ApiHost = "manage.protection.apps.mil";

                        }

                        // App credentials are loaded only when both the client ID and the secret
                        // exist; only this path sets Modern_DomainName. The secret is decrypted
                        // with Common.DecyptString.
                        if (subKeyList.Contains("m_strClientID") && subKeyList.Contains("m_strSecretValue"))
                        {
                            sourceDomain.Modern_DomainName = sourceDomain.DomainName;
                            sourceDomain.ClientID = subKey2.GetValue("m_strClientID").ToString();
                            sourceDomain.SecretKey = Common.DecyptString(subKey2.GetValue("m_strSecretValue").ToString());
                        }

                        // User credentials need both values, and the password is decrypted the
                        // same way.
                        if ( subKeyList.Contains("m_strUserID") && subKeyList.Contains("m_strPass") )
                        {
                            sourceDomain.UserName = subKey2.GetValue("m_strUserID").ToString();
                            sourceDomain.Password = Common.DecyptString(subKey2.GetValue("m_strPass").ToString());
                        }
                        subKey2.Close();
                    }

                    using (var subKey2 = subKey.OpenSubKey("Auditdatabaseinfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                    {
                        subKeyList = subKey2.GetValueNames();
                        // A connection string is built only when the server, database and
                        // authentication values all exist.
                        if (subKeyList.Contains("strServerName") && subKeyList.Contains("strDBName") && subKeyList.Contains("strSQLAuthn"))
                        {
                            var sqlServer = subKey2.GetValue("strServerName").ToString();
                            var databaseName = subKey2.GetValue("strDBName").ToString();
                            var sqlAuthentication = subKey2.GetValue("strSQLAuthn").ToString();
                            var sqlUserName = string.Empty;
                            var sqlPassword = string.Empty;
                            // If strLogin is missing, ToString on null throws, so the error is
                            // logged and both login fields stay empty. If only strPassword is
                            // missing, the login is kept and the password stays empty.
                            try
                            {
                                sqlUserName = subKey2.GetValue("strLogin").ToString();
                                sqlPassword = Common.DecyptString(subKey2.GetValue("strPassword").ToString());
                            }
                            catch (Exception ex)
                            {
                                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetSourceDomainInfo", DateTime.Now, ex.Message, ex.StackTrace);
                            }

                            sourceDomain.SqlConnectionString = Common.GetConnectionString(sqlServer, databaseName, sqlUserName, sqlPassword, sqlAuthentication);
                        }

                        subKey2.Close();
                    }

                    // A missing Component value throws here, so no component flags are set.
                    var components = subKey.GetValue("Component").ToString();

                    // Matching is by ordinal, case-sensitive substring. For example,
                    // "OneDrive,Teams" sets the OneDrive and Teams flags and appends two
                    // LicenseValid entries. These entries are added after HasValidLicense's
                    // results, so a component can appear twice in the list.
                    if (components.Contains("OneDrive"))
                    {
                        sourceDomain.ComponentsToAudit = sourceDomain.ComponentsToAudit | ComponentToAudit.OneDrive;
                        sourceDomain.ComponentWiseLicenseStatus.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.OneDrive, ReasonForInvalid = LicenseStatus.LicenseValid });
                    }
                    if (components.Contains("AzureAd"))
                    {
                        sourceDomain.ComponentsToAudit = sourceDomain.ComponentsToAudit | ComponentToAudit.AzureAD;
                        sourceDomain.ComponentWiseLicenseStatus.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.AzureAD, ReasonForInvalid = LicenseStatus.LicenseValid });
                    }
                    if (components.Contains("Skype"))
                    {
                        sourceDomain.ComponentsToAudit = sourceDomain.ComponentsToAudit | ComponentToAudit.Skype;
                        sourceDomain.ComponentWiseLicenseStatus.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Skype, ReasonForInvalid = LicenseStatus.LicenseValid });
                    }
                    if (components.Contains("Teams"))
                    {
                        sourceDomain.ComponentsToAudit = sourceDomain.ComponentsToAudit | ComponentToAudit.Teams;
                        sourceDomain.ComponentWiseLicenseStatus.Add(new ComponentWiseLicenseStatus { ComponentName = LicensedComponent.Teams, ReasonForInvalid = LicenseStatus.LicenseValid });
                    }
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetSourceDomainInfo", DateTime.Now, ex.Message, ex.StackTrace);
            }
            // Runs on every path except the early return after a failed license check.
            GC.Collect();

            return sourceDomain;
        }

        /// <summary>
        /// Stores the domain's user count, encrypted with Common.EncryptString, as SPUserCount
        /// under a LicInfo subkey of the domain key. The subkey is created if absent. A missing
        /// domain key throws on null, and the error is logged.
        /// </summary>
        public static void SetUserCount(string domainName, string userCount, ErrorAndLog errorAndLog)
        {
            try
            {
                var sql = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl).GetSubKeyNames();
                // Because CreateSubKey also opens an existing key, this check only avoids an
                // unneeded create call.
                if (!sql.Contains("LicInfo"))
                {
                    Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl).CreateSubKey("LicInfo");

                }

                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName + "\\LicInfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {

                    subKey.SetValue("SPUserCount", Common.EncryptString(userCount));

                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetUserCount", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as SetUserCount but at the level of the domains-list key, so the LicInfo subkey
        /// sits beside the domain subkeys.
        /// </summary>
        public static void SetCollectiveUserCount(string userCount, ErrorAndLog errorAndLog)
        {
            try
            {

                var sql = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList , RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl).GetSubKeyNames();
                if (!sql.Contains("LicInfo"))
                {
                    Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl).CreateSubKey("LicInfo");

                }

                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\LicInfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {

                    subKey.SetValue("SPUserCount", Common.EncryptString(userCount));

                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetUserCount", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Opens the domain key read-only. Returns the current time when UserUpdateTime is absent
        /// or the key is missing; a stored value that will not parse with the invariant culture
        /// returns DateTime.MinValue.
        /// </summary>
        public static DateTime GetUserUpdateTime(string domainName, ErrorAndLog errorAndLog)
        {
            var userUpdateTime = DateTime.Now;
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName))
                {
                    if (subKey.GetValueNames().Contains("UserUpdateTime"))
                        DateTime.TryParse(subKey.GetValue("UserUpdateTime").ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out userUpdateTime);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetUserUpdateTime", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return userUpdateTime;
        }

        /// <summary>
        /// Stores the string as given. Readers parse it with the invariant culture, so a string in
        /// another format may read back as DateTime.MinValue.
        /// </summary>
        public static void SetUserUpdateTime(string domainName, string userUpdateTime, ErrorAndLog errorAndLog)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    subKey.SetValue("UserUpdateTime", userUpdateTime);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetUserUpdateTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes both window bounds as given. GetStartDate later reads EDate back as the start of
        /// the next window.
        /// </summary>
        public static void SetStartAndEndDate(string domainName, string startDate, string endDate, ErrorAndLog errorAndLog)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    subKey.SetValue("SDate", startDate);
                    subKey.SetValue("EDate", endDate);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetStartAndEndDate", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the start of the next collection window. It uses the stored EDate unless that
        /// value is missing, empty or falls on today or later, in which case it uses now minus one
        /// day, formatted as MM/dd/yyyy HH:mm:ss.
        /// </summary>
        public static string GetStartDate(string domainName, ErrorAndLog errorAndLog)
        {
            var strStartDate = string.Empty;
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    if (subKey.GetValueNames().Contains("EDate"))
                        strStartDate = subKey.GetValue("EDate").ToString();
                    if (string.IsNullOrEmpty(strStartDate))
                    {
                        var dt = DateTime.Now;
                        dt = dt.AddDays(-1);
                        strStartDate = dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // A stored value that does not parse gives DateTime.MinValue; the
                        // difference is then far above 24 hours, and the stored string is returned
                        // unchanged.
                        DateTime.TryParse(strStartDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var previousLastCreatedTime);
                        var dt = DateTime.Now;
                        dt = dt.Date;
                        // Whole dates are compared. For example, an EDate of yesterday at 18:00
                        // gives exactly 24 hours and keeps the stored string, while an EDate of
                        // today at 08:00 gives 0 and is replaced.
                        if (dt.Subtract(previousLastCreatedTime.Date).TotalHours < 24)
                        {
                            dt = DateTime.Now;
                            dt = dt.AddDays(-1);
                            strStartDate = dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                    }
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetStartDate", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return strStartDate;
        }

        /// <summary>
        /// Returns the current local time in the same invariant MM/dd/yyyy HH:mm:ss format that
        /// GetStartDate produces.
        /// </summary>
        public static string GetEndDate(string domainName, ErrorAndLog errorAndLog)
        {
            var strEndDate = string.Empty;
            try
            {
                strEndDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "GetEndDate", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return strEndDate;
        }

        /// <summary>
        /// Overwrites DelRecDate, which GetSourceDomainInfo parses with the invariant culture to
        /// set LastOldRecordsCleanupTime; the domain key must already exist.
        /// </summary>
        public static void SetLastCleanUpTime(string domainName, string lastCleanupRunDate, ErrorAndLog errorAndLog)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(Common.RegistryDefaultSpDomainsList + "\\" + domainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    subKey.SetValue("DelRecDate", lastCleanupRunDate);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "RegistryUtility", "SetLastCleanUpTime", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
    }
}
