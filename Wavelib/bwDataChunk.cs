namespace Wavelib
{
    /// <summary>
    /// The "data" chunk: the sample bytes as stored, and the number of sample frames in them.
    /// </summary>
    public class bwDataChunk : IRiffChunk
    {
        public enum DataFormat
        {
            /// <summary>Interleaved little-endian PCM frames.</summary>
            PCM_Standard
        }

        public bwDataChunk(byte[] rawData, uint numSamples)
        {
            RawData = rawData;
            NumSamples = numSamples;
        }

        public bwDataChunk(byte[] rawData, uint numSamples, DataFormat format)
            : this(rawData, numSamples)
        {
        }

        public string ChunkId
        {
            get { return "data"; }
        }

        public byte[] RawData { get; private set; }

        public uint NumSamples { get; private set; }

        public byte[] GetChunkData()
        {
            return RawData;
        }
    }
}
