namespace Solvitra.Audio.Data
{
    /// <summary>
    /// Kinds of chunk an object in an .awc container can hold; the value is the type id written
    /// in the container's chunk table.
    /// </summary>
    public enum ChunkType
    {
        Data = 0,
        Format = 1,
        Seek = 2,
        Markers = 3,
        Peak = 4,
        MidInfo = 5,
        cHUNKkTYPEmETADATA = 6
    }
}
