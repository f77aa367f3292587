/*
 * Drives the audio build stages on in-memory packages and checks what each stage leaves in the
 * wave data and in the file properties. WavePackage makes a one-file package holding a mono sine,
 * and Wave digs the first wave sample back out of whatever package a stage returns. Each test
 * builds its input, sets the stage's properties on the file or package, calls Process and inspects
 * the result. The bank test runs PeakNormalise, PeakEnvelope and WaveEncode on each wave before
 * BankBuilder packs both of them, then reads the saved container back with Container.Deserialise.
 */
using System;
using System.IO;
using System.Linq;
using Solvitra.Audio.Data;
using Solvitra.Audio.Pipeline;
using Xunit;

namespace Tests.Builder
{
    public class PipelineStageTests
    {
        /// <summary>
        /// Sample i is amplitude·sin(2π·frequency·i/rate), so 0.25 at 48000 Hz over 48000 samples
        /// is one second of tone peaking at 0.25. The WaveSample gets a loop start of -1 and ends
        /// on the last sample, which the one-shot tests below rely on.
        /// </summary>
        internal static Package WavePackage(double amplitude, int rate, int samples, double frequency = 997)
        {
            float[] data = Enumerable.Range(0, samples).Select(i => (float)(amplitude * Math.Sin(2 * Math.PI * frequency * i / rate))).ToArray();
            var file = new PackageFile { ObjectName = "TONE", ObjectType = "wav", Object = new PackageWaveObject(new WaveSample((uint)rate, new[] { data }, -1, samples - 1)) };
            var package = new Package();
            package.Files.Add(file);
            return package;
        }

        /// <summary>
        /// Takes the first file whose object is a wave, skipping any other files; First throws if
        /// the package holds no wave at all.
        /// </summary>
        internal static WaveSample Wave(Package package)
        {
            return ((PackageWaveObject)package.Files.First(f => f.Object is PackageWaveObject).Object).SampleData;
        }

        [Fact]
        public void PeakNormaliseMeasuresLoudnessAndSetsThePeak()
        {
            Package package = new PeakNormalise().Process(WavePackage(0.25, 48000, 48000));
            PackageFile file = package.Files[0];

            // A 997 Hz sine at 0.25 reads 20log10(0.25) - 3.01 LUFS before it is normalised to -2 dBFS.
            Assert.InRange(file.Properties.GetValue(PeakNormalise.INTEGRATED_LOUDNESS, 0.0), -15.2, -14.9);
            // The peak target is 10^(-2/20) ≈ 0.794, and the loudest sample's magnitude is
            // compared to three decimals.
            Assert.Equal(Math.Pow(10, -2 / 20.0), Wave(package).ChannelData[0].Max(s => Math.Abs(s)), 3);
            // The headroom is the gain applied, in dB: 20·log10(0.794/0.25) = -2 + 12.04 ≈ 10.04.
            Assert.Equal(20 * Math.Log10(Math.Pow(10, -2 / 20.0) / 0.25), file.Properties.GetValue(PeakNormalise.HEADROOM, 0.0), 2);
        }

        [Fact]
        public void PeakNormaliseMarksTheSilentRegion()
        {
            // One second at 48 kHz with two zeroed runs: samples 4000 to 7999 (about 0.083 s) and
            // 16000 to 31999 (0.333 s). Everything else is a 0.5 sine.
            Func<float[]> data = () => Enumerable.Range(0, 48000).Select(i => i >= 16000 && i < 32000 || i >= 4000 && i < 8000 ? 0f : (float)(0.5 * Math.Sin(2 * Math.PI * 997 * i / 48000))).ToArray();
            // Runs once mono and once stereo; data() is called for each channel, so every channel
            // gets its own array.
            foreach (float[][] channels in new[] { new[] { data() }, new[] { data(), data() } })
            {
                var file = new PackageFile { ObjectName = "TONE", ObjectType = "wav", Object = new PackageWaveObject(new WaveSample(48000, channels, -1, 47999)) };
                file.Properties.SetValue(PeakNormalise.ADD_SILENCE_MARKERS, true);
                var package = new Package();
                package.Files.Add(file);

                // Float samples are compared on the 16-bit scale: only the 16000 silent samples form a region (the
                // 4000 are under 0.15 s), once a channel, at their interleaved offset and in seconds of one channel.
                Wavelib.bwMarker[] markers = Wave(new PeakNormalise().Process(package)).Markers.ToArray();
                // Expected positions are {16000} for mono and {32000, 32001} for stereo, one
                // marker per channel.
                Assert.Equal(Enumerable.Range(0, channels.Length).Select(c => (uint)(16000 * channels.Length + c)), markers.Select(m => m.Position));
                // 16000 / 48000 = 0.333 s, hence the prefix of every marker name.
                Assert.All(markers, marker => Assert.StartsWith("SILENCE:0.33", marker.Name));
            }
        }

        [Fact]
        public void ResampleHalvesTheRateKeepingThePitch()
        {
            // 4800 samples at 48 kHz is 0.1 s of a 1000 Hz tone. An alignment of 0 adds no
            // padding, so halving the rate should give exactly 2400 samples.
            Package package = WavePackage(0.5, 48000, 4800, 1000);
            package.Files[0].Properties.SetValue(Resample.TARGETED_SAMPLERATE, 24000.0);
            package.Files[0].Properties.SetValue(Resample.LOOP_ALIGNMENT, 0.0);
            WaveSample resampled = Wave(new Resample().Process(package));

            Assert.Equal(24000u, resampled.SampleRate);
            Assert.Equal(2400, resampled.NumSamples);
            // 1000 Hz over 0.1 s still crosses zero upward about 100 times.
            int upward = Enumerable.Range(1, 2399).Count(i => resampled.ChannelData[0][i - 1] < 0 && resampled.ChannelData[0][i] >= 0);
            Assert.InRange(upward, 98, 101);
        }

        [Fact]
        public void ResamplePadsOneShotsToTheAlignment()
        {
            // 1000 samples at an unchanged 32000 Hz are padded up to the next multiple of 256,
            // which is 4 × 256 = 1024.
            Package package = WavePackage(0.5, 32000, 1000);
            package.Files[0].Properties.SetValue(Resample.TARGETED_SAMPLERATE, 32000.0);
            package.Files[0].Properties.SetValue(Resample.LOOP_ALIGNMENT, 256.0);
            Assert.Equal(1024, Wave(new Resample().Process(package)).NumSamples);
        }

        [Fact]
        public void ResampleMovesLoopPointsAndMarkersWithTheData()
        {
            // Without alignment the loop points are scaled by the rate.
            float[] tone = Enumerable.Range(0, 4800).Select(i => (float)(0.5 * Math.Sin(2 * Math.PI * 1000 * i / 48000))).ToArray();
            var looped = new Package();
            looped.Files.Add(new PackageFile { ObjectName = "LOOP", ObjectType = "wav", Object = new PackageWaveObject(new WaveSample(48000, new[] { tone }, 1000, 3999)) });
            looped.Files[0].Properties.SetValue(Resample.TARGETED_SAMPLERATE, 24000.0);
            // The loop runs from 1000 to 3999 at 48 kHz; at 24 kHz its points become 500 and 2000.
            WaveSample halved = Wave(new Resample().Process(looped));
            Assert.Equal(500, halved.LoopStart);
            Assert.Equal(2000, halved.LoopEnd);

            // With alignment the leading padding moves the markers with the loop start.
            var aligned = new Package();
            // The loop 100..611 spans 512 samples, two blocks of 256. Padding moves the loop start
            // to 256, which means 156 samples go in front, so the marker at 300 lands at 456.
            var sample = new WaveSample(32000, new[] { tone.Take(1000).ToArray() }, 100, 611);
            sample.Markers.Add(new Wavelib.bwMarker("HIT", 300));
            aligned.Files.Add(new PackageFile { ObjectName = "ALIGNED", ObjectType = "wav", Object = new PackageWaveObject(sample) });
            aligned.Files[0].Properties.SetValue(Resample.TARGETED_SAMPLERATE, 32000.0);
            aligned.Files[0].Properties.SetValue(Resample.LOOP_ALIGNMENT, 256.0);
            WaveSample padded = Wave(new Resample().Process(aligned));
            Assert.Equal(256, padded.LoopStart);
            Assert.Equal(456u, padded.Markers.Single().Position);
        }

        [Fact]
        public void BankBuilderLaysOutTheContainer()
        {
            // Each wave runs through PeakNormalise, then PeakEnvelope, then WaveEncode as PCM (the
            // innermost call first), and every file each chain returns is added to the bank
            // package.
            Package bank = new Package();
            foreach (string name in new[] { "A", "B" })
            {
                Package wave = WavePackage(0.5, 32000, 2000);
                wave.Files[0].ObjectName = name;
                wave.Files[0].Properties.SetValue(WaveEncode.COMPRESSION_TYPE, "PCM");
                wave = new WaveEncode().Process(new PeakEnvelope().Process(new PeakNormalise().Process(wave)));
                foreach (PackageFile file in wave.Files)
                    bank.Files.Add(file);
            }
            bank.Properties.SetValue(BankBuilder.BANK_NAME, "BANK");
            bank.Properties.SetValue(BankBuilder.BANK_PLATFORM, "PC");
            bank.Properties.SetValue(BankBuilder.BANK_ENCRYPTIONKEY, "");
            bank.Properties.SetValue(BankBuilder.BANK_PACKING_TYPE, "WaveLoaded");

            // The container is the last file BankBuilder returns, named after BANK_NAME.
            PackageFile awc = new BankBuilder().Process(bank).Files.Last();
            Assert.Equal("BANK.awc", awc.FileName);
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                awc.SaveObject(stream, false);
                bytes = stream.ToArray();
            }
            // The saved container starts with the four ASCII bytes ADAT.
            Assert.Equal("ADAT", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));

            Container read = Container.Deserialise(new MemoryStream(bytes));
            Assert.IsType<ContainerWaveLoaded>(read);
            // The objects keep the order A, B and are identified by the hash of their names.
            Assert.Equal(new[] { new rage.ToolLib.Hash { Value = "A" }.Key, new rage.ToolLib.Hash { Value = "B" }.Key }, read.Objects.Select(o => o.NameHash.Value));
            Chunk data = read.Objects[1].FindChunk("Data");
            // The second object's data starts on a 2048-byte boundary within the container.
            Assert.Equal(0, data.SerialisedAtOffset % 2048);
            // 2000 mono PCM samples at two bytes each make 4000 bytes.
            Assert.Equal(4000, data.Data.Length);
            Assert.NotNull(read.Objects[0].FindChunk("Format"));
            Assert.NotNull(read.Objects[0].FindChunk("Peak"));
        }
    }
}
