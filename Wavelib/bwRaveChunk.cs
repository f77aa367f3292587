namespace Wavelib
{
    /// <summary>
    /// A chunk kept as plain bytes: the editor's own chunks (e.g. "XARB" lip-sync data) and any
    /// other chunk this library does not read.
    /// </summary>
    public class bwRaveChunk : IRiffChunk
    {
        public bwRaveChunk(string chunkId, byte[] bytes)
        {
            ChunkId = chunkId;
            Bytes = bytes;
        }

        public string ChunkId { get; private set; }

        public byte[] Bytes { get; private set; }

        public byte[] GetChunkData()
        {
            return Bytes;
        }
    }
}
