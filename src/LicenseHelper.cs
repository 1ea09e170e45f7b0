/*
 * Counts a tenant's licensed users in two ways by running PowerShell in-process. One path builds a
 * script that takes an app-only token and queries Microsoft Graph, then writes the measured count
 * to a text file that is parsed and deleted. The other signs in through the MSOnline module and
 * counts users flagged as licensed. Both catch every exception, log it through the passed
 * ErrorAndLog and return the count held at that point, normally 0. Script errors and parsed counts
 * from the token path also go to a size-capped text log. QuotePowerShell turns caller values into
 * single-quoted literals before they enter the script.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;

namespace O365Audit
{
    public class LicenseHelper : IDisposable
    {
        /// <summary>
        /// The finalizer only routes to Dispose; the class keeps no instance state to release.
        /// </summary>
        ~LicenseHelper()
        {
            Dispose();
        }

        public void Dispose()
        {
            System.GC.Collect();
        }
        /// <summary>
        /// Appends one timestamped line to a log file under a subfolder of the given path, creating
        /// the folder first. Then it deletes any text file in that folder larger than 1 MB,
        /// including the file just written, so the log restarts once it grows past that size. Any
        /// IO failure is swallowed, so logging can never break the caller.
        /// </summary>
        internal static void WriteLicErrorLog(string ExecutionPath, string Errors)
        {
            try
            {
                string errorDirectory = ExecutionPath + Path.DirectorySeparatorChar + "License Error";
                if (!System.IO.Directory.Exists(errorDirectory))
                    System.IO.Directory.CreateDirectory(errorDirectory);

                System.IO.File.AppendAllText(errorDirectory + Path.DirectorySeparatorChar + "ErrorLogs.txt", DateTime.Now.ToString() + "    " + Errors + System.Environment.NewLine);

                foreach (var item in System.IO.Directory.EnumerateFiles(errorDirectory, "*.txt"))
                {
                    if (System.IO.File.Exists(item))
                    {
                        // A size of 0 from GetFileSizeInMB (also its value on failure) never
                        // triggers deletion.
                        if (GetFileSizeInMB(item) > 1.00)
                        {
                            System.IO.File.Delete(item);
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Converts the file length from bytes to megabytes by dividing by 1024 twice. For example,
        /// 1,572,864 bytes becomes 1.5. Any exception, such as a missing file or denied access,
        /// yields 0.
        /// </summary>
        internal static double GetFileSizeInMB(string str_FilePath)
        {
            double returnValue = 0.0;
            try
            {
                // Create a new FileInfo object.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(str_FilePath);
                returnValue = (fileInfo.Length / 1024f) / 1024f;
                return returnValue;
            }
            catch (Exception)
            {
            }
            return returnValue;
        }
        /// <summary>
        /// Makes any caller string a literal single-quoted PowerShell token, so it cannot end the
        /// quote or be expanded as a variable. PowerShell also treats the four typographic single
        /// quotes as quote marks, so each is doubled like the ASCII one. For example, O'Brien
        /// becomes 'O''Brien'. Null becomes ''.
        /// </summary>
        private static string QuotePowerShell(string value)
        {
            string text = value ?? "";
            text = text.Replace("'", "''")
                       .Replace("\u2018", "\u2018\u2018")
                       .Replace("\u2019", "\u2019\u2019")
                       .Replace("\u201A", "\u201A\u201A")
                       .Replace("\u201B", "\u201B\u201B");
            return "'" + text + "'";
        }
        /// <summary>
        /// Builds and runs a script that does three things. It posts a client-credentials request
        /// to the tenant's token endpoint. It calls the Graph users endpoint with the returned
        /// bearer token. It pipes users whose AssignedLicenses is not empty into Measure-Object,
        /// writing that output to a text file. The file is then read back for its Count line and
        /// deleted. Returns 0 on script errors, on a missing file or on an unparsable count.
        /// </summary>
        public static int GetLicensedUserCountModernAuth(string strClientId, string strSecretKey, string strModernDomainName, ErrorAndLog errorAndLog)
        {
            int licenseUserCount = 0;
            try
            {
                string executingDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The working folder is named after the domain, so each tenant gets its own count
                // file and error log.
                executingDirectoryPath = executingDirectoryPath + Path.DirectorySeparatorChar + strModernDomainName + "(Office 365)";
                if (!System.IO.Directory.Exists(executingDirectoryPath))
                    System.IO.Directory.CreateDirectory(executingDirectoryPath);
                string fileName = executingDirectoryPath + Path.DirectorySeparatorChar + "OffLicenseCount11.txt";

                // Domain, client id and secret go through QuotePowerShell so quotes in them cannot
                // alter the hashtable syntax.
                StringBuilder bodyPartForCommand = new StringBuilder("$Body = @{\r\n'tenant' =" + QuotePowerShell(strModernDomainName) + "\r\n", 5);
                bodyPartForCommand.Append("'client_id' = " + QuotePowerShell(strClientId) + "\r\n");
                bodyPartForCommand.Append("'scope' = 'https://graph.microsoft.com/.default'\r\n");
                bodyPartForCommand.Append("'client_secret' = " + QuotePowerShell(strSecretKey) + "\r\n");
                bodyPartForCommand.Append("'grant_type' = 'client_credentials'\r\n}\r\n");
                StringBuilder paramPartForCommand = new StringBuilder("$Params = @{\r\n'Uri' = " + QuotePowerShell("https://login.microsoftonline.com/" + strModernDomainName + "/oauth2/v2.0/token") + "\r\n", 4);
                paramPartForCommand.Append("'Method' = 'Post'\r\n");
                paramPartForCommand.Append("'Body' = $Body\r\n");
                paramPartForCommand.Append("'ContentType' = 'application/x-www-form-urlencoded'\r\n}\r\n");
                string strPowerShellScript = bodyPartForCommand.Append(paramPartForCommand) + "\r\n$AuthResponse = Invoke-RestMethod @Params\r\n";
                // Double quotes here let PowerShell expand the token from the first call into the
                // header at run time.
                strPowerShellScript = strPowerShellScript + "$Headers = @{\r\n'Authorization' =\"Bearer $($AuthResponse.access_token)\"\r\n}\r\n";
                // Single quotes keep $select literal; inside double quotes PowerShell would treat
                // it as a variable and drop it from the query.
                strPowerShellScript = strPowerShellScript + "$Result = Invoke-RestMethod -Uri 'https://graph.microsoft.com/v1.0/users?$select=userPrincipalName,AssignedLicenses' -Headers $Headers\r\n";
                strPowerShellScript = strPowerShellScript + " $Result.value | Select-Object  userprincipalname,AssignedLicenses,skuId | where AssignedLicenses -NE \"\" | Measure-Object | Out-File -FilePath " + QuotePowerShell(fileName);

                //Initial Session state
                Runspace run = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault());
                run.Open();

                PowerShell PowerShellInstance = PowerShell.Create();
                PowerShellInstance.Runspace = run;

                //script requesting a token and counting the licensed users
                PowerShellInstance.AddScript(strPowerShellScript);

                //run the PowerShell instance
                PowerShellInstance.Invoke();

                //Capture error, if any
                if (PowerShellInstance.HadErrors)
                {
                    // Only the first error record is reported; the count stays 0 in this branch.
                    string strException = PowerShellInstance.Streams.Error.ElementAt(0).Exception.Message;
                    string strStackTrace = PowerShellInstance.Streams.Error.ElementAt(0).Exception.StackTrace;
                    WriteLicErrorLog(executingDirectoryPath, strException + "   " + strStackTrace);
                    errorAndLog.WriteLog(LogType.Error, "LicenseHelper", "GetLicensedUserCountModernAuth", DateTime.Now, strException, strStackTrace);
                }
                else
                {
                    if (File.Exists(fileName))
                    {
                        string[] lines = File.ReadAllLines(fileName);
                        foreach (string strLine in lines)
                        {
                            // Measure-Object writes a line like "Count    : 42". Splitting on ':'
                            // gives " 42", which int.TryParse accepts despite the leading spaces,
                            // so the result is 42. A failed parse leaves 0.
                            if (strLine.Contains("Count"))
                            {
                                int.TryParse(strLine.Split(':')[1], out licenseUserCount);
                                WriteLicErrorLog(executingDirectoryPath, "User Count : " + licenseUserCount);
                                break;
                            }
                        }
                        // The file is removed after reading so a later run cannot pick up a stale
                        // count.
                        File.Delete(fileName);
                    }
                }
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "LicenseHelper", "GetLicensedUserCountModernAuth", DateTime.Now, ex.Message, ex.StackTrace);
            }
            return licenseUserCount;
        }
        /// <summary>
        /// Signs in with a user name and password through the MSOnline module. It then lists up to
        /// 500000 users and counts those whose IsLicensed property reads "true" in any letter case.
        /// An exception part-way through the loop, such as a user without that property, is logged
        /// and returns the count reached so far.
        /// </summary>
        public static int GetLicensedUserCount(string userName, string password, ErrorAndLog errorAndLog)
        {
            int licenseUserCount = 0;
            try
            {
                //Create a secure password and scripting credentials object
                SecureString securePassword = new SecureString();
                // The password is copied character by character because SecureString has no
                // constructor taking a plain string.
                foreach (char c in password)
                        securePassword.AppendChar(c);

                PSCredential credentialObject = new PSCredential(userName, securePassword);

                // Create the initial session state.
                InitialSessionState initial = InitialSessionState.CreateDefault();

                //import the MSOnline module
                initial.ImportPSModule(new[] { "MSOnline" });

                using (PowerShell powerShellInstance = PowerShell.Create(initial))
                {
                    //define the cmdlet that will be used in the command and add to the command instance
                    Command cmdLetToAdd = new Command("Connect-MsolService");

                    //add parameters to the above cmdlet
                    cmdLetToAdd.Parameters.Add("Credential", credentialObject);

                    //Add command to the instance
                    powerShellInstance.Commands.AddCommand(cmdLetToAdd);

                    //power shell instance to run the command
                    powerShellInstance.Invoke();
                    // Clearing is required: AddCommand appends to the current pipeline, so without
                    // it the next Invoke would run the sign-in again with Get-MsolUser piped after
                    // it.
                    powerShellInstance.Commands.Clear();

                    //define the cmdlet that will be used in the command and add to the command instance
                    Command cmdLetToAdd2 = new Command("Get-MsolUser");

                    //add parameters to the above cmdlet
                    cmdLetToAdd2.Parameters.Add("MaxResults", "500000");

                    //Add command to the instance
                    powerShellInstance.Commands.AddCommand(cmdLetToAdd2);
                    System.Collections.ObjectModel.Collection<PSObject> result = powerShellInstance.Invoke();
                    licenseUserCount = 0;
                    foreach (PSObject item in result)
                    {
                        if (string.Equals(item.Properties["IsLicensed"].Value.ToString(), "true", StringComparison.OrdinalIgnoreCase))
                            licenseUserCount = licenseUserCount + 1;
                    }
                    powerShellInstance.Dispose();
                }
                credentialObject = null;
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                errorAndLog.WriteLog(LogType.Error, "LicenseHelper", "GetLicensedUserCount1", DateTime.Now, ex.Message, ex.StackTrace);
            }

            return licenseUserCount;
        }
    }
}
