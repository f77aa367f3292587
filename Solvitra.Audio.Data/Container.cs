using System;
using System.Collections.Generic;
using System.IO;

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

        protected abstract byte PackingId { get; }

        public virtual void Serialise(Stream stream, bool isBigEndian)
        {
            Write(stream, isBigEndian, Objects);
        }

        protected void Write(Stream stream, bool isBigEndian, List<ContainerObject> objects)
        {
            int chunkCount = 0;
            foreach (ContainerObject obj in objects)
                chunkCount += obj.Chunks.Count;

            long offset = Align(16 + objects.Count * 8 + chunkCount * 12, 16);
            SerialisedDataOffset = offset;
            foreach (ContainerObject obj in objects)
            {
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

            long start = stream.Position;
            WriteUInt(stream, MAGIC, isBigEndian);
            WriteUShort(stream, VERSION, isBigEndian);
            WriteUShort(stream, (ushort)(PackingId | (IsEncrypted ? ENCRYPTED_FLAG : 0)), isBigEndian);
            WriteUInt(stream, (uint)objects.Count, isBigEndian);
            WriteUInt(stream, (uint)SerialisedDataOffset, isBigEndian);
            foreach (ContainerObject obj in objects)
            {
                WriteUInt(stream, obj.NameHash ?? 0, isBigEndian);
                WriteUInt(stream, (uint)obj.Chunks.Count, isBigEndian);
            }
            foreach (ContainerObject obj in objects)
            {
                foreach (Chunk chunk in obj.Chunks)
                {
                    WriteUInt(stream, (uint)chunk.Type, isBigEndian);
                    WriteUInt(stream, (uint)chunk.SerialisedAtOffset, isBigEndian);
                    WriteUInt(stream, (uint)chunk.Data.Length, isBigEndian);
                }
            }
            foreach (ContainerObject obj in objects)
            {
                foreach (Chunk chunk in obj.Chunks)
                {
                    Pad(stream, start + chunk.SerialisedAtOffset);
                    stream.Write(chunk.Data, 0, chunk.Data.Length);
                }
            }
            Pad(stream, Align(stream.Position - start, 16) + start);
        }

        /// <summary>
        /// Reads a container written by Serialise. Object names are not stored, only their hashes.
        /// </summary>
        public static Container Deserialise(Stream stream)
        {
            long start = stream.Position;
            byte[] magic = ReadBytes(stream, 4);
            bool isBigEndian = magic[0] == (byte)(MAGIC >> 24);
            if (isBigEndian == BitConverter.IsLittleEndian)
                Array.Reverse(magic);
            if (BitConverter.ToUInt32(magic, 0) != MAGIC)
                throw new InvalidDataException("Not an awc container");

            ReadUShort(stream, isBigEndian);
            ushort flags = ReadUShort(stream, isBigEndian);
            uint objectCount = ReadUInt(stream, isBigEndian);
            uint dataOffset = ReadUInt(stream, isBigEndian);

            bool encrypted = (flags & ENCRYPTED_FLAG) != 0;
            Container container;
            switch (flags & 0xff)
            {
                case 0: container = new ContainerBankLoaded(encrypted); break;
                case 1: container = new ContainerWaveLoaded(encrypted); break;
                default: container = new ContainerStreamed(encrypted); break;
            }
            container.SerialisedDataOffset = dataOffset;

            List<ContainerObject> objects = new List<ContainerObject>();
            List<uint> chunkCounts = new List<uint>();
            for (int i = 0; i < objectCount; i++)
            {
                objects.Add(new ContainerObject(ReadUInt(stream, isBigEndian)));
                chunkCounts.Add(ReadUInt(stream, isBigEndian));
            }
            var entries = new List<uint[]>();
            foreach (uint count in chunkCounts)
            {
                for (int c = 0; c < count; c++)
                    entries.Add(new[] { ReadUInt(stream, isBigEndian), ReadUInt(stream, isBigEndian), ReadUInt(stream, isBigEndian) });
            }

            int entry = 0;
            for (int i = 0; i < objects.Count; i++)
            {
                uint size = 0;
                for (int c = 0; c < chunkCounts[i]; c++, entry++)
                {
                    uint[] e = entries[entry];
                    stream.Position = start + e[1];
                    Chunk chunk = new Chunk((ChunkType)e[0], ReadBytes(stream, (int)e[2]), 16) { SerialisedAtOffset = e[1] };
                    objects[i].Chunks.Add(chunk);
                    size += e[2];
                }
                objects[i].SerialisedSize = size;
            }
            container.Load(objects);
            return container;
        }

        protected virtual void Load(List<ContainerObject> objects)
        {
            Objects.AddRange(objects);
        }

        private static long Align(long value, int alignment)
        {
            return (value + alignment - 1) / alignment * alignment;
        }

        private static void Pad(Stream stream, long position)
        {
            while (stream.Position < position)
                stream.WriteByte(0);
        }

        private static void WriteBytes(Stream stream, byte[] bytes, bool isBigEndian)
        {
            if (isBigEndian == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteUInt(Stream stream, uint value, bool isBigEndian)
        {
            WriteBytes(stream, BitConverter.GetBytes(value), isBigEndian);
        }

        private static void WriteUShort(Stream stream, ushort value, bool isBigEndian)
        {
            WriteBytes(stream, BitConverter.GetBytes(value), isBigEndian);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            if (stream.Read(bytes, 0, count) != count)
                throw new EndOfStreamException();
            return bytes;
        }

        private static byte[] ReadOrdered(Stream stream, int count, bool isBigEndian)
        {
            byte[] bytes = ReadBytes(stream, count);
            if (isBigEndian == BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        private static uint ReadUInt(Stream stream, bool isBigEndian)
        {
            return BitConverter.ToUInt32(ReadOrdered(stream, 4, isBigEndian), 0);
        }

        private static ushort ReadUShort(Stream stream, bool isBigEndian)
        {
            return BitConverter.ToUInt16(ReadOrdered(stream, 2, isBigEndian), 0);
        }
    }
}
