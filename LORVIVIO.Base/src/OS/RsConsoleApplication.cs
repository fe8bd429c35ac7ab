using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.OS
{

    /// <summary>
    /// A long command-line option ("--name value" or "--name=value").
    /// </summary>
    public class LongOption
    {
        /// <summary>
        /// Whether the option takes an argument.
        /// </summary>
        public enum ArgType
        {
            /// <summary>
            /// A flag without argument.
            /// </summary>
            None,

            /// <summary>
            /// An argument may follow; without one the option's value is empty.
            /// </summary>
            Optional,
        }

        public String Name { get; private set; }
        public ArgType Type { get; private set; }
        public String Description { get; private set; }

        public LongOption(String name, ArgType type, String description)
        {
            this.Name = name;
            this.Type = type;
            this.Description = description;
        }
    }

    /// <summary>
    /// The options that every console application has.
    /// </summary>
    public class CommandOptions
    {
        /// <summary>
        /// --nopopups: show no message boxes.
        /// </summary>
        public bool NoPopups { get; internal set; }
    }

    /// <summary>
    /// The registered options given on the command line, with their values.
    /// </summary>
    public class CommandLineOptions
    {
        private readonly IDictionary<String, Object> m_Values = new Dictionary<String, Object>();

        public bool HasOption(String name)
        {
            return (this.m_Values.ContainsKey(name));
        }

        /// <summary>
        /// The option's value; null when the option was not given.
        /// </summary>
        public Object this[String name]
        {
            get
            {
                Object value;
                return (this.m_Values.TryGetValue(name, out value) ? value : null);
            }
            internal set { this.m_Values[name] = value; }
        }
    }

    /// <summary>
    /// Console application: Run reads the command line, creates the log (and a log file named
    /// after the program), calls ConsoleMain and makes its result the exit code.
    /// </summary>
    public abstract class RsConsoleApplication
    {
        #region Constants
        private const String NOPOPUPS = "nopopups";
        #endregion // Constants

        #region Member Data
        private readonly List<LongOption> m_Options = new List<LongOption>();
        #endregion // Member Data

        #region Properties
        public IUniversalLog Log { get; private set; }
        public CommandOptions CommandOptions { get; private set; }
        public CommandLineOptions CommandLineOptions { get; private set; }
        #endregion // Properties

        #region Constructor
        protected RsConsoleApplication()
        {
            this.RegisterCommandlineArg(NOPOPUPS, LongOption.ArgType.None, "Show no message boxes.");
        }
        #endregion // Constructor

        #region Public Methods
        public void RegisterCommandlineArg(String name, LongOption.ArgType type, String description)
        {
            this.m_Options.Add(new LongOption(name, type, description));
        }

        /// <summary>
        /// Run with the process's command line; returns the exit code.
        /// </summary>
        public int Run()
        {
            return (this.Run(Environment.GetCommandLineArgs().Skip(1).ToArray()));
        }

        /// <summary>
        /// Run with the given arguments; returns the exit code, which is also the process's:
        /// ConsoleMain's result, or 1 when it throws.
        /// </summary>
        public int Run(String[] args)
        {
            this.Log = LogFactory.CreateUniversalLog(this.GetType().Assembly.GetName().Name);
            LogFactory.CreateUniversalLogFile(this.Log);
            this.CommandOptions = new CommandOptions();
            this.CommandLineOptions = new CommandLineOptions();
            this.ParseArguments(args);

            int result;
            try
            {
                result = this.ConsoleMain();
            }
            catch (Exception ex)
            {
                this.Log.ToolException(ex, "Unhandled exception");
                result = 1;
            }
            Environment.ExitCode = result;
            return (result);
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// The application's work; returns the exit code.
        /// </summary>
        protected abstract int ConsoleMain();
        #endregion // Protected Methods

        #region Private Methods
        private void ParseArguments(String[] args)
        {
            for (int i = 0; i < args.Length; ++i)
            {
                String arg = args[i];
                int separator = arg.IndexOf('=');
                String name = arg.StartsWith("--") ? (separator < 0 ? arg.Substring(2) : arg.Substring(2, separator - 2)) : null;
                LongOption option = this.m_Options.FirstOrDefault(o => o.Name == name);
                if (null == option)
                {
                    this.Log.Error("Unknown command line argument '{0}' ignored.", arg);
                    continue;
                }

                String value = (separator < 0) ? String.Empty : arg.Substring(separator + 1);
                if (LongOption.ArgType.Optional == option.Type && separator < 0 &&
                    i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                    value = args[++i];
                this.CommandLineOptions[option.Name] = value;
            }
            this.CommandOptions.NoPopups = this.CommandLineOptions.HasOption(NOPOPUPS);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.OS namespace
