// STAND-IN: the Perforce client library (P4API) is served by no package registry and its server
// can't be had here. This is a small replacement with only the members that the project calls.
// Its "server" is a plain text file named by the P4API_SERVER environment variable:
//     port localhost:1666          the port the server answers on
//     user NAME PASSWORD           a user and the user's password
//     client NAME OWNER            a workspace and the user who owns it
// Settings ("set") are kept where Perforce keeps them on Windows: the current user's registry,
// HKEY_CURRENT_USER\Software\Perforce\Environment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace P4API
{

    /// <summary>
    /// Which command errors throw.
    /// </summary>
    public enum P4ExceptionLevels
    {
        NoExceptionOnErrors,
        ExceptionOnBothErrorsAndWarnings,
    }

    /// <summary>
    /// One record of a command's output.
    /// </summary>
    public class P4Record
    {
        public IDictionary<String, String> Fields { get; private set; }

        public String this[String key]
        {
            get { return (this.Fields[key]); }
        }

        internal P4Record(IDictionary<String, String> fields)
        {
            this.Fields = fields;
        }
    }

    /// <summary>
    /// The records of a command's output.
    /// </summary>
    public class P4RecordSet : IEnumerable<P4Record>
    {
        private readonly List<P4Record> m_Records;

        internal P4RecordSet(IEnumerable<P4Record> records)
        {
            this.m_Records = records.ToList();
        }

        public IEnumerator<P4Record> GetEnumerator()
        {
            return (this.m_Records.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
    }

    /// <summary>
    /// A connection to a Perforce server.
    /// </summary>
    public class P4Connection : IDisposable
    {
        private const String SETTINGS_KEY = @"Software\Perforce\Environment";
        private List<String[]> m_Server;
        private bool m_LoggedIn;

        public String Port { get; set; }
        public String User { get; set; }
        public String Client { get; set; }
        public P4ExceptionLevels ExceptionLevel { get; set; }

        public P4Connection()
        {
            this.ExceptionLevel = P4ExceptionLevels.ExceptionOnBothErrorsAndWarnings;
        }

        /// <summary>
        /// Connect to the server at Port; throws when no server answers there.
        /// </summary>
        public void Connect()
        {
            String filename = Environment.GetEnvironmentVariable("P4API_SERVER");
            List<String[]> server = (String.IsNullOrEmpty(filename) || !File.Exists(filename)) ? new List<String[]>() :
                File.ReadAllLines(filename).Select(l => l.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            if (!server.Any(e => e.Length == 2 && e[0] == "port" && String.Equals(e[1], this.Port, StringComparison.OrdinalIgnoreCase)))
                throw (new InvalidOperationException(String.Format("Connect to server failed; check $P4PORT ({0}).", this.Port)));
            this.m_Server = server;
            this.m_LoggedIn = false;
        }

        /// <summary>
        /// Log User in.
        /// </summary>
        public void Login(String password)
        {
            this.m_LoggedIn = (null != this.m_Server) &&
                this.m_Server.Any(e => e.Length == 3 && e[0] == "user" && e[1] == this.User && e[2] == password);
            if (!this.m_LoggedIn)
                this.Error("Perforce password (P4PASSWD) invalid or unset.");
        }

        public void Disconnect()
        {
            this.m_Server = null;
            this.m_LoggedIn = false;
        }

        /// <summary>
        /// Run a command: "set" (no argument: every setting as records of var and value;
        /// "NAME=VALUE": set it, or clear it when VALUE is empty) or "clients" ("-u USER": only
        /// USER's), whose records hold client and owner.
        /// </summary>
        public P4RecordSet Run(String command, params String[] args)
        {
            if ("set" == command)
                return (RunSet(args));
            if ("clients" != command)
                return (this.Error(String.Format("Unknown command. Try 'p4 help' for info ({0}).", command)));
            if (!this.m_LoggedIn)
                return (this.Error("Perforce password (P4PASSWD) invalid or unset."));

            int user = Array.IndexOf(args, "-u");
            return (new P4RecordSet(this.m_Server.
                Where(e => e.Length == 3 && e[0] == "client" && (user < 0 || user + 1 >= args.Length || e[2] == args[user + 1])).
                Select(e => new P4Record(new Dictionary<String, String>() { { "client", e[1] }, { "owner", e[2] } }))));
        }

        /// <summary>
        /// Whether the connection is up and, as asked, User is logged in and Client is a
        /// workspace that User owns.
        /// </summary>
        public bool IsValidConnection(bool checkLogin, bool checkClient)
        {
            return (null != this.m_Server && (!checkLogin || this.m_LoggedIn) &&
                (!checkClient || this.m_Server.Any(e => e.Length == 3 && e[0] == "client" && e[1] == this.Client && e[2] == this.User)));
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        private static P4RecordSet RunSet(String[] args)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SETTINGS_KEY))
            {
                foreach (String arg in args)
                {
                    int separator = arg.IndexOf('=');
                    String name = arg.Substring(0, separator), value = arg.Substring(separator + 1);
                    if (String.IsNullOrEmpty(value))
                        key.DeleteValue(name, false);
                    else
                        key.SetValue(name, value);
                }
                return (new P4RecordSet(args.Any() ? new P4Record[0] : key.GetValueNames().Select(n => new P4Record(
                    new Dictionary<String, String>() { { "var", n }, { "value", (String)key.GetValue(n) } }))));
            }
        }

        private P4RecordSet Error(String message)
        {
            if (P4ExceptionLevels.NoExceptionOnErrors != this.ExceptionLevel)
                throw (new InvalidOperationException(message));
            return (new P4RecordSet(new P4Record[0]));
        }
    }

} // P4API namespace
