/*
 * Checks the wave encoder's three compression types on sine tones run through the same chain as a
 * build: PeakNormalise, then PeakEnvelope, then WaveEncode. PCM must keep the normalised samples
 * bit for bit. ADPCM is decoded here nibble by nibble and compared with the source. MP3 output
 * must start on a frame sync and have a seek table that covers every byte.
 */
using System;
using System.Linq;
using Solvitra.Audio.Data;
using Solvitra.Audio.Pipeline;
using Xunit;

namespace Tests.Builder
{
    public class EncoderTests
    {
        private static Package Encode(string compression, int rate, int samples)
        {
            // The tone has amplitude 0.5 at 440 Hz; the compression is set as a property on the
            // wave file before the stages run.
            Package package = PipelineStageTests.WavePackage(0.5, rate, samples, 440);
            package.Files[0].Properties.SetValue(WaveEncode.COMPRESSION_TYPE, compression);
            return new WaveEncode().Process(new PeakEnvelope().Process(new PeakNormalise().Process(package)));
        }

        private static byte[] Data(Package package)
        {
            // Single throws if the package has no "Data" file or more than one, so these helpers
            // also check that exactly one exists.
            return ((PackageGenericObject)package.Files.Single(f => f.ObjectType == "Data").Object).Data;
        }

        private static PackageWaveFormatObject Format(Package package)
        {
            return (PackageWaveFormatObject)package.Files.Single(f => f.ObjectType == "Format").Object;
        }

        [Fact]
        public void PcmKeepsTheSamples()
        {
            Package pcm = Encode("PCM", 32000, 3000);
            short[] pcmData = new short[3000];
            // 3000 samples are 6000 bytes of 16-bit data; they are compared with the normalised
            // wave's game-mapped interleaved shorts.
            Buffer.BlockCopy(Data(pcm), 0, pcmData, 0, 6000);
            Assert.Equal(PipelineStageTests.Wave(pcm).GetGameChannelMappedInterleavedShortData(true), pcmData);
            Assert.Equal(PackageWaveFormatObject.FormatType.PCM, Format(pcm).Format);
        }

        [Fact]
        public void AdpcmDecodesBackCloseToTheSource()
        {
            Package adpcm = Encode("ADPCM", 32000, 4000);
            short[] source = PipelineStageTests.Wave(adpcm).GetGameChannelMappedInterleavedShortData(true);
            byte[] data = Data(adpcm);
            // Four bits per sample: 4000 samples pack into 2000 bytes.
            Assert.Equal(2000, data.Length);

            int[] steps = { 7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767 };
            int[] indexStep = { -1, -1, -1, -1, 2, 4, 6, 8 };
            // Decoding starts from predictor 0 and index 0 and carries both across all samples.
            int predictor = 0, index = 0;
            double error = 0;
            for (int i = 0; i < 4000; i++)
            {
                // Even samples take the low nibble of their byte, odd samples the high nibble.
                int nibble = (data[i / 2] >> ((i & 1) * 4)) & 15;
                // Example: at index 0 the step is 7, so nibble 5 gives delta 0 + 7 + 1 = 8 added
                // to the predictor, and the index moves up by 4.
                int step = steps[index], delta = step >> 3;
                if ((nibble & 4) != 0) delta += step;
                if ((nibble & 2) != 0) delta += step >> 1;
                if ((nibble & 1) != 0) delta += step >> 2;
                // Bit 8 of the nibble makes the delta negative. The predictor is clamped to the
                // 16-bit range, and the index to the table's 0 to 88.
                predictor = Math.Max(-32768, Math.Min(32767, predictor + ((nibble & 8) != 0 ? -delta : delta)));
                index = Math.Max(0, Math.Min(88, index + indexStep[nibble & 7]));
                // The first 200 samples are skipped while the step size is still adapting up from
                // its smallest value.
                if (i >= 200)
                    error = Math.Max(error, Math.Abs(predictor - source[i]));
            }
            Assert.InRange(error, 0, 1500);
        }

        [Fact]
        public void Mp3FramesAndSeekTableAgree()
        {
            Package mp3 = Encode("MP3", 32000, 32000);
            byte[] data = Data(mp3);
            uint[] seek = ((PackageSeekTableObject)mp3.Files.Single(f => f.ObjectType == "Seek").Object).Entries;

            Assert.Equal(0xFF, data[0]);
            // 0xFF followed by three set high bits is the MPEG frame sync at the start of the
            // data.
            Assert.Equal(0xE0, data[1] & 0xE0);
            // The entries are summed as long because uint has no Sum overload; their total must be
            // exactly the data length.
            Assert.Equal(data.Length, seek.Sum(e => (long)e));
            Assert.Equal(PackageWaveFormatObject.FormatType.MP3, Format(mp3).Format);
        }

        [Fact]
        public void LoopedMp3FramesAndSeekTableAgree()
        {
            float[] tone = Enumerable.Range(0, 32000).Select(i => (float)(0.5 * Math.Sin(2 * Math.PI * 440 * i / 32000))).ToArray();
            // A whole-sound loop (mono), and a loop from the middle (stereo, whose frames hold both channels).
            foreach (var wave in new[] { new WaveSample(32000, new[] { tone }, 0, 31999), new WaveSample(32000, new[] { tone, tone }, 12000, 31999) })
            {
                var package = new Package();
                package.Files.Add(new PackageFile { ObjectName = "LOOP", ObjectType = "wav", Object = new PackageWaveObject(wave) });
                package.Files[0].Properties.SetValue(WaveEncode.COMPRESSION_TYPE, "MP3");
                // Same stage order as Encode, applied to a package holding a looped wave.
                Package mp3 = new WaveEncode().Process(new PeakEnvelope().Process(new PeakNormalise().Process(package)));
                uint[] seek = ((PackageSeekTableObject)mp3.Files.Single(f => f.ObjectType == "Seek").Object).Entries;

                Assert.Equal(Data(mp3).Length, seek.Sum(e => (long)e));
                Assert.Equal(0xFF, Data(mp3)[0]);
            }
        }
    }
}
