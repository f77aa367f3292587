using System;

namespace Wavelib
{
    /// <summary>
    /// The "smpl" chunk; only its first loop is read. The bytes are kept as read.
    /// </summary>
    public class bwSampleChunk : IRiffChunk
    {
        private const int HeaderSize = 36;
        private readonly byte[] m_Bytes;

        internal bwSampleChunk(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        /// <summary>
        /// One forward loop from loopStart to loopEnd (sample frames, both inclusive).
        /// </summary>
        public bwSampleChunk(uint sampleRate, int loopStart, int loopEnd)
        {
            m_Bytes = new byte[HeaderSize + 24];
            BitConverter.GetBytes(1000000000u / sampleRate).CopyTo(m_Bytes, 8);
            BitConverter.GetBytes(60).CopyTo(m_Bytes, 12);
            BitConverter.GetBytes(1).CopyTo(m_Bytes, 28);
            BitConverter.GetBytes(loopStart).CopyTo(m_Bytes, HeaderSize + 8);
            BitConverter.GetBytes(loopEnd).CopyTo(m_Bytes, HeaderSize + 12);
        }

        public string ChunkId
        {
            get { return "smpl"; }
        }

        private bool HasLoop
        {
            get { return m_Bytes.Length >= HeaderSize + 24 && BitConverter.ToInt32(m_Bytes, 28) > 0; }
        }

        /// <summary>
        /// -1 when there is no loop.
        /// </summary>
        public int LoopStart
        {
            get { return HasLoop ? BitConverter.ToInt32(m_Bytes, HeaderSize + 8) : -1; }
        }

        public int LoopEnd
        {
            get { return HasLoop ? BitConverter.ToInt32(m_Bytes, HeaderSize + 12) : -1; }
        }

        public byte[] GetChunkData()
        {
            return m_Bytes;
        }
    }
}
