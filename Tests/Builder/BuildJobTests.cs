/*
 * Runs the audio asset builder end to end against a depot kept in a temporary directory, and
 * checks how pack, bank and wave tags turn into build settings. MakeDepot writes project settings
 * for one PC platform, an empty wave-slot list, a pack list, and pending waves that add wave A.WAV
 * to bank B of pack P, plus the 16-bit source wave itself. Main calls the builder's program entry
 * point with command-line arguments, as a process launch would. Outputs are read back from the
 * workspace and from the changelist the asset manager reports, so both the files and their
 * registration in the changelist are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using rage;
using rage.ToolLib.Encryption;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.Audio.AudioAssetBuilder;
using Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor;
using Solvitra.Audio.Pipeline;
using Tests.Base;
using Wavelib;
using Xunit;

namespace Tests.Builder
{
    public class BuildJobTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs this class for each test and calls Dispose after it, so each test gets
        /// its own TestFiles directory.
        /// </summary>
        private readonly TestFiles files = new TestFiles();
        private readonly string server;
        private readonly string workspace;

        public BuildJobTests()
        {
            // The depot root, passed both to the asset manager and to -ASSETSERVER; workspace is
            // the local root where the built files appear.
            server = Path.Combine(files.Dir, "depot");
            workspace = Path.Combine(files.Dir, "ws");
            Directory.CreateDirectory(workspace);
        }

        public void Dispose()
        {
            files.Dispose();
        }

        private void Write(string path, string text)
        {
            // Files are always written under the depot's audio folder, and any missing folders are
            // created first.
            string full = Path.Combine(server, "audio", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
        }

        private void MakeDepot(string encryptionKey = "secret")
        {
            // encryptionKey is spliced into the platform's EncryptionKey attribute, so an empty
            // argument writes an empty attribute.
            Write("ProjectSettings.xml", "<ProjectSettings><WaveInputPath>//depot/audio/Waves/</WaveInputPath><WaveSlotSettings>//depot/audio/Slots.xml</WaveSlotSettings>" +
                "<Platforms><Platform PlatformTag='PC' BuildOutput='//depot/audio/out/' BuildInfo='//depot/audio/info/' EncryptionKey='" + encryptionKey + "'/></Platforms></ProjectSettings>");
            Write("Slots.xml", "<WaveSlots/>");
            Write("info/BuiltWaves/BuiltWaves_PACK_LIST.xml", "<PackList><PackFile>P_PACK_FILE.XML</PackFile></PackList>");
            // The pending entry declares a 24000 Hz source of 8000 bytes; the pack's samplerate
            // tag of 16000 is the rate the build is expected to use.
            Write("info/PendingWaves/P.XML", "<PendingWaves><Pack name='P' operation='add'><Tag name='samplerate' value='16000' operation='add'/>" +
                "<Bank name='B' operation='add'><Wave name='A.WAV' operation='add' sourceSize='8000' sourceSampleRate='24000'/></Bank></Pack></PendingWaves>");
            // 4000 float samples at 24000 Hz become 8000 bytes as 16-bit mono, which matches
            // sourceSize.
            float[] tone = Enumerable.Range(0, 4000).Select(i => (float)(0.3 * Math.Sin(i * 0.2))).ToArray();
            bwWaveFile wave = bwWaveFile.Create16BitFromChannelData(new[] { tone }, 24000, -1, -1, new bwMarkerList());
            Directory.CreateDirectory(Path.Combine(server, "audio", "Waves", "P", "B"));
            wave.FileName = Path.Combine(server, "audio", "Waves", "P", "B", "A.WAV");
            wave.Save();
        }

        private int Main(params string[] args)
        {
            // Invokes the entry point of the assembly that holds LocalPipelineProcessor, passing
            // the arguments as its single string[] parameter. The returned object is unboxed, so
            // the entry point must return int.
            return (int)typeof(LocalPipelineProcessor).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private IAssetManager AssetManager()
        {
            // Each call makes a fresh asset manager, opened as user tester on the audio project
            // with workspace as its local root.
            return AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, server, "audio", "tester", "", workspace);
        }

        /// <summary>
        /// The pack's pending waves are merged into its built waves and its bank built,
        /// encrypted with the platform's key (plain when it has none), into the changelist.
        /// </summary>
        [Theory]
        [InlineData("secret")]
        [InlineData("")]
        public void BuildsThePackIntoTheChangelist(string encryptionKey)
        {
            // Each case, with a non-empty key and with an empty one, builds a fresh depot; the
            // build goes into a changelist created beforehand and passed by number to -CHANGE.
            MakeDepot(encryptionKey);
            IChangeList changeList = AssetManager().CreateChangeList("test build");

            Assert.Equal(0, Main("-ASSETSERVER", server, "-ASSETPROJECT", "audio", "-ASSETUSERNAME", "tester", "-PROJECTSETTINGS", Path.Combine(server, "audio", "ProjectSettings.xml"),
                "-PLATFORM", "PC", "-DEPOTROOT", workspace, "-PACK", "P", "-CHANGE", changeList.NumberAsString));

            string awc = Path.Combine(workspace, "audio", "out", "SFX", "P", "B.awc");
            string builtWaves = Path.Combine(workspace, "audio", "info", "BuiltWaves", "P_PACK_FILE.XML");
            // builtName and builtSampleRate show the pending wave merged into the pack file with
            // the pack tag's 16000 Hz, not the source's 24000.
            XElement wave = XDocument.Load(builtWaves).Descendants("Wave").Single();
            Assert.Equal("A.WAV", (string)wave.Attribute("builtName"));
            Assert.Equal("16000", (string)wave.Attribute("builtSampleRate"));
            // The bank's builtSize must equal the length of the awc on disk.
            Assert.Equal(new FileInfo(awc).Length.ToString(), (string)XDocument.Load(builtWaves).Descendants("Bank").Single().Attribute("builtSize"));

            // Both sides are normalised with GetFullPath so that separators and relative parts do
            // not affect Contains.
            var files = AssetManager().GetChangeListFiles(changeList.NumberAsString, false).Select(Path.GetFullPath).ToList();
            Assert.Contains(Path.GetFullPath(awc), files);
            Assert.Contains(Path.GetFullPath(builtWaves), files);

            byte[] bytes = File.ReadAllBytes(awc);
            // Without a key the awc starts with the plain "ADAT" header; with a key it must not.
            Assert.Equal(encryptionKey == "", "ADAT" == System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // Running the same key's Encrypt over the built bytes must give back the header, so
            // the transform undoes itself.
            Assert.Equal("ADAT", System.Text.Encoding.ASCII.GetString(EncrypterFactory.Create(encryptionKey).Encrypt(bytes, false), 0, 4));

            // Once submitted, a pending pack remove marks the pack's banks for delete.
            Assert.True(changeList.Submit());
            // The pending file is rewritten in the workspace as a remove and submitted in its own
            // changelist before the second build runs.
            string pending = Path.Combine(workspace, "audio", "info", "PendingWaves", "P.XML");
            File.WriteAllText(pending, "<PendingWaves><Pack name='P' operation='remove'/></PendingWaves>");
            IChangeList removal = AssetManager().CreateChangeList("remove");
            removal.MarkAssetForAdd(pending);
            Assert.True(removal.Submit());
            removal = AssetManager().CreateChangeList("test remove");
            Assert.Equal(0, Main("-ASSETSERVER", server, "-ASSETPROJECT", "audio", "-ASSETUSERNAME", "tester", "-PROJECTSETTINGS", Path.Combine(server, "audio", "ProjectSettings.xml"),
                "-PLATFORM", "PC", "-DEPOTROOT", workspace, "-PACK", "P", "-CHANGE", removal.NumberAsString));
            // The removed bank's awc is listed in the new changelist and is gone from disk.
            Assert.Contains(Path.GetFullPath(awc), AssetManager().GetChangeListFiles(removal.NumberAsString, false).Select(Path.GetFullPath));
            Assert.False(File.Exists(awc));
        }

        /// <summary>
        /// A missing argument, a stray one or a required one without a value ends the builder with -1.
        /// </summary>
        [Fact]
        public void BadArgumentsReturnMinusOne()
        {
            // Every other required argument is missing.
            Assert.Equal(-1, Main("-PLATFORM", "PC"));
            // A token that is not a flag.
            Assert.Equal(-1, Main("stray"));
            MakeDepot();
            // MakeDepot runs first so the failure cannot come from missing files; -PLATFORM is
            // followed directly by another flag and so has no value.
            Assert.Equal(-1, Main("-ASSETSERVER", server, "-ASSETPROJECT", "audio", "-ASSETUSERNAME", "tester", "-PROJECTSETTINGS", Path.Combine(server, "audio", "ProjectSettings.xml"),
                "-PLATFORM", "-DEPOTROOT", workspace, "-PACK", "P"));
        }

        /// <summary>
        /// A bank node is parsed on its own, with its pack as parent. Each wave takes the closest
        /// tag from itself, its bank or its pack, and DoNotBuild on a folder leaves out that
        /// folder's waves.
        /// </summary>
        [Fact]
        public void WavesTakeTheNearestTagAndSkipDoNotBuild()
        {
            MakeDepot();
            var settings = new audProjectSettings(Path.Combine(server, "audio", "ProjectSettings.xml"));
            XElement bank = XElement.Parse(
                "<Pack name='P'><Tag name='samplerate' value='32000'/><Bank name='B'><Tag name='compressionType' value='PCM'/><Tag name='markSilence' value='VOLUME=-50,DURATION=0.25'/>" +
                "<Wave name='A.WAV'/><Wave name='B.WAV'><Tag name='compressionType' value='MP3'/><Tag name='samplerate' value='44100'/></Wave>" +
                "<WaveFolder name='F'><Tag name='DoNotBuild'/><Wave name='C.WAV'/></WaveFolder></Bank></Pack>").Element("Bank");

            BankBuildConfiguration config = new XmlBuiltBankNodeInfo(bank).getBankBuildConfiguration(AssetManager(), settings, new XmlWaveSlotSettingsInfo(Path.Combine(server, "audio", "Slots.xml")));

            Assert.Equal(BankBuilder.PackingTypes.BankLoaded, config.PackingType);
            // A.WAV inherits PCM from the bank and 32000 from the pack; B.WAV overrides both;
            // C.WAV, inside the DoNotBuild folder, has no entry. Backslashes become slashes so
            // GetFileName works with either separator.
            Assert.Equal(new[] { "A.WAV:32000:PCM", "B.WAV:44100:MP3" }, config.WaveBuildConfigurations.Select(w => Path.GetFileName(w.FileName.Replace('\\', '/')) + ":" + w.SampleRate + ":" + w.CompressionType));
            Assert.True(config.WaveBuildConfigurations[0].AddSilenceMarkers);
            // DURATION=0.25 from the bank's markSilence tag becomes the threshold, compared to 3
            // decimal places.
            Assert.Equal(0.25, config.WaveBuildConfigurations[0].SilenceLengthTreshold.Value, 3);

            // With the pack's samplerate tag removed, A.WAV has no rate anywhere. Assert.Throws
            // needs the exact type Exception, not a subclass.
            bank.Parent.Element("Tag").Remove();
            Assert.Throws<Exception>(() => new XmlBuiltBankNodeInfo(bank).getBankBuildConfiguration(AssetManager(), settings, new XmlWaveSlotSettingsInfo(Path.Combine(server, "audio", "Slots.xml"))));
        }
    }
}
