/*
 * Wraps a built container so the pipeline can pass it as a package object. Serialising hands the
 * stream and byte order straight to the container's own Serialise.
 */
using System.IO;
using Solvitra.Audio.Data;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// A built bank: the .awc container.
    /// </summary>
    public class PackageWaveContainer : IPackageObject
    {
        public PackageWaveContainer(Container container)
        {
            Container = container;
        }

        public Container Container { get; private set; }

        public void SerializeToStream(Stream stream, bool isBigEndian)
        {
            Container.Serialise(stream, isBigEndian);
        }
    }
}
