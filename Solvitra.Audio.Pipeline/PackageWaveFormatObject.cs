/*
 * Holds a wave's format chunk and writes it in either byte order, but reads back only the
 * little-endian form. The fields are packed with no alignment, and the three zero bytes at the end
 * bring the record to 26 bytes.
 */
using System.IO;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// A wave's format chunk, 26 bytes: uint length in samples, int loop point, ushort sample rate,
    /// ushort headroom, ushort loop begin, ushort loop end, ushort play end, byte play begin, byte
    /// format, ushort first peak sample, byte custom lip-sync flag, three bytes of padding.
    /// </summary>
    public class PackageWaveFormatObject : IPackageObject
    {
        /// <summary>
        /// The format is stored as one byte. Read casts whatever byte it finds, so a value past MP3
        /// becomes an unnamed FormatType rather than an error.
        /// </summary>
        public enum FormatType : byte
        {
            PCM,
            ADPCM,
            XMA,
            MP3
        }

        public uint LengthSamples { get; set; }
        public int LoopPointSamples { get; set; }
        public ushort SampleRate { get; set; }
        public ushort Headroom { get; set; }
        public ushort LoopBegin { get; set; }
        public ushort LoopEnd { get; set; }
        public ushort PlayEnd { get; set; }
        public byte PlayBegin { get; set; }
        public FormatType Format { get; set; }
        public ushort FirstPeakSample { get; set; }
        public bool HasCustomLipsync { get; set; }

        public void SerializeToStream(Stream stream, bool isBigEndian)
        {
            var writer = new BinaryWriter(stream, isBigEndian);
            writer.Write(LengthSamples);
            writer.Write(LoopPointSamples);
            writer.Write(SampleRate);
            writer.Write(Headroom);
            writer.Write(LoopBegin);
            writer.Write(LoopEnd);
            writer.Write(PlayEnd);
            writer.Write(PlayBegin);
            // PlayBegin and Format take one byte each, so FirstPeakSample starts at byte 20 of the
            // record (4+4+2+2+2+2+2+1+1).
            writer.Write((byte)Format);
            writer.Write(FirstPeakSample);
            // The flag is written as 1 or 0, and Read treats any non-zero byte as true.
            writer.Write((byte)(HasCustomLipsync ? 1 : 0));
            // The padding goes straight to the underlying writer as raw bytes, with no byte order.
            writer.BinWriter.Write(new byte[3]);
        }

        /// <summary>
        /// System.IO.BinaryReader reads only little-endian data, so this matches data serialised
        /// with isBigEndian false, as the cache writes it.
        /// </summary>
        internal static PackageWaveFormatObject Read(BinaryReader reader)
        {
            PackageWaveFormatObject format = new PackageWaveFormatObject
            {
                LengthSamples = reader.ReadUInt32(),
                LoopPointSamples = reader.ReadInt32(),
                SampleRate = reader.ReadUInt16(),
                Headroom = reader.ReadUInt16(),
                LoopBegin = reader.ReadUInt16(),
                LoopEnd = reader.ReadUInt16(),
                PlayEnd = reader.ReadUInt16(),
                PlayBegin = reader.ReadByte(),
                Format = (FormatType)reader.ReadByte(),
                FirstPeakSample = reader.ReadUInt16(),
                HasCustomLipsync = reader.ReadByte() != 0
            };
            // The padding is skipped so that the reader ends just after this 26-byte record.
            reader.ReadBytes(3);
            return format;
        }
    }
}
