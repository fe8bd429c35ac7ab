using System;
using System.IO;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.Logging
{

    /// <summary>
    /// Creates logs. Each message goes to the console, and also to a log file once
    /// CreateUniversalLogFile has been called for that log.
    /// </summary>
    public static class LogFactory
    {
        /// <summary>
        /// Folder that holds the log files (the user's local application data).
        /// </summary>
        private static String LogDirectory
        {
            get
            {
                return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LORVIVIO", "logs"));
            }
        }

        /// <summary>
        /// Create a log whose messages default to the given context.
        /// </summary>
        public static IUniversalLog CreateUniversalLog(String context)
        {
            return (new UniversalLog(context));
        }

        /// <summary>
        /// Send a log's messages to a file named after its context, in LogDirectory, as well; the
        /// file starts empty.
        /// </summary>
        public static void CreateUniversalLogFile(IUniversalLog log)
        {
            UniversalLog universalLog = (UniversalLog)log;
            Directory.CreateDirectory(LogDirectory);
            universalLog.Filename = Path.Combine(LogDirectory, universalLog.Context + ".log");
            File.WriteAllText(universalLog.Filename, String.Empty);
        }
    }

} // LORVIVIO.Base.Logging namespace
