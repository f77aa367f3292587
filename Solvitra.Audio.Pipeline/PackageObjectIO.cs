using System.IO;
using System.Text;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// The strings of the package objects: an int byte count, then the UTF-8 bytes.
    /// </summary>
    internal static class PackageObjectIO
    {
        public static void Write(BinaryWriter writer, string value)
        {
            byte[] text = Encoding.UTF8.GetBytes(value ?? "");
            writer.Write(text.Length);
            writer.BinWriter.Write(text);
        }

        /// <summary>
        /// Reads little-endian data, as the cache stores it.
        /// </summary>
        public static string ReadString(System.IO.BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
        }
    }
}
