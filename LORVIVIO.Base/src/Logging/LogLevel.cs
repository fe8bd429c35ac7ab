namespace LORVIVIO.Base.Logging
{

    /// <summary>
    /// Log message levels, from the most to the least verbose.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Message,
        Warning,
        Error,
    }

} // LORVIVIO.Base.Logging namespace
