using System;
using System.IO;

namespace rage.ToolLib.Writer
{
    /// <summary>
    /// Writes values to a binary stream in the target's byte order.
    /// </summary>
    public interface IWriter
    {
        void Close();
        UInt32 Seek(UInt32 offset, SeekOrigin origin);
        UInt32 Tell();
        void Write(SByte value);
        void Write(Byte value);
        void Write(Byte[] bytes, bool needsEndian);
        void Write(Int16 value);
        void Write(UInt16 value);
        void Write(Int32 value);
        void Write(UInt32 value);
        void Write(Int64 value);
        void Write(UInt64 value);
        void Write(float value);
        void WriteCString(string value);
    }
}
