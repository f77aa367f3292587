namespace Rave.MuteSoloManager
{
    /// <summary>
    /// How soloing an object treats the objects already soloed: XOR leaves it the only one,
    /// Latch adds it to them.
    /// </summary>
    public enum SoloMode
    {
        XOR,
        Latch
    }
}
