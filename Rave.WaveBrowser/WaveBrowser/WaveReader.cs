/*
 * Parses a RIFF/WAVE file chunk by chunk and paints its 16-bit samples and sampler loop points
 * onto a WinForms surface. The constructor opens the file, and Read then walks the 8-byte chunk
 * headers. Each recognized chunk (RIFF, fmt, data, iXML, smpl) goes to its nested reader class,
 * which consumes its body from the one shared stream; any other chunk is kept whole. Read closes
 * the stream when it finishes. Paint handlers then call DrawWave or DrawLoop, and the zoom, offset
 * and cursor fields set through the public methods shape the next paint.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Rave.WaveBrowser.WaveBrowser
{
    public class WaveReader
    {
        private readonly Data m_Data;
        private readonly FileInfo m_FileInfo;
        private readonly FileStream m_FileStream;
        private readonly string m_Filepath;
        private readonly Fmt m_Fmt;
        private readonly Riff m_Riff;
        private readonly iXML m_iXML;
        private readonly Smpl m_smpl;
        /// <summary>
        /// Holds the raw bytes of each unrecognized chunk in file order, with its 8-byte header
        /// followed by its body.
        /// </summary>
        private readonly ArrayList m_unknownChunks;
        /// <summary>
        /// This is a sample-frame index, set by UpdateCursor from a byte count, not a pixel
        /// position.
        /// </summary>
        private int m_cursor; // Cursor position
        /// <summary>
        /// This is the first sample index RenderMonoWave plots, and it is subtracted from every
        /// sample index before scaling.
        /// </summary>
        private int m_xoffset;

        /// <summary>
        /// Holds pixels per sample. DrawWave recomputes it on every paint so that, at zoom 1, the
        /// whole data chunk spans the visible width.
        /// </summary>
        private float m_xscale;

        // Scale factors
        private float m_yscale;

        // Zoom factors
        private float m_xzoom = 1.0f;
        private float m_yzoom = 1.0f;

        /// <summary>
        /// The file is opened here, before Read runs. The chunk objects start empty, so before Read
        /// the getters return zeroed fields and IsLooping is false.
        /// </summary>
        public WaveReader(string inFilepath)
        {
            // Stream handling
            m_Filepath = inFilepath;
            m_FileInfo = new FileInfo(inFilepath);
            m_FileStream = m_FileInfo.OpenRead();

            // Struct instances
            m_Riff = new Riff();
            m_Fmt = new Fmt();
            m_Data = new Data();
            m_iXML = new iXML();
            m_smpl = new Smpl();

            m_unknownChunks = new ArrayList();
        }


        /// <summary>
        /// Chunks are read one after another until the stream yields no bytes or an ID starts with
        /// a zero byte.
        /// </summary>
        public void Read()
        {
            //Start: Read in the header
            var chunkHeader = new byte[8];

            // Read 8 bytes "RIFFssss", where ssss = RIFF chunk size
            //ReadUInt32 wont cut it here, because it's BOM is diffrent, so
            //treat um as an array ;;;

            uint chunkSize;
            string id;
            var eof = false;

            while (!eof)
            {
                // Any positive byte count, even a partial header at the end of the file, is
                // treated as a header; only a zero count ends the loop.
                if (m_FileStream.Read(chunkHeader, 0, 8) > 0)
                {
                    // Check first 4 bytes for ID

                    id = Encoding.ASCII.GetString(chunkHeader, 0, 4);
                    // A zero first byte is taken as trailing padding; setting eof and continuing
                    // leaves the loop without reading further.
                    if (id[0] == 0x0)
                    {
                        eof = true;
                        continue;
                    }
                    // Next 4 bytes should have the chunk size - read it from the array,
                    // where it is stored little-endian
                    chunkSize = chunkHeader[4];
                    // For size bytes 10 27 00 00 the sum is 0x10 + (0x27 << 8) = 10000.
                    chunkSize += (uint) chunkHeader[5] << 8;
                    chunkSize += (uint) chunkHeader[6] << 16;
                    chunkSize += (uint) chunkHeader[7] << 24;

                    // A chunk cannot extend past the end of the file
                    var remaining = m_FileStream.Length - m_FileStream.Position;
                    // Clamping keeps truncated files readable: a chunk that claims 1000 bytes with
                    // only 600 left is read as 600.
                    if (chunkSize > remaining)
                    {
                        chunkSize = (uint) Math.Max(0L, remaining);
                    }

                    switch (id)
                    {
                        case "RIFF":
                            // The RIFF size covers the whole file, so only its 4-byte form type is
                            // consumed here; the chunks after it are then read as siblings rather
                            // than skipped.
                            chunkSize = 4;
                            m_Riff.ReadChunk(chunkSize, m_FileStream);
                            break;

                        case "fmt ":
                            // Fmt.ReadChunk seeks to the chunk end from its own header position,
                            // so no seek follows here.
                            m_Fmt.ReadChunk(chunkSize, m_FileStream);
                            break;
                        case "data":
                            // Data.ReadChunk skips its own odd byte and pad byte, so no seek
                            // follows here.
                            m_Data.ReadChunk(chunkSize, m_FileStream);
                            break;
                        case "iXML":
                            m_iXML.ReadChunk(chunkSize, m_FileStream);
                            // RIFF chunks are padded to an even length: a 7-byte chunk is followed
                            // by 1 pad byte, while an 8-byte chunk skips 0.
                            m_FileStream.Seek(chunkSize & 1, SeekOrigin.Current);
                            break;
                        case "smpl":
                            m_smpl.ReadChunk(chunkSize, m_FileStream);
                            m_FileStream.Seek(chunkSize & 1, SeekOrigin.Current);
                            break;
                        default:
                            // The array keeps the original 8-byte header in front of the body, so
                            // its length is chunkSize + 8.
                            var unknownChunk = new Byte[chunkSize + 8];
                            chunkHeader.CopyTo(unknownChunk, 0);
                            m_FileStream.Read(unknownChunk, 8, (int) chunkSize);
                            m_FileStream.Seek(chunkSize & 1, SeekOrigin.Current);
                            m_unknownChunks.Add(unknownChunk);
                            break;
                    }
                }
                else
                {
                    // eof
                    eof = true;
                }
            }
            // After this the file is no longer held open; the chunk objects keep everything the
            // drawing methods use.
            m_FileStream.Close();
        }

        public void DrawWave(PaintEventArgs pea)
        {
            var g = pea.Graphics;

            //   clause: Width applicable to mono and stereo waves
            var visBounds = g.VisibleClipBounds;

            m_yscale = 1.0f*m_yzoom;
            // With a 1000 px clip, 50000 samples and zoom 1, the scale is 0.02 px per sample; at
            // zoom 2 it is 0.04, so only the first half fits.
            m_xscale = visBounds.Width/m_Data.NumSamples*m_xzoom;

            // Only debug builds stop other channel counts here; otherwise RenderMonoWave plots the
            // samples in the order they were read.
            Debug.Assert(m_Fmt.Channels == 1);
            RenderMonoWave(g, visBounds);
        }

        public void DrawLoop(PaintEventArgs pea)
        {
            var g = pea.Graphics;

            //   clause: Width applicable to mono and stereo waves
            var visBounds = g.VisibleClipBounds;
            // Other channel counts paint nothing.
            if (m_Fmt.Channels == 1)
            {
                RenderMonoLoop(g, visBounds);
            }
            else
            {
                return;
            }
        }


        /// <summary>
        /// Shows the seam of the first loop. The left half plots the samples just before the loop
        /// end, and the right half plots those from the loop start on, so the join playback makes
        /// appears at the dashed centre line. With a 400 px width, space is 200; a loop of 1000 to
        /// 5000 plots samples 4800 to 5000 on the left and 1000 to 1200 on the right, at one pixel
        /// per sample. It reads Loops[0], so the smpl chunk must hold at least one loop.
        /// </summary>
        private void RenderMonoLoop(Graphics g, RectangleF visBounds)
        {
            int space = (int) visBounds.Width/2;

            if (m_Data.NumSamples <= 0)
            {
                return;
            }
            int last = m_Data.NumSamples - 1;

            // Clamping keeps every index inside the data: an end of 150 minus 200 gives 0, and a
            // start near the end caps at last.
            int start = ClampSample((long) m_smpl.SamplerData.Loops[0].start, last);
            int start1 = ClampSample((long) m_smpl.SamplerData.Loops[0].start + space, last);
            int end = ClampSample((long) m_smpl.SamplerData.Loops[0].end - space, last);
            int end1 = ClampSample((long) m_smpl.SamplerData.Loops[0].end, last);

            // xFactor is only used to scale x pixel position coord., the width of our sample render
            // will always be size of visBounds.Width - 2 less than a pixel or two, so may vary in terms
            // of amplitude rather than width
            var xFactor = 1.0f;

            var brush = new SolidBrush(Color.FromArgb(240, 240, 255));

            g.FillRectangle(brush, 0, 0, visBounds.Width, visBounds.Height);

            var path = new GraphicsPath();
            var py = 0;
            var px = 0;

            for (var x = end; x <= end1; x++)
            {
                int y = m_Data[x];
                // Adding 32768 maps -32768..32767 onto 0..65535, so a sample of 0 lands at
                // 32768/65536 = half the height; positive samples sit lower because screen y grows
                // downward.
                y += 32768;
                var py2 = (int) ((y/65536.0f)*visBounds.Height);
                int px2 = x;
                px2 = (int) ((px2 - end)*xFactor) + (int) (visBounds.Left);

                // The first point has no previous point, so it only sets px and py.
                if (x - end >= 1)
                {
                    path.AddLine(px, py, px2, py2);
                }
                px = px2;
                py = py2;
            }

            // This loop also skips a line for its first point, so no segment joins the end of the
            // left trace to the start of the right trace.
            for (var x = start; x <= start1; x++)
            {
                int y = m_Data[x];
                y += 32768;
                var py2 = (int) ((y/65536.0f)*visBounds.Height);
                int px2 = x;
                px2 = (int) ((px2 - start)*xFactor);
                // Shifting by half the width starts the loop-start samples at the centre line.
                px2 += (int) (visBounds.Width/2);

                if (x - start >= 1)
                {
                    path.AddLine(px, py, px2, py2);
                }
                px = px2;
                py = py2;
            }

            var pen = new Pen(Color.LightGray, 1.1f);
            pen.DashStyle = DashStyle.Dash;
            g.DrawLine(pen, visBounds.Width/2, 0, visBounds.Width/2, visBounds.Height);
            g.DrawLine(pen, 0, visBounds.Height/2, visBounds.Width, visBounds.Height/2);

            g.DrawPath(Pens.DarkBlue, path);
            // space*2 is the total sample count across both halves.
            g.DrawString("Loop point (showing " + space*2 + " samples)", new Font("Tahoma", 8), Brushes.Gray, 5,
                         visBounds.Height - 20);
        }


        /// <summary>
        /// The arithmetic is done in long, so adding space to or subtracting it from an int loop
        /// point cannot overflow before the clamp; with last 999, -150 gives 0 and 1200 gives 999.
        /// </summary>
        private static int ClampSample(long value, int last)
        {
            return (int) Math.Max(0L, Math.Min(value, (long) last));
        }

        /// <summary>
        /// Plots every tenth sample from m_xoffset onward as one polyline, then overlays the centre
        /// line, the cursor, the loop markers and a status line. Before filling, the background is
        /// painted only as wide as the remaining data reaches at the current scale.
        /// </summary>
        private void RenderMonoWave(Graphics g, RectangleF visBounds)
        {
            var py = 0;
            var px = 0;

            var path = new GraphicsPath();
            var pen = Pens.DarkBlue;

            var brush = new SolidBrush(Color.FromArgb(240, 240, 255));
            g.FillRectangle(brush, 0, 0, (int) ((m_Data.NumSamples - m_xoffset)*m_xscale), visBounds.Height);

            // Plot the samples
            for (var x = m_xoffset; x < m_Data.NumSamples; x+= 10)
            {
                int y = m_Data[x];
                y += 32768;
                var py2 = (int) (y/65536.0f*visBounds.Height);
                var px2 = x;
                // Sample x lands at (x - m_xoffset) * m_xscale; with offset 1000 and scale 0.02,
                // sample 6000 lands at pixel 100.
                px2 = (int) ((px2 - m_xoffset)*m_xscale);
                // Vertical zoom multiplies the pixel distance from the top edge, so the trace
                // stretches downward from y 0.
                py2 = (int) (py2*m_yscale);

                if (x >= 1)
                {
                    path.AddLine(px, py, px2, py2);
                }

                if (m_yzoom > 20.0f && m_xzoom > 20.0f)
                {
                }

                px = px2;
                py = py2;
            }
            g.DrawPath(pen, path);

            // Draw centre line
            g.DrawLine(pen, 0, visBounds.Height/2, visBounds.Width, visBounds.Height/2);

            // Draw cusor at cursor xPos
            g.DrawLine(Pens.Black, (m_cursor - m_xoffset)*m_xscale, 0, (m_cursor - m_xoffset)*m_xscale, visBounds.Height);

            // Draw last line
            g.DrawLine(pen, px, 0, px, visBounds.Height);

            // Draw loop markers
            for (var i = 0; i < m_smpl.SamplerData.sampleLoops; i++)
            {
                // sampleLoops was capped to the Loops length in Smpl.ReadChunk, so this index
                // stays in bounds.
                g.DrawLine(Pens.OrangeRed, (m_smpl.SamplerData.Loops[i].start - m_xoffset)*m_xscale, 0,
                           (m_smpl.SamplerData.Loops[i].start - m_xoffset)*m_xscale, visBounds.Height);

                g.DrawLine(Pens.OrangeRed, (m_smpl.SamplerData.Loops[i].end - m_xoffset)*m_xscale, 0,
                           (m_smpl.SamplerData.Loops[i].end - m_xoffset)*m_xscale, visBounds.Height);
            }
            // Two ZoomIn calls give 1.21, shown as 121%.
            var shownPercent = (int) (m_xzoom*100.0f);
            g.DrawString(shownPercent + "%", new Font("Tahoma", 8), new SolidBrush(Color.Gray), 5,
                         visBounds.Height - 20);
            // This shows, for example, "44100Hz 16bit mono".
            g.DrawString(m_Fmt.ToString(), new Font("Tahoma", 8), new SolidBrush(Color.Gray), 50, visBounds.Height - 20);
        }

        public void ZoomIn()
        {
            // Zoom is multiplicative, so ZoomIn followed by ZoomOut leaves 1.1 * 0.9 = 0.99, not
            // 1; either takes effect on the next paint.
            m_xzoom *= 1.1f;
        }


        public void ZoomOut()
        {
            m_xzoom *= 0.9f;
        }


        public void UpdateCursor(int numBytes)
        {
            // Converts a byte offset into a frame index: at 16 bits stereo, a frame is 4 bytes, so
            // 8000 bytes gives 2000. Before Read both fmt fields are zero, and the integer
            // division throws.
            m_cursor = numBytes/(m_Fmt.BitsPerSample/8*m_Fmt.Channels);
        }

        public void SetXOffset(int xoffset)
        {
            // The offset is a sample index, not pixels.
            m_xoffset = xoffset;
        }

        public Fmt GetFmt()
        {
            return m_Fmt;
        }

        public Riff GetRiff()
        {
            return m_Riff;
        }

        public Data GetData()
        {
            return m_Data;
        }

        public Smpl GetSmpl()
        {
            return m_smpl;
        }

        public string GetFilepath()
        {
            return m_Filepath;
        }

        public bool IsLooping()
        {
            // This uses the loop count after ReadChunk has capped it to the records actually
            // present.
            return GetSmpl().SamplerData.sampleLoops >= 1;
        }

        #region Nested type: Data

        /// <summary>
        /// Holds the data chunk as little-endian 16-bit samples.
        /// </summary>
        public class Data
        {
            private short[] m_Data;
            private uint m_DataSize;
            private int m_NumSamples;

            public uint DataSize
            {
                get { return m_DataSize; }
            }

            public short this[int pos]
            {
                get { return m_Data[pos]; }
            }

            public int NumSamples
            {
                get { return m_NumSamples; }
            }

            public void ReadChunk(uint chunkSize, FileStream inFS)
            {
                // The reader is left undisposed, because disposing a BinaryReader closes the
                // underlying stream, which WaveReader.Read still reads.
                var br = new BinaryReader(inFS);

                m_DataSize = chunkSize;
                m_Data = new short[m_DataSize];
                // Two bytes per sample: a 1001-byte chunk gives 500 samples, and the odd byte
                // and its pad byte are skipped.
                m_NumSamples = (int) (m_DataSize/2);

                for (var a = 0; a < m_NumSamples; a++)
                {
                    m_Data[a] = br.ReadInt16();
                }
                // This seek leaves the shared stream at the next chunk header; for an even size it
                // moves 0 bytes.
                inFS.Seek(m_DataSize - m_NumSamples*2 + (m_DataSize & 1), SeekOrigin.Current);
            }

            public short[] GetBuffer()
            {
                // This returns the internal array itself. Its length is DataSize, and only the
                // first NumSamples entries hold samples.
                return m_Data;
            }
        }

        #endregion

        #region Nested type: Fmt

        public class Fmt
        {
            private uint m_AverageBytesPerSec;
            private ushort m_BitsPerSample;
            private ushort m_BlockAlign;
            private ushort m_Channels;
            private uint m_FmtSize;
            private ushort m_FmtTag;
            private uint m_SamplesPerSec;

            public uint FmtSize
            {
                get { return m_FmtSize; }
            }

            public ushort FmtTag
            {
                get { return m_FmtTag; }
            }

            public ushort Channels
            {
                get { return m_Channels; }
            }

            public uint SamplesPerSec
            {
                get { return m_SamplesPerSec; }
            }

            public uint AverageBytesPerSec
            {
                get { return m_AverageBytesPerSec; }
            }

            public ushort BlockAlign
            {
                get { return m_BlockAlign; }
            }

            public ushort BitsPerSample
            {
                get { return m_BitsPerSample; }
            }

            public void ReadChunk(uint chunkSize, FileStream inFS)
            {
                // Disposing this reader would close the shared stream, so it is left open.
                var br = new BinaryReader(inFS);

                // The header has already been read, so subtracting 8 gives the chunk's start.
                var startPos = inFS.Position - 8;
                m_FmtSize = chunkSize;
                m_FmtTag = br.ReadUInt16();
                m_Channels = br.ReadUInt16();
                m_SamplesPerSec = br.ReadUInt32();
                m_AverageBytesPerSec = br.ReadUInt32();
                m_BlockAlign = br.ReadUInt16();
                // These 16 bytes are the fixed fields; an 18-byte chunk then has 2 extra bytes,
                // which the seek below passes over.
                m_BitsPerSample = br.ReadUInt16();

                // skip any extra format bytes to the end of the chunk
                inFS.Seek(m_FmtSize + startPos + 8, SeekOrigin.Begin);
            }

            /// <summary>
            /// For 48000 Hz, 24-bit, 6-channel data this gives "48000Hz 24bit 6 channels".
            /// </summary>
            public override string ToString()
            {
                var status = m_SamplesPerSec + "Hz " + m_BitsPerSample + "bit ";

                if (m_Channels == 1)
                {
                    status += "mono";
                }
                else if (m_Channels == 2)
                {
                    status += "stereo";
                }
                else
                {
                    status += m_Channels + " channels";
                }
                return status;
            }
        }

        #endregion

        #region Nested type: Riff

        public class Riff
        {
            private readonly byte[] m_RiffFormat;
            private uint m_RiffSize;

            public Riff()
            {
                m_RiffFormat = new byte[4];
            }

            public uint RiffSize
            {
                get { return m_RiffSize; }
            }

            public byte[] RiffFormat
            {
                get { return m_RiffFormat; }
            }

            public void ReadChunk(uint chunkSize, FileStream inFS)
            {
                // WaveReader.Read always passes 4 here, so RiffSize holds 4 rather than the
                // header's size field.
                m_RiffSize = chunkSize;
                inFS.Read(m_RiffFormat, 0, 4);
            }

            public void WriteChunk(FileStream fs)
            {
                // Only the 4 form-type bytes are written, with no ID or size.
                fs.Write(m_RiffFormat, 0, 4); //Riffytype eg wave/avi etc.
            }
        }

        #endregion

        #region Nested type: Smpl

        public class Smpl
        {
            private byte[] buf;
            private uint m_chunkSize;
            private autSamplerHeader m_header; 

            public autSamplerHeader SamplerData
            {
                get { return m_header; }
            }
   
            /// <summary>
            /// Fields are written in the same order ReadChunk reads them, a 36-byte header and then
            /// 24 bytes per loop, with no chunk ID or size. The writer is left undisposed so the
            /// stream stays open.
            /// </summary>
            public void WriteChunk(FileStream fs)
            {
                var bw = new BinaryWriter(fs);
   
                bw.Write(m_header.manufacturer);
                bw.Write(m_header.product);
                bw.Write(m_header.samplePeriod);
                bw.Write(m_header.MIDIUnityNote);
                bw.Write(m_header.MIDIPitchFraction);
                bw.Write(m_header.SMPTEFormat);
                bw.Write(m_header.SMPTEOffset);
                bw.Write(m_header.sampleLoops);
                bw.Write(m_header.samplerData);

                for (var i = 0; i < m_header.Loops.Length; i++)
                {
                    bw.Write(m_header.Loops[i].identifier);
                    bw.Write(m_header.Loops[i].type);
                    bw.Write(m_header.Loops[i].start);
                    bw.Write(m_header.Loops[i].end);
                    bw.Write(m_header.Loops[i].fraction);
                    bw.Write(m_header.Loops[i].playCount);
                }
            }

            /// <summary>
            /// The whole body is copied into a buffer and parsed from memory, so parsing cannot
            /// consume bytes of the following chunk; WaveReader.Read skips any pad byte afterward.
            /// </summary>
            public void ReadChunk(uint chunkSize, FileStream fs)
            {
                buf = new byte[chunkSize];            
                fs.Read(buf, 0, (int)chunkSize);
                m_chunkSize = chunkSize;

                BinaryReader reader = new BinaryReader(new MemoryStream(buf));
   
                m_header.manufacturer   = reader.ReadInt32();
                m_header.product        = reader.ReadInt32();
                m_header.samplePeriod   = reader.ReadInt32();
                m_header.MIDIUnityNote  = reader.ReadInt32();
                m_header.MIDIPitchFraction = reader.ReadInt32();
                m_header.SMPTEFormat    = reader.ReadInt32();
                m_header.SMPTEOffset    = reader.ReadInt32();
                m_header.sampleLoops    = reader.ReadInt32();
                m_header.samplerData     = reader.ReadInt32();

                // each loop record takes 24 bytes after the 36 byte header
                var maxLoops = Math.Max(0, (buf.Length - 36) / 24);
                // A 60-byte chunk that claims 3 loops holds only (60 - 36) / 24 = 1 record, so the
                // count becomes 1, and a negative count becomes 0. The stored count is
                // overwritten, so WriteChunk writes the capped value.
                m_header.sampleLoops = Math.Max(0, Math.Min(m_header.sampleLoops, maxLoops));
                
                m_header.Loops = new autSampleLoop[m_header.sampleLoops];
                for (var i = 0; i < m_header.Loops.Length; i++)
                {
                    m_header.Loops[i].identifier = reader.ReadInt32();
                    m_header.Loops[i].type = reader.ReadInt32();
                    m_header.Loops[i].start = reader.ReadInt32();
                    m_header.Loops[i].end = reader.ReadInt32();
                    m_header.Loops[i].fraction = reader.ReadInt32();
                    m_header.Loops[i].playCount = reader.ReadInt32();
                }
            }

            /// <summary>
            /// The file order of these fields is identifier, type, start, end, fraction, playCount;
            /// ReadChunk and WriteChunk name them explicitly, so the declaration order does not
            /// matter.
            /// </summary>
            public struct autSampleLoop
            {
                public int end;
                public int fraction;
                public int identifier;
                public int playCount;
                public int start;
                public int type;
            }

            /// <summary>
            /// SamplerData returns this struct by value, so callers get copies of the int fields
            /// but share the same Loops array.
            /// </summary>
            public struct autSamplerHeader
            {
                public autSampleLoop[] Loops;
                public int MIDIPitchFraction;
                public int MIDIUnityNote;
                public int SMPTEFormat;
                public int SMPTEOffset;
                public int manufacturer;
                public int product;
                public int sampleLoops;
                public int samplePeriod;
                public int samplerData;
            }
        }

        #endregion

        #region Nested type: iXML

        public class iXML
        {
            private byte[] m_buf;
            private uint m_chunkSize;
            private XmlDocument m_xmlDoc;

            public iXML()
            {
                m_chunkSize = 0;
                m_xmlDoc = null;
            }

            /// <summary>
            /// The body is read whole and parsed at once, so a malformed document throws from
            /// LoadXml and the exception leaves WaveReader.Read.
            /// </summary>
            public void ReadChunk(uint chunkSize, FileStream fs)
            {
                m_chunkSize = chunkSize;
                m_buf = new byte[chunkSize];
                fs.Read(m_buf, 0, (int) chunkSize);
                LoadXml();
            }

            private void LoadXml()
            {
                m_xmlDoc = new XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // while loading.
                m_xmlDoc.XmlResolver = null;
                // ASCII decoding turns every byte above 0x7F into '?'.
                var xml = Encoding.ASCII.GetString(m_buf);
                m_xmlDoc.LoadXml(xml);
            }
        }

        #endregion
    }
}
