/*
 * Writes a streamed container by folding its objects into a bank-loaded container, serialising
 * that into a metadata chunk at the front of the global object, and writing the global object
 * alone. Load reverses it, taking the first object read as the global one and deserialising its
 * metadata chunk back into Objects. The global object is the state both paths share, made on
 * demand or replaced by a load.
 */
using System.Collections.Generic;
using System.IO;

namespace Solvitra.Audio.Data
{
    /// <summary>
    /// A streamed container: one global object is written, carrying the stream's audio data and a
    /// metadata chunk that holds the other objects as a bank-loaded container.
    /// </summary>
    public class ContainerStreamed : Container
    {
        private ContainerObject globalObject;

        public ContainerStreamed(bool isEncrypted) : base(isEncrypted)
        {
        }

        protected override byte PackingId
        {
            get { return 2; }
        }

        public ContainerObject getGlobalObject()
        {
            // Made on first use with a null name, so its NameHash stays null.
            if (globalObject == null)
                globalObject = new ContainerObject((string)null);
            return globalObject;
        }

        public override void Serialise(Stream stream, bool isBigEndian)
        {
            ContainerObject global = getGlobalObject();
            ContainerBankLoaded metadata = new ContainerBankLoaded(IsEncrypted);
            metadata.Objects.AddRange(Objects);
            using (MemoryStream metadataStream = new MemoryStream())
            {
                metadata.Serialise(metadataStream, isBigEndian);
                // Dropping any earlier metadata chunk keeps a second Serialise from adding another
                // one.
                global.Chunks.RemoveAll(chunk => chunk.Type == ChunkType.cHUNKkTYPEmETADATA);
                global.Chunks.Insert(0, new Chunk(ChunkType.cHUNKkTYPEmETADATA, metadataStream.ToArray(), 16));
            }
            Write(stream, isBigEndian, new List<ContainerObject> { global });
        }

        protected override void Load(List<ContainerObject> objects)
        {
            // With no objects read, nothing is added to Objects.
            globalObject = objects.Count > 0 ? objects[0] : null;
            Chunk metadataChunk = globalObject != null ? globalObject.FindChunk(ChunkType.cHUNKkTYPEmETADATA.ToString()) : null;
            if (metadataChunk != null)
            {
                using (MemoryStream metadataStream = new MemoryStream(metadataChunk.Data))
                    Objects.AddRange(Deserialise(metadataStream).Objects);
            }
        }
    }
}
