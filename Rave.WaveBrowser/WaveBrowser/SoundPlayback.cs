using System;
using System.Windows.Forms;
using SharpDX;
using SharpDX.DirectSound;
using SharpDX.Multimedia;
using Wavelib;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    ///     The class managing the playback.
    /// </summary>
    public class SoundPlayback
    {
        private readonly Control m_owner;
        private readonly DirectSound m_directSound;
        private SecondarySoundBuffer m_buffer;

        public SoundPlayback(Control owner)
        {
            m_owner = owner;
            m_directSound = new DirectSound();
        }

        /// <summary>
        ///     Starts the playback.
        /// </summary>
        /// <param name="priority"></param>
        /// <param name="flags"></param>
        public void Play(int priority, PlayFlags flags)
        {
            if (!IsBufferNull())
            {
                m_buffer.Play(priority, flags);
            }
        }

        /// <summary>
        ///     Pauses the playback.
        /// </summary>
        public void Pause()
        {
            if (!IsBufferNull())
            {
                m_buffer.Stop();
            }
        }

        /// <summary>
        ///     Stops the playback.
        /// </summary>
        public void Stop()
        {
            if (!IsBufferNull())
            {
                m_buffer.Stop();
                m_buffer.CurrentPosition = 0;
            }
        }

        /// <summary>
        ///     Checks whether the buffer is null or not, used for preventing exceptions.
        /// </summary>
        /// <returns> Whether the buffer is null or not.</returns>
        public bool IsBufferNull()
        {
            return m_buffer == null;
        }

        /// <summary>
        ///     Gets the playback position in the buffer.
        /// </summary>
        /// <returns> The playback position in the buffer.</returns>
        public int GetPlaybackPosition()
        {
            if (!IsBufferNull())
            {
                int playpos, writepos;
                m_buffer.GetCurrentPosition(out playpos, out writepos);
                return playpos;
            }
            return 0;
        }

        /// <summary>
        ///     This function creates a sound buffer and fills it with the wave data.
        /// </summary>
        /// <param name="reader"> The data that should be played.</param>
        public void CreateSound(bwWaveFile reader)
        {
            // The cooperative level is set on every CreateSound call, and the owner control must
            // already have a window handle.
            m_directSound.SetCooperativeLevel(m_owner.Handle, CooperativeLevel.Priority);

            var desc = new SoundBufferDescription();

            var sampleRate = (int)reader.Format.SampleRate;
            var bitsPerSample = (short)reader.Format.SignificantBitsPerSample;
            var channels = (short)reader.Format.NumChannels;
            var loopStart = -1;

            //  Check if the wave is looped.
            if (reader.Sample != null &&
                reader.Sample.Loops.Count > 0)
            {
                // A loop start in sample frames becomes a byte offset, e.g. frame 1000 in 16-bit
                // stereo gives 1000 * (16 / 8 * 2) = 4000 bytes.
                loopStart = (int)reader.Sample.Loops[0].Start;

                if (loopStart > 0)
                {
                    // This uses integer division, so sample sizes that are not whole bytes are
                    // truncated.
                    loopStart *= (reader.Format.SignificantBitsPerSample / 8 * channels);
                }
            }
            var format = new WaveFormat(sampleRate, bitsPerSample, channels);

            desc.Format = format;

            // A loop starting at frame 0 is sized like an unlooped wave.
            if (loopStart == 0 || loopStart == -1)
            {
                // If the file is not looped then creates a buffer with the size needed for the full sample.
                desc.BufferBytes = (int)reader.Data.NumSamples * (format.BitsPerSample / 8) * channels;
            }
            else
            {
                // If the file is looped then creates a buffer of at least 48000 bytes, padded by the loop length remainder.
                desc.BufferBytes = Math.Max(reader.Data.RawData.Length, 48000);
                // Adds the remainder of the size divided by the loop length, e.g. 48000 bytes with
                // a 10000-byte loop becomes 48000 + 8000 = 56000. If the loop start equals the
                // data length the divisor is zero and this throws.
                desc.BufferBytes = desc.BufferBytes + (desc.BufferBytes % (reader.Data.RawData.Length - loopStart));
            }
            
            // Any previous buffer is disposed before it is replaced by the new one.
            if (m_buffer != null)
            {
                m_buffer.Dispose();
                m_buffer = null;
            }
            CreateBuffer(reader, desc);           
        }

        /// <summary>
        ///     A helper function used by the CreateSound function that sets up all the buffer settings.
        /// </summary>
        /// <param name="reader"> The data that should be played</param>
        /// <param name="desc"> The buffer settings</param>
        private void CreateBuffer(bwWaveFile reader, SoundBufferDescription desc)
        {
            // The buffer is created and then filled with the reader Data.
            m_buffer = new SecondarySoundBuffer(m_directSound, desc);
            BufferCapabilities caps = m_buffer.Capabilities;
            DataStream dataStreamPart2;
            // The whole buffer is locked from byte 0, but only RawData is written, so any extra
            // space in a looped buffer is left as it is.
            DataStream dataStreamPart1 = m_buffer.Lock(0, caps.BufferBytes, LockFlags.EntireBuffer, out dataStreamPart2);
            dataStreamPart1.Write(reader.Data.RawData, 0, reader.Data.RawData.Length);
            // Both parts returned by Lock must be given back to Unlock, even though only the first
            // part is written.
            m_buffer.Unlock(dataStreamPart1, dataStreamPart2);
          
        }
    }
}
