/*
 * Creates a uniquely named tenant through O365Console.Program.WriteTenant, which returns its
 * folder. It then gives tests raw read and write access to the tenant's registry key, plus a
 * freshly read SourceDomainInfo. Dispose deletes the key tree and the folder. The assembly
 * attribute turns off parallel test runs, so tests that change shared global settings, licence
 * refusals or the running program do not overlap.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace O365Audit.Tests
{
    /// <summary>
    /// A tenant written by the console stand-in, as the product console writes one; its keys and
    /// folder go again on Dispose.
    /// </summary>
    internal sealed class TestTenant : IDisposable
    {
        public TestTenant(string strComponents = "AzureAd OneDrive Skype Teams", string strSqlServer = "127.0.0.1,1", string strDatabase = "AuditDb", string strSecret = "secret")
        {
            // Ten hex digits of a GUID keep this tenant's key and folder apart from every other
            // test's.
            Name = "t" + Guid.NewGuid().ToString("N").Substring(0, 10) + ".onmicrosoft.com";
            Folder = O365Console.Program.WriteTenant(Name, "client-id", strSecret, strSqlServer, strDatabase, "sa", "pass'word", strComponents, Common.ExecutionPath);
        }

        public string Name { get; private set; }
        public string Folder { get; private set; }
        public string KeyPath { get { return Common.RegistryDefaultSpDomainsList + "\\" + Name; } }

        public object Read(string strSubKey, string strValue)
        {
            // A null subkey means the tenant key itself; a missing key gives null through ?. and a
            // missing value gives null from GetValue.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath + (strSubKey == null ? "" : "\\" + strSubKey)))
            {
                return key?.GetValue(strValue);
            }
        }

        public void Write(string strSubKey, string strValue, string strData)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath + (strSubKey == null ? "" : "\\" + strSubKey)))
            {
                key.SetValue(strValue, strData);
            }
        }

        public SourceDomainInfo DomainInfo(ErrorAndLog log)
        {
            // Each call reads the registry again, so a value set with Write shows up in the next
            // call.
            return RegistryUtility.GetSourceDomainInfo(Name, log, true);
        }

        public void Dispose()
        {
            // false stops DeleteSubKeyTree from throwing when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
