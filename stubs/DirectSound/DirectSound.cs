// Stand-in for SharpDX.DirectSound (the DirectSound playback device; the package is not served
// and there is no sound device here). It keeps the sound buffer in memory and moves the play
// position with the clock at the buffer format's byte rate, so SoundPlayback runs as it would
// against a device, without sound. Only the members SoundPlayback calls.
using System;
using System.Diagnostics;
using SharpDX.Multimedia;

namespace SharpDX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal = 1,
        Priority = 2,
        Exclusive = 3,
        WritePrimary = 4
    }

    [Flags]
    public enum PlayFlags
    {
        None = 0,
        Looping = 1
    }

    [Flags]
    public enum LockFlags
    {
        None = 0,
        FromWriteCursor = 1,
        EntireBuffer = 2
    }

    public class SoundBufferDescription
    {
        public WaveFormat Format { get; set; }

        public int BufferBytes { get; set; }
    }

    public class BufferCapabilities
    {
        public int BufferBytes { get; set; }
    }

    public class DirectSound
    {
        public IntPtr CooperativeWindow { get; private set; }

        public CooperativeLevel CooperativeLevel { get; private set; }

        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
            CooperativeWindow = windowHandle;
            CooperativeLevel = level;
        }
    }

    public class SecondarySoundBuffer
    {
        private readonly byte[] m_data;
        private readonly int m_bytesPerSecond;
        private readonly Stopwatch m_clock = new Stopwatch();
        private int m_startPosition;
        private bool m_looping;
        private int m_lockOffset;

        public SecondarySoundBuffer(DirectSound directSound, SoundBufferDescription description)
        {
            m_data = new byte[description.BufferBytes];
            m_bytesPerSecond = description.Format.AverageBytesPerSecond;
            Capabilities = new BufferCapabilities { BufferBytes = description.BufferBytes };
        }

        public BufferCapabilities Capabilities { get; private set; }

        /// <summary>
        /// The play position in bytes; setting it moves playback there.
        /// </summary>
        public int CurrentPosition
        {
            get
            {
                int playPosition, writePosition;
                GetCurrentPosition(out playPosition, out writePosition);
                return playPosition;
            }
            set
            {
                m_startPosition = value;
                if (m_clock.IsRunning)
                {
                    m_clock.Restart();
                }
                else
                {
                    m_clock.Reset();
                }
            }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        public void Play(int priority, PlayFlags flags)
        {
            m_looping = (flags & PlayFlags.Looping) != 0;
            m_clock.Start();
        }

        public void Stop()
        {
            m_startPosition = CurrentPosition;
            m_clock.Reset();
        }

        public void GetCurrentPosition(out int playPosition, out int writePosition)
        {
            long position = m_startPosition + (long)(m_clock.Elapsed.TotalSeconds * m_bytesPerSecond);
            playPosition = m_data.Length == 0 ? 0 : (int)(m_looping ? position % m_data.Length : Math.Min(position, m_data.Length));
            writePosition = playPosition;
        }

        /// <summary>
        /// A stream over the locked bytes; Unlock copies what was written into the buffer.
        /// </summary>
        public DataStream Lock(int offset, int sizeBytes, LockFlags flags, out DataStream secondPart)
        {
            secondPart = null;
            m_lockOffset = (flags & LockFlags.EntireBuffer) != 0 ? 0 : offset;
            int size = (flags & LockFlags.EntireBuffer) != 0 ? m_data.Length : sizeBytes;
            var stream = new DataStream(Math.Max(size, 1), true, true);
            stream.Write(m_data, m_lockOffset, Math.Min(size, m_data.Length - m_lockOffset));
            stream.Position = 0;
            return stream;
        }

        public void Unlock(DataStream firstPart, DataStream secondPart)
        {
            firstPart.Position = 0;
            firstPart.Read(m_data, m_lockOffset, (int)Math.Min(firstPart.Length, m_data.Length - m_lockOffset));
            firstPart.Dispose();
        }
    }
}
