namespace rage.ToolLib.Logging
{
    /// <summary>
    /// Discards every entry.
    /// </summary>
    public class NullLogWriter : ILogWriter
    {
        public void Write(string entry)
        {
        }
    }
}
