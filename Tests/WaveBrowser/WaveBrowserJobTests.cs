/*
 * Drives one new bank through a whole wave-browser job. The test adds a bank and two waves through
 * WaveProject.Do, undoes and redoes the second add, and commits. It then reads the pack's pending
 * wave XML and the asset manager's wave changelist to confirm what the commit produced.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Xunit;

namespace Tests.WaveBrowser
{
    public class WaveBrowserJobTests
    {
        /// <summary>
        /// A bank added with two waves (the last undone and redone) is committed into the
        /// pending wave list, the waves and the list in the wave changelist.
        /// </summary>
        [Fact]
        public void NewBankWithTwoWavesIsCommittedIntoThePendingWaveList()
        {
            using (var project = new WaveProject())
            {
                project.Open();
                // The sample has a single pack named SFX_SAMPLE; Single would throw if a second
                // pack appeared.
                PackNode pack = project.Browser.GetEditorTreeView().GetPackNodes().Single();
                Assert.Equal("SFX_SAMPLE", pack.GetObjectName());

                project.Do(ActionType.AddBank, pack, name: "STEPS");
                BankNode bank = project.Node<BankNode>("SFX_SAMPLE\\STEPS");
                // Names with spaces and lower case come back as STEP_1.WAV and STEP_2.WAV, as the
                // asserts below show.
                project.Do(ActionType.AddWave, bank, source: project.MakeWave(Path.Combine(project.Temp, "step 1.wav"), 2000));
                project.Do(ActionType.AddWave, bank, source: project.MakeWave(Path.Combine(project.Temp, "step 2.wav"), 3000));

                // Undo removes only the last add, leaving STEP_1.WAV as the bank's sole child.
                // Redo brings the count back to two wave nodes.
                project.Log.UndoLastAction();
                Assert.Equal(new[] { "STEP_1.WAV" }, bank.Nodes.Cast<EditorTreeNode>().Select(node => node.GetObjectName()));
                project.Log.RedoNextAction();
                Assert.Equal(2, bank.GetChildWaveNodes().Count);

                Assert.True(project.Browser.CommitChanges(false));
                // A successful commit leaves the commit log empty.
                Assert.Equal(0, project.Log.GetCommitLogCount());

                XElement pendingBank = project.Pending("SFX_SAMPLE").Root.Element("Pack").Elements("Bank").Single(b => (string)b.Attribute("name") == "STEPS");
                Assert.Equal("add", (string)pendingBank.Attribute("operation"));
                // Each wave is checked as name:operation:sourceSize:sourceSampleRate. The sizes
                // are twice the lengths given to MakeWave (2000 gives 4000, 3000 gives 6000), and
                // both rates are 22050.
                Assert.Equal(new[] { "STEP_1.WAV:add:4000:22050", "STEP_2.WAV:add:6000:22050" },
                    pendingBank.Elements("Wave").Select(w => string.Join(":", (string)w.Attribute("name"), (string)w.Attribute("operation"),
                                                                              (string)w.Attribute("sourceSize"), (string)w.Attribute("sourceSampleRate"))));
                // The sample's own pending bank is still there.
                Assert.NotNull(project.Pending("SFX_SAMPLE").Root.Element("Pack").Elements("Bank").SingleOrDefault(b => (string)b.Attribute("name") == "WEAPONS"));

                // Both new waves and the pack's pending list must all be in the wave changelist
                // after the commit.
                string[] changelist = RaveInstance.RaveAssetManager.WaveChangeList.Assets.Select(asset => asset.DepotPath).ToArray();
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/STEPS/STEP_1.WAV", changelist);
                Assert.Contains("//depot/audio/Waves/SFX_SAMPLE/STEPS/STEP_2.WAV", changelist);
                Assert.Contains("//depot/audio/build/PC/PendingWaves/SFX_SAMPLE.XML", changelist);
            }
        }
    }
}
