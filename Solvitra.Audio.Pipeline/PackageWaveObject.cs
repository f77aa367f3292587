/*
 * Carries a wave's decoded samples and markers through the pipeline and serialises them to a flat
 * record that Read rebuilds. Read expects little-endian data. Samples are stored as 32-bit floats,
 * with all of one channel written before the next.
 */
using System.IO;
using Solvitra.Audio.Data;
using Wavelib;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// A wave being processed. Serialised as: uint sample rate, int channels, int samples, int loop
    /// start, int loop end, the float samples channel by channel, int marker count, then per marker
    /// its name and position.
    /// </summary>
    public class PackageWaveObject : IPackageObject
    {
        public PackageWaveObject(WaveSample sampleData)
        {
            SampleData = sampleData;
        }

        public WaveSample SampleData { get; private set; }

        public void SerializeToStream(Stream stream, bool isBigEndian)
        {
            var writer = new BinaryWriter(stream, isBigEndian);
            writer.Write(SampleData.SampleRate);
            writer.Write(SampleData.NumChannels);
            writer.Write(SampleData.NumSamples);
            writer.Write(SampleData.LoopStart);
            writer.Write(SampleData.LoopEnd);
            // For 2 channels of 1000 samples, the first 4000 bytes after the 20-byte header hold
            // channel 0 and the next 4000 hold channel 1.
            foreach (float[] channel in SampleData.ChannelData)
                foreach (float sample in channel)
                    writer.Write(sample);
            writer.Write(SampleData.Markers.Count);
            foreach (bwMarker marker in SampleData.Markers)
            {
                PackageObjectIO.Write(writer, marker.Name);
                writer.Write(marker.Position);
            }
        }

        internal static PackageWaveObject Read(BinaryReader reader)
        {
            uint sampleRate = reader.ReadUInt32();
            float[][] channels = new float[reader.ReadInt32()][];
            int numSamples = reader.ReadInt32();
            int loopStart = reader.ReadInt32();
            int loopEnd = reader.ReadInt32();
            for (int c = 0; c < channels.Length; c++)
            {
                // Every channel gets the same length, taken from the single sample count in the
                // header.
                channels[c] = new float[numSamples];
                for (int i = 0; i < numSamples; i++)
                    channels[c][i] = reader.ReadSingle();
            }
            WaveSample sample = new WaveSample(sampleRate, channels, loopStart, loopEnd);
            int markerCount = reader.ReadInt32();
            for (int m = 0; m < markerCount; m++)
                sample.Markers.Add(new bwMarker(PackageObjectIO.ReadString(reader), reader.ReadUInt32()));
            return new PackageWaveObject(sample);
        }
    }
}
