/*
 * Each test opens a PluginProject, builds a plug-in from an XML settings fragment through
 * project.Plugin<T>, and runs it on one bank node. The plug-in's external command is a shell
 * script made by project.Tool, and each script writes what it received into a file under the temp
 * folder so the test can read back the arguments the plug-in built. Dialogs.Click queues answers
 * for the message boxes a plug-in raises while it runs. Afterwards the tests check files on disk,
 * nodes in the wave tree and the depot paths in the wave changelist.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Rave.CreateStereoWave;
using Rave.GestureExport;
using Rave.SpeechExport;
using Rave.Instance;
using Rave.ReaperExport;
using Rave.ReaperSpeechExport;
using Rave.Utils.Popups;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Tests.Panes;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// The wave browser plug-ins, run from the wave tree's menu on a node of the sample
    /// depot, do their work through the wave browser and the asset-manager stand-in; their
    /// external tools are shell scripts.
    /// </summary>
    public class WavePluginTests
    {
        /// <summary>
        /// Gives every plug-in the same browser and action log that the tests later inspect, so
        /// changes made through them reach the state that CommitChanges and ChangeList read. The
        /// node is wrapped in a one-element ArrayList because Process takes the selection as a
        /// non-generic list.
        /// </summary>
        private static void Run(PluginProject project, Rave.Plugins.Infrastructure.Interfaces.IRAVEWaveBrowserPlugin plugin, EditorTreeNode node)
        {
            plugin.Process(project.Waves.Browser, project.Waves.Log, new ArrayList { node }, new frmBusy(false));
        }

        /// <summary>
        /// Lists the depot paths of every asset now in the asset manager's wave changelist. It is
        /// called after a plug-in runs, so it shows what the plug-in checked out or added.
        /// </summary>
        private static string[] ChangeList()
        {
            return RaveInstance.RaveAssetManager.WaveChangeList.Assets.Select(asset => asset.DepotPath).ToArray();
        }

        [Fact]
        public void CreateStereoWaveHandsTheLeftAndRightWavesToItsCommand()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                // The sample holds exactly one pack, so Single() finds it. The new bank is then
                // looked up by its tree path, SFX_SAMPLE\STEREO.
                project.Waves.Do(ActionType.AddBank, project.Waves.Browser.GetEditorTreeView().GetPackNodes().Single(), name: "STEREO");
                BankNode bank = project.Waves.Node<BankNode>("SFX_SAMPLE\\STEREO");
                // The added names come back upper-cased in the tree (rain_left.wav becomes
                // RAIN_LEFT.WAV), as the final assertion shows.
                project.Waves.Do(ActionType.AddWave, bank, source: project.Waves.MakeWave(Path.Combine(project.Waves.Temp, "rain_left.wav"), 100));
                project.Waves.Do(ActionType.AddWave, bank, source: project.Waves.MakeWave(Path.Combine(project.Waves.Temp, "rain_right.wav"), 100));
                // The commit comes before the plug-in runs, because the expected output lists the
                // waves under the workspace's audio\Waves folder.
                Assert.True(project.Waves.Browser.CommitChanges(false));
                string output = Path.Combine(project.Waves.Temp, "stereo.txt");
                // The loop has an empty body, so it only leaves the last argument in $last; that
                // file's contents are copied to the output. The plug-in must therefore pass a list
                // file as its final argument.
                string tool = project.Tool("stereo", "for last; do :; done; cat \"$last\" > " + output);

                // The assertion checks only the list file's contents: a comma-joined pair of full
                // paths, left before right.
                Run(project, project.Plugin<CreateStereoWave>("<Name>Stereo</Name><Command>" + tool + "</Command><Parameters>-list </Parameters>"), bank);

                // Slashes are turned into backslashes so the expected text matches the
                // Windows-style paths the list holds, whatever separator Path.Combine used.
                string waves = Path.Combine(project.Workspace, "audio", "Waves", "SFX_SAMPLE", "STEREO").Replace('/', '\\');
                Assert.Equal(waves + "\\RAIN_LEFT.WAV," + waves + "\\RAIN_RIGHT.WAV", File.ReadAllText(output).Trim());
            }
        }

        [Fact]
        public void GestureExportKeepsTheGestureFilesItsCommandMakes()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                // The script reads its last argument as a list file and turns its backslashes into
                // slashes. For each listed wave it writes a gesture XML with an empty FileName
                // beside the wave, swapping the .WAV ending for .gesture.
                string tool = project.Tool("gesture", "for last; do :; done\nfor wave in $(tr '\\\\' / < \"$last\"); do echo '<Gesture><FileName /></Gesture>' > \"${wave%.WAV}.gesture\"; done");

                using (Dialogs.Click("Yes", "OK"))
                {
                    // Delimiter is a space and WriteToFile is True, which matches a script that
                    // reads the wave paths from a file instead of its argument list.
                    Run(project, project.Plugin<GestureExport>("<Name>Gestures</Name><Command>" + tool + "</Command><Parameters></Parameters><Delimiter> </Delimiter><WriteToFile>True</WriteToFile>"),
                        project.Waves.Node<BankNode>("SFX_SAMPLE\\WEAPONS"));
                }

                // This commit puts the new gesture file and the checked-out waves into the
                // changelist that is asserted below.
                Assert.True(project.Waves.Browser.CommitChanges(false));

                string gesture = Path.Combine(project.Workspace, "audio", "Waves", "SFX_SAMPLE", "WEAPONS", "SHOT.gesture");
                // The FileName that the script wrote empty now holds the gesture file's own full
                // path.
                Assert.Equal(gesture, XDocument.Load(gesture).Root.Element("FileName").Value);
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/WEAPONS/SHOT.gesture", ChangeList());
                // RELOAD.WAV being listed shows that the bank's waves themselves are checked out,
                // not only the new gesture files.
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/WEAPONS/RELOAD.WAV", ChangeList());
            }
        }

        [Fact]
        public void SpeechExportRunsItsCommandOnTheCheckedOutWavesAndCommitsThem()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                string output = Path.Combine(project.Waves.Temp, "speech.txt");
                // printf joins all the arguments with spaces and adds no newline, so the file can
                // be compared exactly.
                string tool = project.Tool("speech", "printf %s \"$*\" > " + output);

                using (Dialogs.Click("Yes", "OK"))
                {
                    Run(project, project.Plugin<SpeechExport>("<Name>Speech</Name><Command>" + tool + "</Command><Parameters>-waves </Parameters><Delimiter> </Delimiter>"),
                        project.Waves.Node<BankNode>("SFX_SAMPLE\\WEAPONS"));
                }

                // Each wave's GetObjectPath is appended directly to this prefix, which is why the
                // prefix ends with a separator.
                string waves = Path.Combine(project.Workspace, "audio", "Waves") + Path.DirectorySeparatorChar;
                // (Mono hands arguments over as a shell would, dropping backslashes)
                Assert.Equal(("-waves " + waves + project.Waves.Node<WaveNode>("SFX_SAMPLE\\WEAPONS\\SHOT.WAV").GetObjectPath() + " " +
                    waves + project.Waves.Node<WaveNode>("SFX_SAMPLE\\WEAPONS\\RELOAD.WAV").GetObjectPath()).Replace("\\", string.Empty), File.ReadAllText(output));
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/WEAPONS/SHOT.WAV", ChangeList());
                // The pack's pending wave list is in the changelist as well, along with the
                // checked-out wave.
                Assert.Contains("//depot/audio/build/PC/PendingWaves/SFX_SAMPLE.XML", ChangeList());
            }
        }

        [Fact]
        public void ReaperExportOpensTheSelectedWavesInAReaperProject()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                string output = Path.Combine(project.Waves.Temp, "project.rpp");
                // The script copies its first argument, the project file the plug-in writes, to
                // the output so it can be read after the run.
                string reaper = project.Tool("reaper", "cp \"$1\" " + output);

                using (Dialogs.Click("Yes"))
                {
                    // Only the x64 path is given, and the script at that path stands as the
                    // program that opens the project.
                    Run(project, project.Plugin<ReaperExport>("<Name>Reaper</Name><x64>" + reaper + "</x64>"), project.Waves.Node<BankNode>("SFX_SAMPLE\\WEAPONS"));
                }

                string text = File.ReadAllText(output);
                // The checks match exact text, tabs included: the project header, a marker named
                // SHOT and a track item named RELOAD.WAV.
                Assert.StartsWith("<REAPER_PROJECT 0.1 \"4.13/x64\"", text);
                Assert.Contains("\tMARKER 0 0 \"SHOT\" 3 0", text);
                Assert.Contains("\t\t\tNAME \"RELOAD.WAV\"", text);
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/WEAPONS/RELOAD.WAV", ChangeList());
            }
        }

        /// <summary>
        /// The speech search plug-in, on the waves a speech search found: Reaper renders their
        /// processed copies, which join the bank beside them.
        /// </summary>
        [Fact]
        public void ReaperSpeechExportAddsTheWavesReaperRendered()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                string temp = Path.GetTempPath();
                // The script copies every file from RaveReaperSourceWaves into RaveReaperDestWaves
                // under the system temp path. Each source therefore comes back unchanged as a
                // rendered wave.
                string reaper = project.Tool("reaper", "cp " + temp + "RaveReaperSourceWaves/* " + temp + "RaveReaperDestWaves/");
                BankNode bank = project.Waves.Node<BankNode>("SFX_SAMPLE\\WEAPONS");

                using (Dialogs.Click("Yes"))
                {
                    // Process is called directly rather than through Run, with the same arguments.
                    project.Plugin<ReaperSpeechExport>("<Name>Reaper</Name><x64>" + reaper + "</x64>")
                        .Process(project.Waves.Browser, project.Waves.Log, new ArrayList { bank }, new frmBusy(false));
                }

                // The rendered copy joins the bank as SHOT.PROCESSED.WAV with a rename tag whose
                // PC value is the original name. The original wave gets a DoNotBuild tag.
                Assert.Equal("SHOT.WAV", project.Waves.Node<TagNode>("SFX_SAMPLE\\WEAPONS\\SHOT.PROCESSED.WAV\\rename").GetCurrentValue("PC"));
                Assert.NotNull(project.Waves.Node<TagNode>("SFX_SAMPLE\\WEAPONS\\SHOT.WAV\\DoNotBuild"));
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/WEAPONS/SHOT.PROCESSED.WAV", ChangeList());
            }
        }
    }
}
