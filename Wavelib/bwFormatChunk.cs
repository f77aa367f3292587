/*
 * Turns the body of a WAVE "fmt " chunk into fields and back. The internal constructor reads six
 * fixed-position fields from offsets 0 to 15 and keeps the remaining bytes as ExtraFormatBytes.
 * GetChunkData writes the same fields in the same order and then those bytes, so a chunk that was
 * read comes back out at the same size.
 */
using System;
using System.IO;

namespace Wavelib
{
    /// <summary>
    /// The "fmt " chunk. ExtraFormatBytes are the bytes after the bits-per-sample field (the
    /// size field and extension of non-PCM formats), kept as read.
    /// </summary>
    public class bwFormatChunk : IRiffChunk
    {
        /// <summary>
        /// Compression code for plain PCM; Create16BitFromChannelData puts it in the chunks it
        /// builds.
        /// </summary>
        public const ushort PCM = 1;

        public bwFormatChunk(ushort compressionCode, ushort numChannels, uint sampleRate, uint averageBytesPerSecond, ushort blockAlign, ushort significantBitsPerSample, byte[] extraFormatBytes)
        {
            CompressionCode = compressionCode;
            NumChannels = numChannels;
            SampleRate = sampleRate;
            AverageBytesPerSecond = averageBytesPerSecond;
            BlockAlign = blockAlign;
            SignificantBitsPerSample = significantBitsPerSample;
            // A null extension becomes an empty array, so GetChunkData always has an array to
            // write and ExtraFormatBytes is never null.
            ExtraFormatBytes = extraFormatBytes ?? new byte[0];
        }

        /// <summary>
        /// Layout: compression code and channel count (16-bit), sample rate and byte rate (32-bit),
        /// block align and bits per sample (16-bit). Data shorter than 16 bytes makes the
        /// BitConverter calls throw.
        /// </summary>
        internal bwFormatChunk(byte[] data)
            : this(BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), BitConverter.ToUInt32(data, 4), BitConverter.ToUInt32(data, 8), BitConverter.ToUInt16(data, 12), BitConverter.ToUInt16(data, 14), Tail(data, 16))
        {
        }

        public string ChunkId
        {
            get { return "fmt "; }
        }

        public ushort CompressionCode { get; private set; }
        public ushort NumChannels { get; private set; }
        public uint SampleRate { get; private set; }
        public uint AverageBytesPerSecond { get; private set; }
        public ushort BlockAlign { get; private set; }
        public ushort SignificantBitsPerSample { get; private set; }
        public byte[] ExtraFormatBytes { get; private set; }

        public byte[] GetChunkData()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(CompressionCode);
                writer.Write(NumChannels);
                writer.Write(SampleRate);
                writer.Write(AverageBytesPerSecond);
                writer.Write(BlockAlign);
                writer.Write(SignificantBitsPerSample);
                writer.Write(ExtraFormatBytes);
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Copies data from start to the end. A plain 16-byte PCM body gives an empty tail, and an
        /// 18-byte one gives the 2-byte extension size field.
        /// </summary>
        private static byte[] Tail(byte[] data, int start)
        {
            var tail = new byte[Math.Max(0, data.Length - start)];
            Array.Copy(data, Math.Min(start, data.Length), tail, 0, tail.Length);
            return tail;
        }
    }
}
