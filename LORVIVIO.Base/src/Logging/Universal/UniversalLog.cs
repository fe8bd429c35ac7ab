/*
 * Formats each log call into one timestamped line carrying level, context and message. Error lines
 * go to standard error and other lines to standard output, and each line is appended to Filename
 * when that is set. All eight interface methods funnel into Write. The plain forms use the Context
 * given at construction, while the Ctx forms use the caller's context. A lock serialises console
 * and file output across threads, so lines from concurrent callers do not interleave.
 */
using System;
using System.IO;

namespace LORVIVIO.Base.Logging.Universal
{

    /// <summary>
    /// Log that writes to the console and, once Filename is set, appends to that file.
    /// </summary>
    internal class UniversalLog : IUniversalLog
    {
        #region Member Data
        private readonly Object m_Lock = new Object();
        #endregion // Member Data

        #region Properties
        public String Context { get; private set; }
        public String Filename { get; set; }
        #endregion // Properties

        #region Constructor
        public UniversalLog(String context)
        {
            this.Context = context;
        }
        #endregion // Constructor

        #region IUniversalLog
        public void Message(String format, params Object[] args)
        {
            this.Write(LogLevel.Message, this.Context, null, format, args);
        }

        public void Error(String format, params Object[] args)
        {
            this.Write(LogLevel.Error, this.Context, null, format, args);
        }

        public void ToolError(String format, params Object[] args)
        {
            this.Write(LogLevel.Error, this.Context, null, format, args);
        }

        public void ToolException(Exception ex, String format, params Object[] args)
        {
            this.Write(LogLevel.Error, this.Context, ex, format, args);
        }

        public void MessageCtx(String context, String format, params Object[] args)
        {
            this.Write(LogLevel.Message, context, null, format, args);
        }

        public void WarningCtx(String context, String format, params Object[] args)
        {
            this.Write(LogLevel.Warning, context, null, format, args);
        }

        public void ErrorCtx(String context, String format, params Object[] args)
        {
            this.Write(LogLevel.Error, context, null, format, args);
        }

        public void ToolExceptionCtx(String context, Exception ex, String format, params Object[] args)
        {
            this.Write(LogLevel.Error, context, ex, format, args);
        }
        #endregion // IUniversalLog

        #region Private Methods
        private void Write(LogLevel level, String context, Exception ex, String format, Object[] args)
        {
            // With no arguments the format is written as it stands, so a message containing
            // braces, such as "{x}", does not reach String.Format and cannot throw.
            String message = (null == args || 0 == args.Length) ? format : String.Format(format, args);
            if (null != ex)
                message = String.Format("{0}{1}{2}", message, Environment.NewLine, ex);
            String line = String.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, level, context, message);

            // Only the output happens under the lock. The formatting above runs unlocked, since it
            // touches no shared state.
            lock (this.m_Lock)
            {
                if (LogLevel.Error == level)
                    Console.Error.WriteLine(line);
                else
                    Console.WriteLine(line);
                // A null Filename means console only. Otherwise AppendAllText opens, appends to
                // and closes the file for every line.
                if (null != this.Filename)
                    File.AppendAllText(this.Filename, line + Environment.NewLine);
            }
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.Logging.Universal namespace
