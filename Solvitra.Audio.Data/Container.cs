/*
 * Writes and reads .awc containers. Serialise hands the object list to Write. Write first lays out
 * every chunk's offset and each object's size, then writes the header, the chunk table and the
 * padded data in that order. Deserialise finds the byte order from the magic and picks the
 * subclass from the packing byte. It then reads both tables, seeks to each chunk's data and hands
 * the objects to Load.
 */
using System.Collections.Generic;
using System.IO;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Solvitra.Audio.Data
{
    /// <summary>
    /// An .awc container. Layout, every number in the platform's byte order:
    /// magic "ADAT" (uint 0x54414441), ushort version 1, ushort flags (low byte: 0 bank loaded,
    /// 1 wave loaded, 2 streamed; 0x100: chunk data encrypted), uint object count, uint data offset;
    /// per object: uint name hash, uint chunk count; per chunk of each object in turn: uint chunk
    /// type, uint offset, uint size. The chunk data follows from the data offset (16-byte aligned),
    /// each chunk at its own alignment, zero padded.
    /// </summary>
    public abstract class Container
    {
        private const uint MAGIC = 0x54414441;
        private const ushort VERSION = 1;
        /// <summary>
        /// The flag sits in the high byte, so OR-ing it with the packing id in the low byte keeps
        /// both readable.
        /// </summary>
        private const ushort ENCRYPTED_FLAG = 0x100;

        protected Container(bool isEncrypted)
        {
            IsEncrypted = isEncrypted;
            Objects = new List<ContainerObject>();
        }

        public bool IsEncrypted { get; private set; }

        public List<ContainerObject> Objects { get; private set; }

        /// <summary>
        /// Size of the header: where the chunk data starts in the last serialisation.
        /// </summary>
        public long SerialisedDataOffset { get; protected set; }

        /// <summary>
        /// Written in the low byte of the flags; Deserialise maps 0 to bank loaded, 1 to wave
        /// loaded and any other value to streamed.
        /// </summary>
        protected abstract byte PackingId { get; }

        /// <summary>
        /// Subclasses may override this to pass a different object list to Write.
        /// </summary>
        public virtual void Serialise(Stream stream, bool isBigEndian)
        {
            Write(stream, isBigEndian, Objects);
        }

        protected void Write(Stream stream, bool isBigEndian, List<ContainerObject> objects)
        {
            int chunkCount = 0;
            foreach (ContainerObject obj in objects)
                chunkCount += obj.Chunks.Count;

            // The header has 16 fixed bytes, plus 8 per object and 12 per chunk, rounded up to 16.
            // Two objects of two chunks each give 16 + 16 + 48 = 80, already aligned. One object
            // with one chunk gives 36, which rounds up to 48.
            long offset = Align(16 + objects.Count * 8 + chunkCount * 12, 16);
            SerialisedDataOffset = offset;
            foreach (ContainerObject obj in objects)
            {
                // An object's size counts only its chunks' bytes, not the padding between them.
                uint size = 0;
                foreach (Chunk chunk in obj.Chunks)
                {
                    offset = Align(offset, chunk.Alignment);
                    chunk.SerialisedAtOffset = offset;
                    offset += chunk.Data.Length;
                    size += (uint)chunk.Data.Length;
                }
                obj.SerialisedSize = size;
            }

            // All offsets are relative to this position, so the container can be written into a
            // stream that already holds other data.
            long start = stream.Position;
            var writer = new BinaryWriter(stream, isBigEndian);
            writer.Write(MAGIC);
            writer.Write(VERSION);
            writer.Write((ushort)(PackingId | (IsEncrypted ? ENCRYPTED_FLAG : 0)));
            writer.Write((uint)objects.Count);
            writer.Write((uint)SerialisedDataOffset);
            foreach (ContainerObject obj in objects)
            {
                // An object without a hash is written as 0.
                writer.Write(obj.NameHash ?? 0);
                writer.Write((uint)obj.Chunks.Count);
            }
            foreach (ContainerObject obj in objects)
            {
                foreach (Chunk chunk in obj.Chunks)
                {
                    writer.Write((uint)chunk.Type);
                    writer.Write((uint)chunk.SerialisedAtOffset);
                    writer.Write((uint)chunk.Data.Length);
                }
            }
            foreach (ContainerObject obj in objects)
            {
                foreach (Chunk chunk in obj.Chunks)
                {
                    // Zero-fills up to each chunk's computed offset; the chunks are written in the
                    // same order as the layout pass above, so each offset is ahead of the stream.
                    Pad(stream, start + chunk.SerialisedAtOffset);
                    stream.Write(chunk.Data, 0, chunk.Data.Length);
                }
            }
            // Pads the container's total length to a multiple of 16, measured from its start.
            Pad(stream, Align(stream.Position - start, 16) + start);
        }

        /// <summary>
        /// Reads a container written by Serialise. Object names are not stored, only their hashes.
        /// </summary>
        public static Container Deserialise(Stream stream)
        {
            // The magic is read in one byte order; if it does not match, the stream is rewound and
            // read in the other. The reader that matched is used for every later number.
            long start = stream.Position;
            var reader = new BinaryReader(stream, false);
            if (reader.ReadUInt() != MAGIC)
            {
                stream.Position = start;
                reader = new BinaryReader(stream, true);
                if (reader.ReadUInt() != MAGIC)
                    throw new InvalidDataException("Not an awc container");
            }

            // The version is read and not checked.
            reader.ReadUShort();
            ushort flags = reader.ReadUShort();
            uint objectCount = reader.ReadUInt();
            uint dataOffset = reader.ReadUInt();

            bool encrypted = (flags & ENCRYPTED_FLAG) != 0;
            Container container;
            switch (flags & 0xff)
            {
                case 0: container = new ContainerBankLoaded(encrypted); break;
                case 1: container = new ContainerWaveLoaded(encrypted); break;
                // Any packing byte other than 0 or 1 reads as streamed.
                default: container = new ContainerStreamed(encrypted); break;
            }
            container.SerialisedDataOffset = dataOffset;

            List<ContainerObject> objects = new List<ContainerObject>();
            List<uint> chunkCounts = new List<uint>();
            for (int i = 0; i < objectCount; i++)
            {
                objects.Add(new ContainerObject(reader.ReadUInt()));
                chunkCounts.Add(reader.ReadUInt());
            }
            // The chunk table is one flat run after the object table, so all entries are read
            // before any data is; each entry holds type, offset and size.
            var entries = new List<uint[]>();
            foreach (uint count in chunkCounts)
            {
                for (int c = 0; c < count; c++)
                    entries.Add(new[] { reader.ReadUInt(), reader.ReadUInt(), reader.ReadUInt() });
            }

            // entry walks the flat list, taking chunkCounts[i] entries for object i.
            int entry = 0;
            for (int i = 0; i < objects.Count; i++)
            {
                uint size = 0;
                for (int c = 0; c < chunkCounts[i]; c++, entry++)
                {
                    uint[] e = entries[entry];
                    // Seeks to the chunk's offset from the container start; the stream is left at
                    // the end of the last chunk read.
                    stream.Position = start + e[1];
                    // Alignment is not stored in the file, so every chunk read back gets 16.
                    Chunk chunk = new Chunk((ChunkType)e[0], reader.ReadBytes((int)e[2], false), 16) { SerialisedAtOffset = e[1] };
                    objects[i].Chunks.Add(chunk);
                    size += e[2];
                }
                objects[i].SerialisedSize = size;
            }
            container.Load(objects);
            return container;
        }

        /// <summary>
        /// Subclasses may override this to take the read objects their own way; the base appends
        /// them to Objects.
        /// </summary>
        protected virtual void Load(List<ContainerObject> objects)
        {
            Objects.AddRange(objects);
        }

        private static long Align(long value, int alignment)
        {
            // Rounds up to the next multiple: Align(36, 16) = 51 / 16 * 16 = 48, while Align(48,
            // 16) stays 48.
            return (value + alignment - 1) / alignment * alignment;
        }

        private static void Pad(Stream stream, long position)
        {
            // Writes zero bytes until the stream reaches the position; nothing is written when it
            // is already there or past it.
            while (stream.Position < position)
                stream.WriteByte(0);
        }
    }
}
