/*
 * Stores a wave's markers as a list and serialises them in either byte order. Read takes them back
 * from little-endian data in the same order.
 */
using System.Collections.Generic;
using System.IO;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// A wave's markers. Serialised as a uint count, then per marker its uint position in samples
    /// and its label (int length, UTF-8 bytes).
    /// </summary>
    public class PackageWaveMarkerObject : List<PackageWaveMarkerObject.WaveMetadataMarker>, IPackageObject
    {
        public class WaveMetadataMarker
        {
            public WaveMetadataMarker(string label, uint timeOffset)
            {
                Label = label;
                TimeOffset = timeOffset;
            }

            public string Label { get; private set; }

            /// <summary>
            /// Position in samples.
            /// </summary>
            public uint TimeOffset { get; private set; }
        }

        public void SerializeToStream(Stream stream, bool isBigEndian)
        {
            var writer = new BinaryWriter(stream, isBigEndian);
            // The count comes first so that Read knows how many markers follow. An empty list
            // writes just four zero bytes.
            writer.Write((uint)Count);
            foreach (WaveMetadataMarker marker in this)
            {
                writer.Write(marker.TimeOffset);
                PackageObjectIO.Write(writer, marker.Label);
            }
        }

        internal static PackageWaveMarkerObject Read(BinaryReader reader)
        {
            PackageWaveMarkerObject markers = new PackageWaveMarkerObject();
            uint count = reader.ReadUInt32();
            for (int i = 0; i < count; i++)
            {
                // The offset is read before the label, matching the order in which they are
                // written, and is passed second to the constructor.
                uint offset = reader.ReadUInt32();
                markers.Add(new WaveMetadataMarker(PackageObjectIO.ReadString(reader), offset));
            }
            return markers;
        }
    }
}
