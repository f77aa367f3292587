using System;
using System.Collections.Generic;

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

        /// <summary>
        /// Every loop of the chunk, in order.
        /// </summary>
        public List<bwSampleLoop> Loops
        {
            get
            {
                var loops = new List<bwSampleLoop>();
                int count = m_Bytes.Length >= HeaderSize ? BitConverter.ToInt32(m_Bytes, 28) : 0;
                for (int offset = HeaderSize; loops.Count < count && offset + 24 <= m_Bytes.Length; offset += 24)
                {
                    loops.Add(new bwSampleLoop(BitConverter.ToUInt32(m_Bytes, offset + 8), BitConverter.ToUInt32(m_Bytes, offset + 12)));
                }
                return loops;
            }
        }

        public byte[] GetChunkData()
        {
            return m_Bytes;
        }
    }

    /// <summary>
    /// A loop of a "smpl" chunk, in sample frames.
    /// </summary>
    public class bwSampleLoop
    {
        public bwSampleLoop(uint start, uint end)
        {
            Start = start;
            End = end;
        }

        public uint Start { get; private set; }

        public uint End { get; private set; }
    }
}
