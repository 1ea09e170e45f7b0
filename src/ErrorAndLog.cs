/*
 * Records diagnostic messages for an audit run in three places: an XML log file per run under the
 * program data folder, a text ActivityLogs.txt file for each domain, and a registry value for each
 * domain. The constructor fixes the log folder and the run's file name. WriteLog then loads or
 * creates that XML file, appends one entry, echoes the entry to the console and clears the error
 * state through ResetError. Size limits are checked before writing, and each write method swallows
 * its own failures.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;

namespace O365Audit
{
    public class ErrorAndLog
    {
        /// <summary>
        /// Success and ErrorString are restored to true and empty by ResetError, which WriteLog
        /// calls after every log attempt.
        /// </summary>
        public bool Success { get; set; }
        public string ErrorString { get; set; }
        /// <summary>
        /// Controls only the XML file write; WriteLog prints to the console whether this is set or
        /// not.
        /// </summary>
        public bool LogError { get; set; }
        public string CurrentLogFilePath { get; private set; }

        private string DefaultLoggerPath { get; set; }
        /// <summary>
        /// The getter reports an empty folder as null. Setting a new folder affects which folder is
        /// pruned, but CurrentLogFilePath keeps the folder chosen in the constructor.
        /// </summary>
        public string LoggerPath
        {
            get
            {
                return string.IsNullOrEmpty(DefaultLoggerPath) ? null : DefaultLoggerPath;
            }
            set { DefaultLoggerPath=value; }
        }
        public ErrorAndLog(DateTime logTime, bool logErrors)
        {
            // The trailing separator lets the file name be appended by plain concatenation on the
            // next lines.
            DefaultLoggerPath = Path.Combine(Environment.ExpandEnvironmentVariables("%programdata%"), "LepideAuditSuite", "ErrorLog", "O365") + Path.DirectorySeparatorChar;
            if (!Directory.Exists(DefaultLoggerPath))
            {
                Directory.CreateDirectory(DefaultLoggerPath);
            }
            // Runs started within the same second share one file name, so their entries land in
            // the same document.
            CurrentLogFilePath = DefaultLoggerPath + logTime.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".log";
            LogError = logErrors;
            Success = true;
        }
        /// <summary>
        /// Deletes every file directly in the log folder, including the current log, once their
        /// combined size reaches the limit. WriteLog then starts a new document because the file no
        /// longer exists.
        /// </summary>
        private void MonitorAndDeleteJunkLogs()
        {
            if (Directory.Exists(DefaultLoggerPath))
            {
                string[] fileList = Directory.GetFiles(DefaultLoggerPath, "*.*");
                long folderSizeInBytes = 0;
                foreach (string fileName in fileList)
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    folderSizeInBytes += fileInfo.Length;
                }
                // 500 × 1,048,576 = 524,288,000 bytes.
                if (folderSizeInBytes >= (500 * 1048576))
                {
                    foreach (string fileName in fileList)
                    {
                        File.Delete(fileName);
                    }
                }
            }
        }
        public void ResetError()
        {
            ErrorString = string.Empty;
            Success = true;
        }
        /// <summary>
        /// Adds one entry to the XML file, holding a Location child (class as the From attribute,
        /// method as its text), an ErrorOrMsg child, and for errors a StackTrace child.
        /// </summary>
        public void WriteLog(LogType logType, string className, string methodName, DateTime timeOfLog, string errorString, string stackTrace)
        {
            try
            {
                if (LogError)
                {
                    MonitorAndDeleteJunkLogs();
                    XmlDocument xmlDocument = new XmlDocument();
                    XmlNode rootNode = null;
                    // The root element takes the name of the first entry's log type. Later entries
                    // of either type are appended under that same root.
                    if (File.Exists(CurrentLogFilePath))
                    {
                        xmlDocument.Load(CurrentLogFilePath);
                        rootNode = xmlDocument.DocumentElement;
                    }
                    else
                    {
                        rootNode = xmlDocument.CreateElement(logType.ToString());
                        xmlDocument.AppendChild(rootNode);
                    }
                    // The element name is the type prefix followed by a 12-hour timestamp with AM
                    // or PM. Entries logged within the same second get identical names but are
                    // still added as separate siblings.
                    string logMode = (logType == LogType.Error ? "Error_" : "Info_") + timeOfLog.ToString("MM_dd_yyyy_hh_mm_ss_tt", CultureInfo.InvariantCulture);
                    XmlNode ExceptionNode = xmlDocument.CreateElement(logMode);
                    rootNode.AppendChild(ExceptionNode);

                    XmlNode LoacationNode = xmlDocument.CreateElement("Location");

                    XmlAttribute FromAttribute = xmlDocument.CreateAttribute("From");
                    FromAttribute.Value = className;
                    LoacationNode.Attributes.Append(FromAttribute);

                    LoacationNode.InnerText = methodName;

                    ExceptionNode.AppendChild(LoacationNode);

                    XmlNode ErrorOrMsgNode = xmlDocument.CreateElement("ErrorOrMsg");
                    XmlAttribute Attribute = xmlDocument.CreateAttribute("Type");
                    Attribute.Value = logType == LogType.Error ? "Error" : "Info";
                    ErrorOrMsgNode.InnerText = errorString;
                    ErrorOrMsgNode.Attributes.Append(Attribute);
                    ExceptionNode.AppendChild(ErrorOrMsgNode);
                    if (logType == LogType.Error)
                    {
                        XmlNode StackTraceNode = xmlDocument.CreateElement("StackTrace");
                        // The stack trace is HTML-encoded before being stored, so a reader must
                        // HTML-decode it after the XML is parsed.
                        StackTraceNode.InnerText = HttpUtility.HtmlEncode(stackTrace);
                        ExceptionNode.AppendChild(StackTraceNode);
                    }
                    xmlDocument.Save(CurrentLogFilePath);
                }
                Console.WriteLine(logType.ToString() + ":\tAt: " + timeOfLog.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) + "\tClass: "+className+"\tMethod: "+methodName+"\tErrorMessage: " + errorString);
            }
            catch
            {
            }
            // Runs even when the write threw, so callers always find Success reset to true.
            ResetError();
        }

        /// <summary>
        /// For an ExecutionPath such as X\App, the separator is added first, GetParent returns
        /// X\App and Parent returns X. The log folder is therefore X\&lt;domain name&gt;(Office
        /// 365)\ErrorLogs. Nothing is written unless that folder already exists.
        /// </summary>
        public void WriteErrorLogs(string strDomain, string strLog)
        {
            try
            {
                string execPath = Common.ExecutionPath;
                string strPath = Directory.GetParent((execPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? execPath : execPath+Path.DirectorySeparatorChar)).Parent.FullName+Path.DirectorySeparatorChar+Common.AlterUrlToFileName(strDomain) + "(Office 365)" + Path.DirectorySeparatorChar + "ErrorLogs";
                if (Directory.Exists(strPath))
                {
                    foreach (string txtFileName in Directory.EnumerateFiles(strPath, "*.txt"))
                    {
                        // Any .txt file larger than 2 MB is removed, ActivityLogs.txt included, so
                        // that file starts again empty.
                        if (File.Exists(txtFileName) && GetFileSizeInMB(txtFileName) > 2)
                            File.Delete(txtFileName);
                    }
                    strPath += Path.DirectorySeparatorChar + "ActivityLogs.txt";
                    string strData = "-------------------------------Error------------------------\n";
                    strData += strLog; strData += "\n-----------------------------Error-----------------------------\n\n";
                    File.AppendAllText(strPath, strData);
                }
            }
            catch (Exception)
            {

            }
            catch { }

        }

        /// <summary>
        /// Returns 0 when the size cannot be read, which keeps the file from being deleted.
        /// </summary>
        private double GetFileSizeInMB(string str_FilePath)
        {
            double sizeInMB = 0;
            try
            {
                FileInfo fileInfo = new FileInfo(str_FilePath);
                sizeInMB = fileInfo.Length / (1024.0 * 1024.0);
            }
            catch (Exception)
            {

            }
            return sizeInMB;
        }
        /// <summary>
        /// Writes a string value under HKLM at the domain-list key, the domain name, then the
        /// operation type. The key is not created, so OpenSubKey returns null when it is absent and
        /// the resulting exception is swallowed.
        /// </summary>
        public void WriteLogToRegistry(string operationType, string domainName, string valueName, string message)
        {
            try
            {
                string strKey = Common.RegistryDefaultSpDomainsList + "\\" + domainName + "\\" + operationType;
                using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKey,
                Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl))
                {
                    regKey.SetValue(valueName, message);
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                string str = ex.Message;
            }
        }
    }
}
