using System.IO;
using System.Linq;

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
            foreach (uint entry in Entries)
                PackageObjectIO.Write(stream, entry, isBigEndian);
        }
    }
}
