using System;

namespace Solvitra.Audio.Data
{
    /// <summary>
    /// One block of bytes of a container object. TypeName is the chunk type's name in capitals,
    /// as the built waves XML lists it.
    /// </summary>
    public class Chunk
    {
        public Chunk(ChunkType type, byte[] data, int alignment)
        {
            Type = type;
            Data = data;
            Alignment = alignment;
        }

        public ChunkType Type { get; private set; }

        public string TypeName
        {
            get { return Type.ToString().ToUpper(); }
        }

        public byte[] Data { get; private set; }

        /// <summary>
        /// The chunk's data starts at a multiple of this many bytes in the container.
        /// </summary>
        public int Alignment { get; private set; }

        /// <summary>
        /// Where the data was written by the last serialisation of its container.
        /// </summary>
        public long SerialisedAtOffset { get; internal set; }

        /// <summary>
        /// Makes a chunk of the named type (case ignored; an unknown name throws ArgumentException).
        /// Audio data of a wave-loaded container starts on a 2048-byte boundary so each wave can be
        /// read on its own; all else is 16-byte aligned. The platform does not change the layout.
        /// </summary>
        public static Chunk ChunkFactory(string typeName, byte[] data, string platform, bool waveLoaded)
        {
            ChunkType type = (ChunkType)Enum.Parse(typeof(ChunkType), typeName, true);
            int alignment = (waveLoaded && type == ChunkType.Data) ? 2048 : 16;
            return new Chunk(type, data, alignment);
        }
    }
}
