using System;
using System.Collections.Generic;
using rage.ToolLib;

namespace Solvitra.Audio.Data
{
    /// <summary>
    /// A named entry of a container (one wave), holding its chunks.
    /// </summary>
    public class ContainerObject
    {
        public ContainerObject(string name)
        {
            Name = name;
            Chunks = new List<Chunk>();
            if (name != null)
            {
                NameHash = new Hash { Value = name }.Key;
            }
        }

        internal ContainerObject(uint nameHash)
        {
            NameHash = nameHash;
            Chunks = new List<Chunk>();
        }

        public string Name { get; internal set; }

        public uint? NameHash { get; private set; }

        public List<Chunk> Chunks { get; private set; }

        /// <summary>
        /// Bytes of chunk data written for this object by the last serialisation.
        /// </summary>
        public uint? SerialisedSize { get; internal set; }

        /// <summary>
        /// The first chunk whose type name matches, case ignored; null if none.
        /// </summary>
        public Chunk FindChunk(string typeName)
        {
            return Chunks.Find(chunk => string.Equals(chunk.Type.ToString(), typeName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
