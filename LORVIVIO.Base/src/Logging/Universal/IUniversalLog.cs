using System;

namespace LORVIVIO.Base.Logging.Universal
{

    /// <summary>
    /// Log interface. Each method takes a format string and its arguments; a message given with
    /// no arguments is written as it stands. The Ctx forms name the context of the message.
    /// </summary>
    public interface IUniversalLog
    {
        void Message(String format, params Object[] args);
        void Error(String format, params Object[] args);
        void ToolError(String format, params Object[] args);
        void ToolException(Exception ex, String format, params Object[] args);
        void MessageCtx(String context, String format, params Object[] args);
        void WarningCtx(String context, String format, params Object[] args);
        void ErrorCtx(String context, String format, params Object[] args);
        void ToolExceptionCtx(String context, Exception ex, String format, params Object[] args);
    }

} // LORVIVIO.Base.Logging.Universal namespace
