using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace O365Audit
{
    /// <summary>
    /// Shared paths, registry location, text helpers, connection strings and the two encryption
    /// pairs: EncryptString/DecyptString for secrets and counts kept in the settings, and
    /// EncryptStringNew/DecryptStringNew for licence values.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Folder of the running program. The tenant folders sit in its parent.
        /// </summary>
        public static string ExecutionPath
        {
            get
            {
                return Path.GetDirectoryName(typeof(Common).Assembly.Location);
            }
        }

        /// <summary>
        /// Registry key under HKEY_LOCAL_MACHINE that lists the tenants, one subkey each. It sits
        /// under the same root as the keys read by RegistryUtility.ReadStatusFromRegistry.
        /// </summary>
        public static string RegistryDefaultSpDomainsList
        {
            get
            {
                return (Environment.Is64BitOperatingSystem ? "SOFTWARE\\Wow6432Node" : "Software") + "\\SysazoAuditor Suite\\SysazoAuditor Suite\\O365DomainsList";
            }
        }

        /// <summary>
        /// Placed after each element of the JSON array in a dump file; JSON reads it as white space.
        /// </summary>
        public static string JsonDivider
        {
            get
            {
                return Environment.NewLine;
            }
        }

        /// <summary>
        /// Turns a tenant name or URL into a name usable as a file or folder name, for example
        /// "https://contoso.sharepoint.com/" gives "contoso.sharepoint.com".
        /// </summary>
        public static string AlterUrlToFileName(string strUrl)
        {
            string strName = Regex.Replace(strUrl, "^https?://", "", RegexOptions.IgnoreCase).TrimEnd('/');
            return Regex.Replace(strName, "[\\\\/:*?\"<>|]", "_");
        }

        /// <summary>
        /// Puts a space between the words of a camel-case name, so "PermissionLevelAdded" gives
        /// "Permission Level Added" and "IRMEnabledSet" gives "IRM Enabled Set". Text that is
        /// already spaced is left as it is.
        /// </summary>
        public static string SplitCamelCase(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return Regex.Replace(str, "(?<=\\p{Ll})(?=\\p{Lu})|(?<=\\p{Lu})(?=\\p{Lu}\\p{Ll})", " ");
        }

        /// <summary>
        /// English name of the language with this LCID, or an empty string when no culture has it.
        /// </summary>
        public static string GetLanguageNameFromLCID(int nLCID)
        {
            try
            {
                return new CultureInfo(nLCID).EnglishName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Connection string for the audit database. "Windows Authentication" uses the service's
        /// own account; any other value signs in with the SQL login and password.
        /// </summary>
        public static string GetConnectionString(string strServer, string strDatabase, string strUser, string strPassword, string strAuthentication)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = strServer;
            builder.InitialCatalog = strDatabase;
            if (strAuthentication == "Windows Authentication")
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = strUser;
                builder.Password = strPassword;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Connection string for the master database of the same server, with the same SQL login;
        /// without a login it uses the service's own account.
        /// </summary>
        public static string GetMasterConnectionString(string strDataSource, string strUserId, string strPassword)
        {
            return GetConnectionString(strDataSource, "master", strUserId, strPassword, string.IsNullOrEmpty(strUserId) ? "Windows Authentication" : "SQL Server Authentication");
        }

        public static string EncryptString(string strText)
        {
            return Encrypt(strText, "O365Audit.Settings");
        }

        public static string DecyptString(string strText)
        {
            return Decrypt(strText, "O365Audit.Settings");
        }

        public static string EncryptStringNew(string strText)
        {
            return Encrypt(strText, "O365Audit.Licence");
        }

        public static string DecryptStringNew(string strText)
        {
            return Decrypt(strText, "O365Audit.Licence");
        }

        /// <summary>
        /// AES with a key drawn from the purpose name and a new IV for every value; the result is
        /// the IV followed by the cipher text, in Base64.
        /// </summary>
        private static string Encrypt(string strText, string strPurpose)
        {
            using (Aes aes = CreateAes(strPurpose))
            {
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(strText ?? string.Empty);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// An empty value stands for an absent one and gives an empty string back.
        /// </summary>
        private static string Decrypt(string strText, string strPurpose)
        {
            if (string.IsNullOrEmpty(strText))
            {
                return string.Empty;
            }
            byte[] data = Convert.FromBase64String(strText.Trim());
            using (Aes aes = CreateAes(strPurpose))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        private static Aes CreateAes(string strPurpose)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(strPurpose, Encoding.UTF8.GetBytes("C35647F2-957A-AB45"), 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
