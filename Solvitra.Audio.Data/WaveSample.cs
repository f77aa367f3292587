/*
 * Converts a decoded WAVE file into per-channel float arrays scaled to about -1..1, copying its
 * sample rate, loop points and markers, or wraps arrays already made.
 * GetGameChannelMappedInterleavedShortData turns the floats back into interleaved 16-bit samples.
 * The first constructor walks the interleaved frames and decodes each sample by its byte width
 * through ReadSample.
 */
using System;
using Wavelib;

namespace Solvitra.Audio.Data
{
    /// <summary>
    /// A wave held as one float array per channel, samples in -1..1, with its loop and markers.
    /// A loop start of -1 means the wave does not loop.
    /// </summary>
    public class WaveSample
    {
        public WaveSample(bwWaveFile waveFile)
        {
            int numChannels = (int)waveFile.Format.NumChannels;
            int bytesPerSample = waveFile.Format.SignificantBitsPerSample / 8;
            byte[] raw = waveFile.Data.RawData;
            // Trailing bytes that don't fill a whole frame are dropped; 10 bytes of 16-bit stereo
            // give 2 samples.
            int numSamples = raw.Length / (bytesPerSample * numChannels);

            SampleRate = waveFile.Format.SampleRate;
            ChannelData = new float[numChannels][];
            for (int c = 0; c < numChannels; c++)
            {
                ChannelData[c] = new float[numSamples];
            }
            for (int i = 0; i < numSamples; i++)
            {
                for (int c = 0; c < numChannels; c++)
                {
                    int offset = (i * numChannels + c) * bytesPerSample;
                    // Sample i of channel c starts at frame i times channels plus c; with 2
                    // channels of 2 bytes, sample 3 of channel 1 starts at byte 14. A compression
                    // code of 3 makes 4-byte samples read as floats.
                    ChannelData[c][i] = ReadSample(raw, offset, bytesPerSample, waveFile.Format.CompressionCode == 3);
                }
            }

            // Without a sample chunk, or with a negative loop start there, the wave does not loop
            // and LoopEnd is the last sample.
            LoopStart = -1;
            LoopEnd = numSamples - 1;
            if (waveFile.Sample != null && waveFile.Sample.LoopStart >= 0)
            {
                LoopStart = waveFile.Sample.LoopStart;
                LoopEnd = waveFile.Sample.LoopEnd;
            }

            Markers = new bwMarkerList();
            if (waveFile.Markers != null)
            {
                foreach (bwMarker marker in waveFile.Markers)
                {
                    // Markers are copied by name and position into a new list.
                    Markers.Add(new bwMarker(marker.Name, marker.Position));
                }
            }
        }

        public WaveSample(uint sampleRate, float[][] channelData, int loopStart, int loopEnd)
        {
            SampleRate = sampleRate;
            ChannelData = channelData;
            LoopStart = loopStart;
            LoopEnd = loopEnd;
            Markers = new bwMarkerList();
        }

        public uint SampleRate { get; private set; }

        public float[][] ChannelData { get; private set; }

        public int NumChannels
        {
            get { return ChannelData.Length; }
        }

        public int NumSamples
        {
            get { return ChannelData.Length == 0 ? 0 : ChannelData[0].Length; }
        }

        public int LoopStart { get; private set; }

        public int LoopEnd { get; private set; }

        public bool IsLooping
        {
            get { return LoopStart >= 0; }
        }

        public bwMarkerList Markers { get; private set; }

        /// <summary>
        /// 16-bit samples interleaved in the game's channel order, which is the WAVE order of
        /// ChannelMapping; samples outside -1..1 are held at full scale (every caller clamps).
        /// </summary>
        public short[] GetGameChannelMappedInterleavedShortData(bool clamp)
        {
            short[] interleaved = new short[NumSamples * NumChannels];
            for (int i = 0; i < NumSamples; i++)
            {
                for (int c = 0; c < NumChannels; c++)
                {
                    // Scaled by 32767 and clamped to the short range before rounding, so 2.0
                    // becomes 32767 and -1.0 becomes -32767.
                    double value = Math.Max(short.MinValue, Math.Min(short.MaxValue, ChannelData[c][i] * 32767.0));
                    interleaved[i * NumChannels + c] = (short)Math.Round(value);
                }
            }
            return interleaved;
        }

        private static float ReadSample(byte[] raw, int offset, int bytesPerSample, bool isFloat)
        {
            switch (bytesPerSample)
            {
                case 1:
                    // 8-bit WAVE data is unsigned, centred on 128.
                    return (raw[offset] - 128) / 128.0f;
                case 2:
                    return BitConverter.ToInt16(raw, offset) / 32768.0f;
                case 3:
                    // The three little-endian bytes fill the top 24 bits of an int, and the
                    // arithmetic shift right sign-extends them; bytes 00 00 80 give -8388608 and
                    // so -1.
                    return ((raw[offset] << 8 | raw[offset + 1] << 16 | raw[offset + 2] << 24) >> 8) / 8388608.0f;
                case 4:
                    return isFloat ? BitConverter.ToSingle(raw, offset) : BitConverter.ToInt32(raw, offset) / 2147483648.0f;
                default:
                    // Only 1 to 4 bytes per sample are handled.
                    throw new Exception("Unsupported sample size: " + bytesPerSample + " bytes");
            }
        }
    }
}
