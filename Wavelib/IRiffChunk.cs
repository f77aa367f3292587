namespace Wavelib
{
    /// <summary>
    /// A chunk of a RIFF file: its four-character id and the bytes that follow its size field.
    /// </summary>
    public interface IRiffChunk
    {
        string ChunkId { get; }

        byte[] GetChunkData();
    }
}
