using System.IO;
using System.Linq;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// A seek table of an encoded wave (frame or block sizes), serialised as one uint per entry.
    /// </summary>
    public class PackageSeekTableObject : IPackageObject
    {
        public PackageSeekTableObject(uint[] entries)
        {
            Entries = entries;
        }

        public PackageSeekTableObject(ushort[] entries) : this(entries.Select(e => (uint)e).ToArray())
        {
        }

        public uint[] Entries { get; private set; }

        public void SerializeToStream(Stream stream, bool isBigEndian)
        {
            var writer = new BinaryWriter(stream, isBigEndian);
            foreach (uint entry in Entries)
                writer.Write(entry);
        }
    }
}
