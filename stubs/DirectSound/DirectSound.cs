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
        Priority = 2
    }

    [Flags]
    public enum PlayFlags
    {
        None = 0
    }

    [Flags]
    public enum LockFlags
    {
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

    /// <summary>
    /// The device: there is no other program to share it with, so the cooperative level changes nothing.
    /// </summary>
    public class DirectSound
    {
        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
        }
    }

    public class SecondarySoundBuffer
    {
        private readonly byte[] m_data;
        private readonly int m_bytesPerSecond;
        private readonly Stopwatch m_clock = new Stopwatch();
        private int m_startPosition;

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

        public void Play(int priority, PlayFlags flags)
        {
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
            playPosition = (int)Math.Min(position, m_data.Length);
            writePosition = playPosition;
        }

        /// <summary>
        /// A stream over the whole buffer (the only lock SoundPlayback takes); Unlock copies what
        /// was written into the buffer.
        /// </summary>
        public DataStream Lock(int offset, int sizeBytes, LockFlags flags, out DataStream secondPart)
        {
            secondPart = null;
            var stream = new DataStream(Math.Max(m_data.Length, 1), true, true);
            stream.Write(m_data, 0, m_data.Length);
            stream.Position = 0;
            return stream;
        }

        public void Unlock(DataStream firstPart, DataStream secondPart)
        {
            firstPart.Position = 0;
            firstPart.Read(m_data, 0, (int)Math.Min(firstPart.Length, m_data.Length));
            firstPart.Dispose();
        }

        /// <summary>
        /// Releases the buffer; playback stops.
        /// </summary>
        public void Dispose()
        {
            m_clock.Reset();
        }
    }
}
