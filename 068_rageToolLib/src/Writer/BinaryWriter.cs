using System;
using System.IO;
using System.Text;

namespace rage.ToolLib.Writer
{
    /// <summary>
    /// Writer for binary streams, the counterpart of Reader.BinaryReader: multi-byte values are
    /// reversed when the target is big-endian.
    /// </summary>
    public class BinaryWriter : IWriter, IDisposable
    {
        public BinaryWriter(Stream output, bool isBigEndian)
        {
            BinWriter = new System.IO.BinaryWriter(output);
            IsBigEndian = isBigEndian;
        }

        public System.IO.BinaryWriter BinWriter { get; private set; }

        public bool IsBigEndian { get; private set; }

        public void Close()
        {
            BinWriter.Close();
        }

        public UInt32 Seek(UInt32 offset, SeekOrigin origin)
        {
            return (UInt32)BinWriter.BaseStream.Seek(offset, origin);
        }

        public UInt32 Tell()
        {
            return (UInt32)BinWriter.BaseStream.Position;
        }

        public void Write(SByte value)
        {
            BinWriter.Write(value);
        }

        public void Write(Byte value)
        {
            BinWriter.Write(value);
        }

        public void Write(Byte[] bytes, bool needsEndian)
        {
            BinWriter.Write(needsEndian && IsBigEndian ? Utility.Reverse((byte[])bytes.Clone()) : bytes);
        }

        public void Write(Int16 value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        public void Write(UInt16 value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        public void Write(Int32 value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        public void Write(UInt32 value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        public void Write(Int64 value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        public void Write(UInt64 value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        public void Write(float value)
        {
            Write(BitConverter.GetBytes(value), true);
        }

        /// <summary>
        /// Writes the ASCII text followed by a nul byte.
        /// </summary>
        public void WriteCString(string value)
        {
            BinWriter.Write(Encoding.ASCII.GetBytes(value));
            BinWriter.Write((byte)0);
        }

        public void Dispose()
        {
            if (BinWriter == null) return;
            BinWriter.Close();
            BinWriter = null;
        }
    }
}
