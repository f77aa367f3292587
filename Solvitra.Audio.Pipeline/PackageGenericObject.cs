using System;
using System.IO;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Plain bytes: a file read from disk when first loaded, or data made by a stage.
    /// </summary>
    public class PackageGenericObject : IPackageObject
    {
        private string path;

        public PackageGenericObject(string path)
        {
            this.path = path;
        }

        public PackageGenericObject(byte[] data)
        {
            Data = data;
        }

        /// <summary>
        /// The values are kept as little-endian 16-bit words.
        /// </summary>
        public PackageGenericObject(ushort[] values)
        {
            Data = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                Data[i * 2] = (byte)values[i];
                Data[i * 2 + 1] = (byte)(values[i] >> 8);
            }
        }

        public byte[] Data { get; private set; }

        public void Load()
        {
            if (Data == null)
                Data = File.ReadAllBytes(path);
        }

        public void SerializeToStream(Stream stream, bool isBigEndian)
        {
            Load();
            stream.Write(Data, 0, Data.Length);
        }
    }
}
