/*
 * Reads and writes RIFF/WAVE files as an ordered list of chunk objects. The reading constructor
 * walks the chunks and sends each one by id to a format, data, sample or raw chunk. Cue positions
 * and "adtl" labels are gathered into dictionaries and joined into Markers once the walk ends.
 * Save builds the whole file in memory: format chunk first, the other chunks, the markers, and
 * then the patched RIFF size. Create16BitFromChannelData builds a wave without a file; the caller
 * sets FileName before calling Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Wavelib
{
    /// <summary>
    /// A RIFF/WAVE file. Its chunks are kept in order; the "cue " chunk and the "adtl" LIST are
    /// read into Markers and written back from them, so they are not among Chunks. Format and
    /// Data are the file's "fmt " and "data" chunks: setting one replaces the chunk of that kind,
    /// or adds it.
    /// </summary>
    public class bwWaveFile
    {
        private readonly List<IRiffChunk> m_Chunks = new List<IRiffChunk>();
        /// <summary>
        /// Set only by the reading constructor; Save throws when it is true.
        /// </summary>
        private readonly bool m_ReadOnly;

        public bwWaveFile()
        {
            Markers = new bwMarkerList();
        }

        public bwWaveFile(string fileName)
            : this(fileName, false)
        {
        }

        /// <summary>
        /// Reads the file; a read-only one cannot be saved.
        /// </summary>
        public bwWaveFile(string fileName, bool readOnly)
            : this()
        {
            FileName = fileName;
            m_ReadOnly = readOnly;
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (ReadId(reader) != "RIFF")
                {
                    throw new InvalidDataException(fileName + " is not a RIFF file");
                }
                // The RIFF size leaves out the 8 bytes of "RIFF" and the size field itself, so
                // they are added back. The result is capped at the stream length so a truncated
                // file stops at its real end; a size of 36 in a 44-byte file gives 44.
                long end = Math.Min(reader.ReadUInt32() + 8L, reader.BaseStream.Length);
                if (ReadId(reader) != "WAVE")
                {
                    throw new InvalidDataException(fileName + " is not a WAVE file");
                }
                var cuePositions = new Dictionary<uint, uint>();
                var labels = new Dictionary<uint, string>();
                // A chunk needs at least its 8-byte id and size header; trailing bytes shorter
                // than that are ignored.
                while (reader.BaseStream.Position + 8 <= end)
                {
                    string id = ReadId(reader);
                    byte[] data = reader.ReadBytes((int)reader.ReadUInt32());
                    // RIFF pads odd-sized chunks to an even length. The pad byte is skipped unless
                    // the file ends first.
                    if ((data.Length & 1) == 1 && reader.BaseStream.Position < end)
                    {
                        reader.ReadByte();
                    }
                    if (id == "fmt ")
                    {
                        AddChunk(new bwFormatChunk(data));
                    }
                    else if (id == "data")
                    {
                        // Frame count is bytes divided by block align, using the format chunk read
                        // so far; 4000 bytes with BlockAlign 4 gives 1000. A data chunk that comes
                        // before "fmt " gets 0.
                        AddChunk(new bwDataChunk(data, Format == null || Format.BlockAlign == 0 ? 0u : (uint)(data.Length / Format.BlockAlign)));
                    }
                    else if (id == "smpl")
                    {
                        AddChunk(new bwSampleChunk(data));
                    }
                    else if (id == "cue ")
                    {
                        // The count sits at offset 0, followed by 24-byte cue points. Each point's
                        // id is at +0 and its sample offset at +20. A repeated id keeps the last
                        // position.
                        for (int i = 0; i < BitConverter.ToInt32(data, 0); i++)
                        {
                            cuePositions[BitConverter.ToUInt32(data, 4 + i * 24)] = BitConverter.ToUInt32(data, 4 + i * 24 + 20);
                        }
                    }
                    else if (id == "LIST" && data.Length >= 4 && Encoding.ASCII.GetString(data, 0, 4) == "adtl")
                    {
                        // Labels are keyed by cue id so they can be paired with the cue positions
                        // after the walk.
                        ReadLabels(data, labels);
                    }
                    else
                    {
                        // Any other chunk is kept as raw bytes, including LIST chunks that are not
                        // "adtl", so Save writes it back unchanged.
                        AddChunk(new bwRaveChunk(id, data));
                    }
                }
                // Markers come out sorted by position. A cue with no label gets an empty name, and
                // labels without a cue are dropped.
                foreach (var cue in cuePositions.OrderBy(c => c.Value))
                {
                    string name;
                    Markers.Add(new bwMarker(labels.TryGetValue(cue.Key, out name) ? name : string.Empty, cue.Value));
                }
            }
        }

        public string FileName { get; set; }

        public IEnumerable<IRiffChunk> Chunks
        {
            get { return m_Chunks; }
        }

        public bwMarkerList Markers { get; set; }

        /// <summary>
        /// Only the first format chunk is returned. The setter goes through AddChunk, so it
        /// replaces that chunk where it stands.
        /// </summary>
        public bwFormatChunk Format
        {
            get { return m_Chunks.OfType<bwFormatChunk>().FirstOrDefault(); }
            set { AddChunk(value); }
        }

        public bwDataChunk Data
        {
            get { return m_Chunks.OfType<bwDataChunk>().FirstOrDefault(); }
            set { AddChunk(value); }
        }

        /// <summary>
        /// The loop, when the file has a "smpl" chunk; else null.
        /// </summary>
        public bwSampleChunk Sample
        {
            get { return m_Chunks.OfType<bwSampleChunk>().FirstOrDefault(); }
        }

        /// <summary>
        /// Adds the chunk at the end, or, for a format, data or sample chunk, in place of the one
        /// of that kind.
        /// </summary>
        public void AddChunk(IRiffChunk chunk)
        {
            // Raw chunks are always appended, so several may share an id. A typed chunk replaces
            // the first chunk of exactly its runtime type.
            int index = chunk is bwRaveChunk ? -1 : m_Chunks.FindIndex(c => c.GetType() == chunk.GetType());
            if (index < 0)
            {
                m_Chunks.Add(chunk);
            }
            else
            {
                m_Chunks[index] = chunk;
            }
        }

        /// <summary>
        /// The first chunk with this id, or null.
        /// </summary>
        public IRiffChunk GetChunk(string chunkId)
        {
            return m_Chunks.FirstOrDefault(c => c.ChunkId == chunkId);
        }

        /// <summary>
        /// Adds the chunk in place of any chunk with its id.
        /// </summary>
        public void AddRaveChunk(bwRaveChunk chunk)
        {
            // Removes every chunk with this id, typed ones included; a raw chunk with id "data"
            // would remove the data chunk.
            m_Chunks.RemoveAll(c => c.ChunkId == chunk.ChunkId);
            m_Chunks.Add(chunk);
        }

        public void RemoveRaveChunks()
        {
            // Format, data and sample chunks remain.
            m_Chunks.RemoveAll(c => c is bwRaveChunk);
        }

        /// <summary>
        /// Writes the file to FileName: the format chunk first, the other chunks in order, then
        /// the markers.
        /// </summary>
        public void Save()
        {
            if (m_ReadOnly)
            {
                throw new InvalidOperationException(FileName + " was opened read-only");
            }
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // "xxxx" holds the place of the RIFF size, which is overwritten once the length is
                // known.
                writer.Write(Encoding.ASCII.GetBytes("RIFFxxxxWAVE"));
                // OrderBy is stable, so every chunk other than the format chunk keeps its list
                // order.
                foreach (IRiffChunk chunk in m_Chunks.OrderBy(c => c is bwFormatChunk ? 0 : 1))
                {
                    WriteChunk(writer, chunk.ChunkId, chunk.GetChunkData());
                }
                // Cue and label data are not in m_Chunks, so they are written only here, and only
                // when there are markers.
                if (Markers != null && Markers.Count > 0)
                {
                    WriteMarkers(writer);
                }
                writer.Seek(4, SeekOrigin.Begin);
                // For a 44-byte file this writes 36.
                writer.Write((uint)stream.Length - 8);
                writer.Flush();
                // The file is written only after everything is built, so an exception earlier
                // leaves the existing file as it was.
                File.WriteAllBytes(FileName, stream.ToArray());
            }
        }

        /// <summary>
        /// Makes a 16-bit PCM wave from per-channel samples in [-1, 1] (values outside are
        /// clipped), with a "smpl" loop when loopStart is 0 or more and the markers given.
        /// </summary>
        public static bwWaveFile Create16BitFromChannelData(float[][] channelData, uint sampleRate, int loopStart, int loopEnd, bwMarkerList markers)
        {
            ushort channels = (ushort)channelData.Length;
            // The frame count comes from the first channel, so the other channels must have at
            // least that many samples.
            int numSamples = channels == 0 ? 0 : channelData[0].Length;
            var bytes = new byte[numSamples * channels * 2];
            for (int sample = 0; sample < numSamples; sample++)
            {
                for (int channel = 0; channel < channels; channel++)
                {
                    float value = Math.Max(-1f, Math.Min(1f, channelData[channel][sample]));
                    // Frames are interleaved. In stereo, frame 3 of the right channel goes to byte
                    // (3*2+1)*2 = 14. Scaling by 32767 maps -1 to -32767.
                    BitConverter.GetBytes((short)Math.Round(value * short.MaxValue)).CopyTo(bytes, (sample * channels + channel) * 2);
                }
            }
            var wave = new bwWaveFile();
            // Mono at 22050 Hz gives a byte rate of 44100 and a block align of 2.
            wave.Format = new bwFormatChunk(bwFormatChunk.PCM, channels, sampleRate, sampleRate * channels * 2u, (ushort)(channels * 2), 16, null);
            wave.Data = new bwDataChunk(bytes, (uint)numSamples);
            if (loopStart >= 0)
            {
                wave.AddChunk(new bwSampleChunk(sampleRate, loopStart, loopEnd));
            }
            if (markers != null)
            {
                wave.Markers.AddRange(markers);
            }
            return wave;
        }

        private void WriteMarkers(BinaryWriter writer)
        {
            using (var cue = new MemoryStream())
            using (var cueWriter = new BinaryWriter(cue))
            using (var list = new MemoryStream())
            using (var listWriter = new BinaryWriter(list))
            {
                cueWriter.Write(Markers.Count);
                listWriter.Write(Encoding.ASCII.GetBytes("adtl"));
                for (int i = 0; i < Markers.Count; i++)
                {
                    // Cue ids start at 1 and follow list order. The label gets the same id, which
                    // is how ReadLabels pairs them.
                    uint id = (uint)i + 1;
                    cueWriter.Write(id);
                    cueWriter.Write(Markers[i].Position);
                    // Each cue point is 24 bytes: id, position, "data", chunk start 0, block start
                    // 0, then the sample offset that the reader takes from +20.
                    cueWriter.Write(Encoding.ASCII.GetBytes("data"));
                    cueWriter.Write(0);
                    cueWriter.Write(0);
                    cueWriter.Write(Markers[i].Position);
                    // Names are written as null-terminated ASCII; Encoding.ASCII turns characters
                    // outside ASCII into '?'.
                    byte[] name = Encoding.ASCII.GetBytes((Markers[i].Name ?? string.Empty) + "\0");
                    var label = new byte[4 + name.Length];
                    BitConverter.GetBytes(id).CopyTo(label, 0);
                    name.CopyTo(label, 4);
                    WriteChunk(listWriter, "labl", label);
                }
                cueWriter.Flush();
                listWriter.Flush();
                WriteChunk(writer, "cue ", cue.ToArray());
                WriteChunk(writer, "LIST", list.ToArray());
            }
        }

        private static void ReadLabels(byte[] list, Dictionary<uint, string> labels)
        {
            // Skips the "adtl" type that opens the list.
            int offset = 4;
            while (offset + 8 <= list.Length)
            {
                string id = Encoding.ASCII.GetString(list, offset, 4);
                int size = BitConverter.ToInt32(list, offset + 4);
                if (id == "labl" && size >= 4)
                {
                    // The text follows the 4-byte cue id. Trailing nulls are trimmed so names
                    // round-trip with WriteMarkers.
                    labels[BitConverter.ToUInt32(list, offset + 8)] = Encoding.ASCII.GetString(list, offset + 12, size - 4).TrimEnd('\0');
                }
                // Steps past the header, the body and the pad byte of an odd-sized subchunk.
                offset += 8 + size + (size & 1);
            }
        }

        private static void WriteChunk(BinaryWriter writer, string id, byte[] data)
        {
            writer.Write(Encoding.ASCII.GetBytes(id));
            writer.Write((uint)data.Length);
            writer.Write(data);
            // Pads odd-sized chunks to an even length, matching the skip on read.
            if ((data.Length & 1) == 1)
            {
                writer.Write((byte)0);
            }
        }

        private static string ReadId(BinaryReader reader)
        {
            // At the end of the stream fewer than 4 bytes give a shorter string, which matches no
            // known id.
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
