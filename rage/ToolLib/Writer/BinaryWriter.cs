/*
 * Wraps System.IO.BinaryWriter so that numbers are written in a chosen byte order. Multi-byte
 * values become bytes through BitConverter and are reversed when IsBigEndian is set. Single bytes
 * and C strings go straight to the underlying writer.
 */
using System;
using System.IO;
using System.Text;

namespace rage.ToolLib.Writer
{
    /// <summary>
    /// Writer for binary streams, the counterpart of Reader.BinaryReader: multi-byte values are
    /// reversed when the target is big-endian.
    /// </summary>
    public class BinaryWriter
    {
        public BinaryWriter(Stream output, bool isBigEndian)
        {
            BinWriter = new System.IO.BinaryWriter(output);
            IsBigEndian = isBigEndian;
        }

        /// <summary>
        /// Exposed directly, so writes made through it bypass the byte-order handling.
        /// </summary>
        public System.IO.BinaryWriter BinWriter { get; private set; }

        public bool IsBigEndian { get; private set; }

        /// <summary>
        /// Single bytes have no byte order, so they need no reversal.
        /// </summary>
        public void Write(SByte value)
        {
            BinWriter.Write(value);
        }

        public void Write(Byte value)
        {
            BinWriter.Write(value);
        }

        private void Write(Byte[] bytes)
        {
            // BitConverter yields the host's byte order, which is little-endian on usual hosts.
            // Reversal therefore gives big-endian output; for example, Int32 1 is written as 00 00
            // 00 01 instead of 01 00 00 00.
            BinWriter.Write(IsBigEndian ? Utility.Reverse(bytes) : bytes);
        }

        public void Write(Int16 value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Write(UInt16 value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Write(Int32 value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Write(UInt32 value)
        {
            Write(BitConverter.GetBytes(value));
        }

        public void Write(float value)
        {
            Write(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes the ASCII text followed by a nul byte.
        /// </summary>
        public void WriteCString(string value)
        {
            // No length prefix is written, unlike BinaryWriter.Write(string). Characters outside
            // ASCII are encoded as '?'.
            BinWriter.Write(Encoding.ASCII.GetBytes(value));
            BinWriter.Write((byte)0);
        }
    }
}
