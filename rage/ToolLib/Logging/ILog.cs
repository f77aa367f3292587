namespace rage.ToolLib.Logging
{
    /// <summary>
    /// A log that tools and compilers report to.
    /// </summary>
    public interface ILog
    {
        void Information(string message);
        void Warning(string message);
        void Error(string message);
    }

    /// <summary>
    /// Where a log's formatted entries go.
    /// </summary>
    public interface ILogWriter
    {
        void Write(string entry);
    }
}
