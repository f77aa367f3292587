using System;
using System.IO;
using System.Text;

namespace rage.ToolLib.Reader
{
    /// <summary>
    /// Reader for reading binary streams, implementing IReader
    /// </summary>
    public class BinaryReader : IReader, IDisposable
    {
        private System.IO.BinaryReader _binReader;
        private bool _isBigEndian;

        public BinaryReader(Stream input, bool isBigEndian) : 
            this(input, Encoding.Default, isBigEndian)
        {
        }

        public BinaryReader(Stream input, Encoding encoding, bool isBigEndian)
        {
            BinReader = new System.IO.BinaryReader(input, encoding);
            IsBigEndian = isBigEndian;
        }

        public void Close()
        {
            BinReader.Close();
        }

        /// <summary>
        /// Seek to a location within a stream
        /// </summary>
        /// <param name="offset">Location within the stream</param>
        /// <param name="origin">Seek origin</param>
        public UInt32 Seek(UInt32 offset, SeekOrigin origin)
        {
            // Offsets and positions are carried as UInt32, so a negative relative seek cannot be
            // given. A position above UInt32.MaxValue does not fit the cast.
            return (UInt32) BinReader.BaseStream.Seek((Int64) offset, origin);
        }

        /// <summary>
        /// Get current position within a stream
        /// </summary>
        public UInt32 Tell()
        {
            return (UInt32) BinReader.BaseStream.Position;
        }

        /// <summary>
        /// Read a signed byte
        /// </summary>
        public SByte ReadSByte()
        {
            return BinReader.ReadSByte();
        }

        /// <summary>
        /// Read a byte
        /// </summary>
        public Byte ReadByte()
        {
            return BinReader.ReadByte();
        }

        /// <summary>
        /// Read a set number of bytes
        /// Uses endianess to determine how to read the data
        /// </summary>
        /// <param name="count">The amount of bytes to read</param>
        /// <param name="needsEndian">Does this function need to consider endianess</param>
        public Byte[] ReadBytes(Int32 count, bool needsEndian)
        {
            // At end of stream this can return fewer than count bytes. The fixed-size reads below
            // then fail in BitConverter.
            var bytes = BinReader.ReadBytes(count);
            // BitConverter reads in host byte order, so big-endian data goes through
            // Utility.Reverse first. Raw reads pass false to keep file order.
            if (needsEndian)
            {
                if (IsBigEndian)
                {
                    bytes = Utility.Reverse(bytes);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Read a signed short
        /// Reverse stream if big endian
        /// </summary>
        public Int16 ReadShort()
        {
            var bytes = ReadBytes(2, true);
            // On a little-endian host, the bytes 02 01 read as 0x0102, which is 258.
            return BitConverter.ToInt16(bytes, 0);
        }

        /// <summary>
        /// Read an unsigned short
        /// </summary>
        public UInt16 ReadUShort()
        {
            var bytes = ReadBytes(2, true);
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Read a signed integer
        /// </summary>
        public Int32 ReadInt()
        {
            var bytes = ReadBytes(4, true);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Read an unsigned integer
        /// </summary>
        public UInt32 ReadUInt()
        {
            var bytes = ReadBytes(4, true);
            return BitConverter.ToUInt32(bytes, 0);
        }

        /// <summary>
        /// Read a signed long
        /// </summary>
        public Int64 ReadLong()
        {
            var bytes = ReadBytes(8, true);
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Read an unsigned long
        /// </summary>
        public UInt64 ReadULong()
        {
            var bytes = ReadBytes(8, true);
            return BitConverter.ToUInt64(bytes, 0);
        }

        /// <summary>
        /// Read a float
        /// </summary>
        public float ReadFloat()
        {
            var bytes = ReadBytes(4, true);
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Read a nul-terminated string
        /// </summary>
        public string ReadCString()
        {
            var chars = new System.Collections.Generic.List<byte>();
            while (true)
            {
                // Throws EndOfStreamException if the stream ends before a nul byte.
                Byte c = BinReader.ReadByte();
                // The terminating nul ends the string and is not part of it.
                if (c == 0)
                {
                    break;
                }
                chars.Add(c);
            }
            // Under ASCII, bytes above 0x7F decode as '?'.
            return Encoding.ASCII.GetString(chars.ToArray());
        }

        public void Dispose()
        {
            // A repeated call returns here. Once BinReader is null, the read methods can no longer
            // be used.
            if (BinReader == null) return;
            BinReader.Close();
            BinReader = null;
        }

        public System.IO.BinaryReader BinReader
        {
            get => _binReader;
            private set => _binReader = value;
        }

        public bool IsBigEndian
        {
            get => _isBigEndian;
            private set => _isBigEndian = value;
        }
    }
}
