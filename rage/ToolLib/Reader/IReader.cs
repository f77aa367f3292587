namespace rage.ToolLib.Reader
{
    /// <summary>
    /// Reads values from a binary stream in the stream's byte order.
    /// </summary>
    public interface IReader
    {
    }
}
