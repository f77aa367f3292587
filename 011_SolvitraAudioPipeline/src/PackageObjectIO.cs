using System;
using System.IO;
using System.Text;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Number writing and reading in a chosen byte order for the package objects.
    /// </summary>
    internal static class PackageObjectIO
    {
        public static void Write(Stream stream, byte[] bytes, bool isBigEndian)
        {
            if (isBigEndian == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void Write(Stream stream, uint value, bool isBigEndian) { Write(stream, BitConverter.GetBytes(value), isBigEndian); }
        public static void Write(Stream stream, int value, bool isBigEndian) { Write(stream, BitConverter.GetBytes(value), isBigEndian); }
        public static void Write(Stream stream, ushort value, bool isBigEndian) { Write(stream, BitConverter.GetBytes(value), isBigEndian); }
        public static void Write(Stream stream, float value, bool isBigEndian) { Write(stream, BitConverter.GetBytes(value), isBigEndian); }

        public static void Write(Stream stream, string value, bool isBigEndian)
        {
            byte[] text = Encoding.UTF8.GetBytes(value ?? "");
            Write(stream, text.Length, isBigEndian);
            stream.Write(text, 0, text.Length);
        }

        /// <summary>
        /// Reads little-endian data, as the cache stores it.
        /// </summary>
        public static string ReadString(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
        }
    }
}
