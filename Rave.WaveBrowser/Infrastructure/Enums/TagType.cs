namespace Rave.WaveBrowser.Infrastructure.Enums
{
    /// <summary>
    /// The kind of tag the tag editor creates: a voice tag starts with the name "voice" and the
    /// parent's name as its value.
    /// </summary>
    public enum TagType
    {
        Unknown,
        Voice
    }
}
