using System;
using System.Windows.Forms;
using System.Threading;

namespace O365Audit
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                string appGuid = "C35647F2-957A-AB45-B9E6-88995E5DCB45";
                // The "Global\\" prefix makes the mutex visible across all sessions on the
                // machine, so only one instance runs machine-wide, not just one per logged-on
                // user.
                using (Mutex mutex = new Mutex(false, "Global\\" + appGuid))
                {
                    // A zero timeout tests ownership without blocking; a second launch exits at
                    // once with no message.
                    if (!mutex.WaitOne(0, false))
                    {
                        return;
                    }
                    GC.Collect();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Blocks until the main form closes; the mutex is held for the whole run.
                    Application.Run(new O365BG());
                    // releases mutex properly
                    mutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                // A failed start or run is written to the error log instead of being dropped.
                new ErrorAndLog(DateTime.Now, true).WriteLog(LogType.Error, "Program", "Main", DateTime.Now, ex.Message, ex.StackTrace);
            }
        }
    }
}
