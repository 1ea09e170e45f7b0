/*
 * Runs a Python script from the stubs folder as a child process on a free loopback port and stops
 * it on Dispose; the constructor returns only after the script's first output line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace O365Audit.Tests
{
    /// <summary>
    /// One of the Python stand-ins in stubs/, started on a free port of this machine; it is
    /// stopped on Dispose.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process m_process;

        public StandIn(string strScript, string strArguments)
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // script can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(StubsFolder, strScript) + "\" --port " + Port + " " + strArguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in prints one line once it listens.
            m_process.StandardOutput.ReadLine();
        }

        public int Port { get; private set; }

        public static string StubsFolder
        {
            get
            {
                DirectoryInfo folder = new DirectoryInfo(Common.ExecutionPath);
                // Walks up from the program's folder to the first one holding stubs/records.
                while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "records")))
                {
                    folder = folder.Parent;
                }
                return Path.Combine(folder.FullName, "stubs");
            }
        }

        public void Dispose()
        {
            if (!m_process.HasExited)
            {
                m_process.Kill();
            }
            // Waiting after Kill means the process has ended when Dispose returns.
            m_process.WaitForExit();
        }
    }
}
