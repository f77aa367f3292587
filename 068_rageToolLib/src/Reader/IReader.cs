using System;
using System.IO;

namespace rage.ToolLib.Reader
{
    /// <summary>
    /// Reads values from a binary stream in the stream's byte order.
    /// </summary>
    public interface IReader
    {
        void Close();
        UInt32 Seek(UInt32 offset, SeekOrigin origin);
        UInt32 Tell();
        SByte ReadSByte();
        Byte ReadByte();
        Byte[] ReadBytes(Int32 count, bool needsEndian);
        Int16 ReadShort();
        UInt16 ReadUShort();
        Int32 ReadInt();
        UInt32 ReadUInt();
        Int64 ReadLong();
        UInt64 ReadULong();
        float ReadFloat();
        string ReadCString();
    }
}
