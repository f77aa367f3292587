/*
 * Drives the speech, radio and scripted-speech import plug-ins as a drop on a pack node would,
 * inside a temporary PluginProject. It then checks the wave tree nodes, pending-wave XML and
 * written wave files they leave. Each test opens the project and builds source folders of waves in
 * its temp folder. It hands the folder paths to HandleDroppedFiles together with the browser, the
 * target pack and the log. The first two tests commit the browser's changes before asserting; the
 * scripted test checks the tree straight after the drop.
 */
using System;
using System.IO;
using System.Linq;
using Rave.RadioImport;
using Rave.ScriptedSpeechImport;
using Rave.SpeechImport;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Wavelib;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// The wave import plug-ins, given the folders dropped on a node of the wave tree,
    /// add banks, folders, tags and waves through the wave browser's actions.
    /// </summary>
    public class ImportPluginTests
    {
        /// <summary>
        /// Makes a folder of waves under the project's temp folder. A wave name may hold a
        /// subfolder path. The returned folder path is what the plug-ins receive as a dropped item.
        /// </summary>
        private static string Folder(PluginProject project, string name, params string[] waves)
        {
            string folder = Path.Combine(project.Waves.Temp, name);
            foreach (string wave in waves)
            {
                project.Waves.MakeWave(Path.Combine(folder, wave), 500);
            }
            return folder;
        }

        [Fact]
        public void SpeechImportMakesABankOfEachFolderWithItsVoice()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                PackNode pack = project.Waves.Browser.GetEditorTreeView().GetPackNodes().Single();

                // The plug-in's settings come as an XML fragment. With VoiceTag on, the asserts
                // below show each bank gets a voice tag holding the folder's name.
                project.Plugin<SpeechImport>("<Name>Speech</Name><VoiceTag>yes</VoiceTag>")
                    .HandleDroppedFiles(project.Waves.Browser, pack, project.Waves.Log, new[] { Folder(project, "FRANKLIN", "HELLO_01.WAV", "HELLO_02.WAV", Path.Combine("SHOUTS", "HEY_01.WAV")) });
                Assert.True(project.Waves.Browser.CommitChanges(false));

                // The dropped folder FRANKLIN became the bank, and its SHOUTS subfolder became a
                // path under it. Only the bank's own two waves are direct Wave children in the
                // pending XML, each with operation add. Sorting makes the check independent of the
                // order the plug-in wrote them.
                Assert.Equal("FRANKLIN", project.Waves.Node<TagNode>("SFX_SAMPLE\\FRANKLIN\\voice").GetCurrentValue("PC"));
                Assert.NotNull(project.Waves.Node<WaveNode>("SFX_SAMPLE\\FRANKLIN\\SHOUTS\\HEY_01.WAV"));
                Assert.Equal(new[] { "HELLO_01.WAV:add", "HELLO_02.WAV:add" }, project.Waves.Pending("SFX_SAMPLE").Descendants("Bank").Single(bank => (string)bank.Attribute("name") == "FRANKLIN")
                    .Elements("Wave").Select(wave => (string)wave.Attribute("name") + ":" + (string)wave.Attribute("operation")).OrderBy(wave => wave));
            }
        }

        [Fact]
        public void RadioImportSplitsEachStereoWaveIntoABankOfTwoMonoWaves()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                string station = Path.Combine(project.Waves.Temp, "STATION");
                Directory.CreateDirectory(station);
                // There are 300 samples per channel, the left all positive and the right all
                // negative. So the sign of a mono file's first sample tells which channel it came
                // from.
                float[] left = Enumerable.Repeat(0.5f, 300).ToArray(), right = Enumerable.Repeat(-0.5f, 300).ToArray();
                bwWaveFile song = bwWaveFile.Create16BitFromChannelData(new[] { left, right }, 22050, -1, -1, new bwMarkerList());
                song.FileName = Path.Combine(station, "SONG.WAV");
                song.Save();

                project.Plugin<RadioImport>("<Name>Radio</Name><compression><PC>ADPCM</PC></compression>")
                    .HandleDroppedFiles(project.Waves.Browser, project.Waves.Browser.GetEditorTreeView().GetPackNodes().Single(), project.Waves.Log, new[] { station });
                Assert.True(project.Waves.Browser.CommitChanges(false));

                // The compression setting becomes a tag on the STATION node, above the SONG bank,
                // with ADPCM as its PC value.
                Assert.Equal("ADPCM", project.Waves.Node<TagNode>("SFX_SAMPLE\\STATION\\compression").GetCurrentValue("PC"));
                // Committed waves land in the workspace under audio/Waves, then the pack, then the
                // station folder, in a bank named after the stereo file.
                string bank = Path.Combine(project.Workspace, "audio", "Waves", "SFX_SAMPLE", "STATION", "SONG");
                var leftWave = new bwWaveFile(Path.Combine(bank, "SONG_LEFT.WAV"), false);
                var rightWave = new bwWaveFile(Path.Combine(bank, "SONG_RIGHT.WAV"), false);
                Assert.Equal(1, leftWave.Format.NumChannels);
                // The first 16-bit sample of each file is positive in the left file and negative
                // in the right.
                Assert.True(BitConverter.ToInt16(leftWave.Data.RawData, 0) > 0 && BitConverter.ToInt16(rightWave.Data.RawData, 0) < 0);
            }
        }

        /// <summary>
        /// Scripted speech goes to the SS_ pack whose letters take in the wave's bank (the text
        /// before its first underscore), in a folder of the voice under that bank.
        /// </summary>
        [Fact]
        public void ScriptedSpeechImportFilesEachWaveUnderItsBankAndVoice()
        {
            using (var project = new PluginProject())
            {
                // The pack list names one pack file, whose pack SS_AB already has bank A with a
                // MARY voice folder. This makes SS_AB a pack of the opened project.
                project.Write("audio/build/PC/BuiltWaves/BuiltWaves_PACK_LIST.xml", "<PackList><PackFile>SS_AB_PACK_FILE.XML</PackFile></PackList>");
                project.Write("audio/build/PC/BuiltWaves/SS_AB_PACK_FILE.XML",
                    "<Pack name='SS_AB'><BankFolder name='SCRIPTED_SPEECH'><Bank name='A'><WaveFolder name='MARY'><Tag name='voice' value='MARY' /><Wave name='A_BYE_01.WAV' /></WaveFolder></Bank></BankFolder></Pack>");
                project.Open();
                PackNode pack = project.Waves.Browser.GetEditorTreeView().GetPackNodes().Single(node => node.GetObjectName() == "SS_AB");

                // The built and pending depot paths carry a {platform} placeholder.
                project.Plugin<ScriptedSpeechImport>("<Name>Scripted</Name><BuiltPackFiles><File>//depot/audio/build/{platform}/BuiltWaves/SS_AB_PACK_FILE.XML</File></BuiltPackFiles>" +
                    "<PendingPackFiles><File>//depot/audio/build/{platform}/PendingWaves/SS_AB.XML</File></PendingPackFiles>")
                    .HandleDroppedFiles(project.Waves.Browser, pack, project.Waves.Log, new[] { Folder(project, "FRANKLIN", "A_HELLO_01.WAV", "B_HI_01.WAV") });

                // A_HELLO_01 joins the existing bank A. B_HI_01 lands in bank B, which the built
                // file never had. Both sit in a FRANKLIN folder tagged with that voice.
                Assert.Equal("FRANKLIN", project.Waves.Node<TagNode>("SS_AB\\SCRIPTED_SPEECH\\A\\FRANKLIN\\voice").GetCurrentValue("PC"));
                Assert.NotNull(project.Waves.Node<WaveNode>("SS_AB\\SCRIPTED_SPEECH\\A\\FRANKLIN\\A_HELLO_01.WAV"));
                Assert.NotNull(project.Waves.Node<WaveNode>("SS_AB\\SCRIPTED_SPEECH\\B\\FRANKLIN\\B_HI_01.WAV"));
            }
        }
    }
}
