namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Target platforms whose banks are built differently.
    /// </summary>
    public enum Platform
    {
        Windows,
        PlayStation3,
        PlayStation4
    }
}
