using System.IO;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// The content of a package file.
    /// </summary>
    public interface IPackageObject
    {
        /// <summary>
        /// Writes the object's bytes, numbers in big-endian order when isBigEndian is set.
        /// </summary>
        void SerializeToStream(Stream stream, bool isBigEndian);
    }
}
