/*
 * Round-trips a 16-bit stereo wave through bwWaveFile: builds it from float channels with a loop,
 * markers and an extra chunk, saves and rereads it, then strips the chunk and markers and checks
 * the sample data is unchanged.
 */
using System;
using System.IO;
using System.Linq;
using Wavelib;
using Xunit;

namespace Tests.Base
{
    public class WaveFileTests
    {
        [Fact]
        public void WaveIsWrittenAndReadWithMarkersLoopAndChunks()
        {
            using (var files = new TestFiles())
            {
                var markers = new bwMarkerList { new bwMarker("START", 1), new bwMarker("odd", 3) };
                var channels = new[] { new[] { 0f, 0.5f, -1f, 2f }, new[] { 1f, -0.5f, 0f, 0f } };
                // The loop runs from sample 1 to sample 3.
                bwWaveFile wave = bwWaveFile.Create16BitFromChannelData(channels, 22050, 1, 3, markers);
                wave.FileName = Path.Combine(files.Dir, "a.wav");
                wave.AddRaveChunk(new bwRaveChunk("XARB", new byte[] { 1, 2, 3 }));
                wave.Save();

                var read = new bwWaveFile(wave.FileName, false);
                Assert.Equal(2, read.Format.NumChannels);
                Assert.Equal(22050u, read.Format.SampleRate);
                Assert.Equal(16, read.Format.SignificantBitsPerSample);
                Assert.Equal(4u, read.Data.NumSamples);
                short[] samples = Enumerable.Range(0, 8).Select(i => BitConverter.ToInt16(read.Data.RawData, i * 2)).ToArray();
                // Interleaved left then right per frame; 0.5 gives 16384 (rounded from 16383.5), 2
                // is clamped to 32767 and -1 gives -32767.
                Assert.Equal(new short[] { 0, 32767, 16384, -16384, -32767, 0, 32767, 0 }, samples);
                // Marker names keep their given case and order.
                Assert.Equal(new[] { "START:1", "odd:3" }, read.Markers.Select(m => m.Name + ":" + m.Position));
                Assert.Equal(1, read.Sample.LoopStart);
                Assert.Equal(3, read.Sample.LoopEnd);
                Assert.Equal(new byte[] { 1, 2, 3 }, ((bwRaveChunk)read.GetChunk("XARB")).Bytes);

                read.RemoveRaveChunks();
                read.Markers = new bwMarkerList();
                read.Save();
                // Opened with true, the file reads but refuses to save, as the last assertion
                // shows.
                var stripped = new bwWaveFile(wave.FileName, true);
                Assert.Null(stripped.GetChunk("XARB"));
                Assert.Empty(stripped.Markers);
                Assert.Equal(read.Data.RawData, stripped.Data.RawData);
                Assert.Throws<InvalidOperationException>(() => stripped.Save());
            }
        }
    }
}
