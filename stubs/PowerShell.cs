// Stand-in for System.Management.Automation (PowerShell), which can't run on this host. It keeps
// the members that LicenseHelper calls; Invoke runs nothing, records one error that says so and
// names the commands it was asked to run (a script only by its length, as it may hold secrets),
// and returns no objects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Security;

namespace System.Management.Automation
{
    public class PowerShell : IDisposable
    {
        private readonly List<string> m_strAsked = new List<string>();

        private PowerShell()
        {
            Commands = new PSCommand(m_strAsked);
            Streams = new PSDataStreams();
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        /// <summary>
        /// The session state is ignored here, while PowerShell builds its runspace from it,
        /// including the modules added through ImportPSModule.
        /// </summary>
        public static PowerShell Create(InitialSessionState initialSessionState)
        {
            return new PowerShell();
        }

        public Runspace Runspace { get; set; }
        public PSCommand Commands { get; private set; }
        public PSDataStreams Streams { get; private set; }
        public bool HadErrors { get; private set; }

        public PowerShell AddScript(string script)
        {
            m_strAsked.Add("a script of " + script.Split('\n').Length + " lines");
            return this;
        }

        /// <summary>
        /// Unlike PowerShell, which runs the queued commands and returns their output, this stub
        /// runs nothing: it sets HadErrors, adds one error record and returns an empty collection.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            HadErrors = true;
            Streams.Error.Add(new ErrorRecord(new NotSupportedException("PowerShell is not available on this host; nothing was run: " + string.Join("; ", m_strAsked))));
            return new Collection<PSObject>();
        }

        public void Dispose()
        {
        }
    }

    public class PSCommand
    {
        private readonly List<string> m_strAsked;

        internal PSCommand(List<string> strAsked)
        {
            m_strAsked = strAsked;
        }

        public PSCommand AddCommand(Command command)
        {
            m_strAsked.Add(command.CommandText);
            return this;
        }

        public void Clear()
        {
            m_strAsked.Clear();
        }
    }

    public class PSDataStreams
    {
        public Collection<ErrorRecord> Error { get; } = new Collection<ErrorRecord>();
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class PSCredential
    {
        /// <summary>
        /// The user name and password are dropped, while PowerShell keeps them as UserName and
        /// Password.
        /// </summary>
        public PSCredential(string userName, SecureString password)
        {
        }
    }

    public class PSObject
    {
        public Dictionary<string, PSPropertyInfo> Properties { get; } = new Dictionary<string, PSPropertyInfo>();
    }

    public class PSPropertyInfo
    {
        public object Value { get; set; }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class InitialSessionState
    {
        public static InitialSessionState CreateDefault()
        {
            return new InitialSessionState();
        }

        public void ImportPSModule(string[] name)
        {
        }
    }

    public class Runspace
    {
        public void Open()
        {
        }
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(InitialSessionState initialSessionState)
        {
            return new Runspace();
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
        }

        public string CommandText { get; private set; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
    }
}
