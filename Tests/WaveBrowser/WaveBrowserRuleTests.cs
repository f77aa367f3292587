/*
 * Checks wave-browser rules against a WaveProject: moves, tag edits, removals of already built
 * data, voice take numbering, drop-folder imports and preview banks. Each test may seed built or
 * pending XML and settings before Open, then acts through project.Do, the tree view or the
 * browser. It reads the result back from the tree, the action log, the pending XML or the files on
 * disk. Several tests also undo or redo, checking that the log restores the same node objects and
 * values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Rave.Types.Waves;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;
using Rave.WaveBrowser.Validators;
using Rave.WaveBrowser.WaveBrowser;
using Tests.Panes;
using Xunit;

namespace Tests.WaveBrowser
{
    public class WaveBrowserRuleTests
    {
        /// <summary>
        /// Tag actions take their values keyed by platform. These tests set only the PC entry and
        /// read it back with GetCurrentValue("PC").
        /// </summary>
        private static Dictionary<string, string> OnPC(string value)
        {
            return new Dictionary<string, string> { { "PC", value } };
        }

        [Fact]
        public void MovingAWaveRewritesTheObjectsThatUseItAndUndoPutsThemBack()
        {
            using (var project = new WaveProject())
            {
                project.Open();
                project.Do(ActionType.AddBank, project.Node<PackNode>("SFX_SAMPLE"), name: "GUNS");
                // MoveWave, BuildPreviewBank and HandleDroppedFiles are reached on the concrete
                // tree view, so the value GetEditorTreeView returns is cast.
                var tree = (ctrlWaveEditorTreeView)project.Browser.GetEditorTreeView();

                // Moving SHOT.WAV changes more than the tree. The object named SHOT in the core
                // data now has its WaveRef BankName set to GUNS, and WaveManager's reference map
                // is re-keyed from the WEAPONS path to the GUNS path.
                Assert.True(tree.MoveWave(project.Node<WaveNode>("SFX_SAMPLE\\WEAPONS\\SHOT.WAV"), project.Node<BankNode>("SFX_SAMPLE\\GUNS")));
                Assert.Equal("SFX_SAMPLE\\GUNS", project.Core.Find("SHOT").Node["WaveRef"]["BankName"].InnerText);
                Assert.True(WaveManager.WaveRefs.ContainsKey("SFX_SAMPLE\\GUNS\\SHOT"));
                Assert.False(WaveManager.WaveRefs.ContainsKey("SFX_SAMPLE\\WEAPONS\\SHOT"));
                Assert.DoesNotContain(project.Node<BankNode>("SFX_SAMPLE\\WEAPONS").GetChildWaveNodes().Cast<WaveNode>(), w => w.GetObjectName() == "SHOT.WAV");

                // One undo reverses the whole move: the BankName, the wave node in WEAPONS and the
                // empty GUNS bank all return.
                project.Log.UndoLastAction();
                Assert.Equal("SFX_SAMPLE\\WEAPONS", project.Core.Find("SHOT").Node["WaveRef"]["BankName"].InnerText);
                Assert.NotNull(project.Node<WaveNode>("SFX_SAMPLE\\WEAPONS\\SHOT.WAV"));
                Assert.Empty(project.Node<BankNode>("SFX_SAMPLE\\GUNS").Nodes);
            }
        }

        [Fact]
        public void ATagIsAddedModifiedUndoneAndCommittedWithItsLastValue()
        {
            using (var project = new WaveProject())
            {
                project.Open();
                BankNode weapons = project.Node<BankNode>("SFX_SAMPLE\\WEAPONS");
                project.Do(ActionType.AddTag, weapons, name: "samplerate", value: OnPC("32000"));
                TagNode tag = project.Node<TagNode>("SFX_SAMPLE\\WEAPONS\\samplerate");
                // ModifyTag takes the parent bank and the tag node. The same tag object reads
                // 44100 afterwards, so the value changes in place.
                project.Do(ActionType.ModifyTag, weapons, tag, name: "samplerate", value: OnPC("44100"));
                Assert.Equal("44100", tag.GetCurrentValue("PC"));

                // Undo restores 32000 on that same node.
                project.Log.UndoLastAction();
                Assert.Equal("32000", tag.GetCurrentValue("PC"));
                project.Log.RedoNextAction();
                // A new edit after an undo leaves nothing to redo.
                project.Log.UndoLastAction();
                // This modify follows an undo, so the pending redo is dropped and GetRedoAction,
                // reached by casting the log to ActionLog, returns null.
                project.Do(ActionType.ModifyTag, weapons, tag, name: "samplerate", value: OnPC("44100"));
                Assert.Null(((ActionLog)project.Log).GetRedoAction());
                Assert.True(project.Browser.CommitChanges(false));

                // After all the edits the pending list holds one Tag with operation add and the
                // last value, 44100.
                XElement bank = project.Pending("SFX_SAMPLE").Root.Element("Pack").Element("Bank");
                XElement pendingTag = bank.Elements("Tag").Single(t => (string)t.Attribute("name") == "samplerate");
                Assert.Equal("44100", (string)pendingTag.Attribute("value"));
                Assert.Equal("add", (string)pendingTag.Attribute("operation"));
            }
        }

        [Fact]
        public void DeletingABuiltBankRecordsItsRemovalAndUndoBringsItBack()
        {
            using (var project = new WaveProject())
            {
                // The built pack file lists WEAPONS with both its waves, and the pending list is
                // deleted before Open. The bank therefore counts as built rather than pending.
                project.Core.Write("audio/build/PC/BuiltWaves/SFX_SAMPLE_PACK_FILE.XML",
                              "<Pack name='SFX_SAMPLE'><Bank name='WEAPONS'><Wave name='SHOT.WAV'/><Wave name='RELOAD.WAV'/></Bank></Pack>");
                File.Delete(Path.Combine(project.Core.Depot, "audio", "build", "PC", "PendingWaves", "SFX_SAMPLE.XML"));
                project.Open();
                PackNode pack = project.Node<PackNode>("SFX_SAMPLE");
                BankNode weapons = project.Node<BankNode>("SFX_SAMPLE\\WEAPONS");

                // Deleting empties the pack. Undo puts the same BankNode instance back at index 0,
                // and redo deletes it again before the commit.
                project.Do(ActionType.DeleteBank, pack, weapons);
                Assert.Empty(pack.Nodes);
                project.Log.UndoLastAction();
                Assert.Same(weapons, pack.Nodes[0]);
                project.Log.RedoNextAction();
                Assert.True(project.Browser.CommitChanges(false));

                XElement pendingPack = project.Pending("SFX_SAMPLE").Root.Element("Pack");
                // The pack element carries no operation attribute; only its Bank child is marked
                // remove.
                Assert.Null(pendingPack.Attribute("operation"));
                Assert.Equal("remove", (string)pendingPack.Element("Bank").Attribute("operation"));
            }
        }

        [Fact]
        public void ABuiltTagThatIsModifiedAndThenDeletedIsRecordedAsRemoved()
        {
            using (var project = new WaveProject())
            {
                // Here the built WEAPONS bank also carries a samplerate tag of 32000, so the tag
                // exists in the built data.
                project.Core.Write("audio/build/PC/BuiltWaves/SFX_SAMPLE_PACK_FILE.XML",
                              "<Pack name='SFX_SAMPLE'><Bank name='WEAPONS'><Tag name='samplerate' value='32000'/><Wave name='SHOT.WAV'/><Wave name='RELOAD.WAV'/></Bank></Pack>");
                File.Delete(Path.Combine(project.Core.Depot, "audio", "build", "PC", "PendingWaves", "SFX_SAMPLE.XML"));
                project.Open();
                BankNode weapons = project.Node<BankNode>("SFX_SAMPLE\\WEAPONS");
                TagNode tag = project.Node<TagNode>("SFX_SAMPLE\\WEAPONS\\samplerate");
                project.Do(ActionType.ModifyTag, weapons, tag, name: "samplerate", value: OnPC("44100"));
                // Modifying and then deleting a built tag commits as a single Tag marked remove.
                project.Do(ActionType.DeleteTag, weapons, tag);
                Assert.True(project.Browser.CommitChanges(false));
                Assert.Equal("remove", (string)project.Pending("SFX_SAMPLE").Root.Element("Pack").Element("Bank").Element("Tag").Attribute("operation"));
            }
        }

        [Fact]
        public void VoiceWavesUnderAVoiceTagMustNumberTheirTakesWithoutGaps()
        {
            using (var project = new WaveProject())
            {
                project.Open();
                PackNode pack = project.Node<PackNode>("SFX_SAMPLE");
                project.Do(ActionType.AddBank, pack, name: "LINES");
                BankNode lines = project.Node<BankNode>("SFX_SAMPLE\\LINES");
                // HELLO has takes 1 and 3, so take 2 is missing; BYE has only take 1.
                foreach (string take in new[] { "HELLO_1.WAV", "HELLO_3.WAV", "BYE_1.WAV" })
                {
                    project.Do(ActionType.AddWave, lines, source: project.MakeWave(Path.Combine(project.Temp, take), 100));
                }
                var validator = new VoiceWaveValidator();
                var warnings = new StringBuilder();
                // The validator passes the bank while no voice tag is present. The same warnings
                // builder is reused below, so anything written here would also count in the later
                // checks.
                Assert.True(validator.Validate(new List<BankNode> { lines }, new StringBuilder(), warnings));

                // The voice tag on the pack applies to the waves of its banks.
                project.Do(ActionType.AddTag, pack, name: "voice", value: OnPC("HELLO"));
                // With voice HELLO on the pack, the gap between takes 1 and 3 fails validation,
                // and the warning names the base and the numbers found. BYE, which does not match
                // the tag value, draws no warning.
                Assert.False(validator.Validate(new List<BankNode> { lines }, new StringBuilder(), warnings));
                Assert.Contains("HELLO: Gap in version sequence numbers (1, 3)", warnings.ToString());
                Assert.DoesNotContain("BYE", warnings.ToString());
            }
        }

        [Fact]
        public void FilesInTheDropFolderAreImportedWhereTheyLieAsOneAction()
        {
            using (var project = new WaveProject())
            {
                string drop = Path.Combine(project.Temp, "drop");
                // The wave is made under drop\SFX_SAMPLE\WEAPONS, so its folder path names the
                // pack and bank it lands in. The drop-folder setting is written before Open.
                project.MakeWave(Path.Combine(drop, "SFX_SAMPLE", "WEAPONS", "new shot.wav"), 500);
                project.Setting("WaveDropFolder", drop);
                project.Open();

                // The import is recorded as a single BulkAction on the undo stack, and the file
                // lands in WEAPONS as NEW_SHOT.WAV.
                project.Browser.ImportDropFolder();
                Assert.IsType<BulkAction>(project.Log.GetUndoAction());
                Assert.NotNull(project.Node<WaveNode>("SFX_SAMPLE\\WEAPONS\\NEW_SHOT.WAV"));
                // The source file may still exist right after the import returns. The test polls
                // up to 50 times at 100 ms, about five seconds in all, before asserting it is
                // gone.
                for (int wait = 0; wait < 50 && File.Exists(Path.Combine(drop, "SFX_SAMPLE", "WEAPONS", "new shot.wav")); wait++)
                {
                    Thread.Sleep(100);
                }
                Assert.False(File.Exists(Path.Combine(drop, "SFX_SAMPLE", "WEAPONS", "new shot.wav")));

                // Undoing the single bulk action leaves WEAPONS with only its two original waves.
                project.Log.UndoLastAction();
                Assert.Equal(2, project.Node<BankNode>("SFX_SAMPLE\\WEAPONS").GetChildWaveNodes().Count);
            }
        }

        [Fact]
        public void ADropWithABadNameLogsTheWavesAddedBeforeIt()
        {
            using (var project = new WaveProject())
            {
                project.Open();
                // The second name contains '#'. An OK answer is queued for the message box that
                // the rejected name raises.
                string[] files = { project.MakeWave(Path.Combine(project.Temp, "boom.wav"), 100), project.MakeWave(Path.Combine(project.Temp, "boom#1.wav"), 100) };
                using (Dialogs.Click("OK"))
                {
                    ((ctrlWaveEditorTreeView)project.Browser.GetEditorTreeView()).HandleDroppedFiles(project.Node<BankNode>("SFX_SAMPLE\\WEAPONS"), files, null);
                }
                // The add of BOOM.WAV, made before the bad name was reached, is still in the log.
                Assert.NotNull(project.Log.SearchForWaveAdd("SFX_SAMPLE\\WEAPONS\\BOOM.WAV"));
            }
        }

        [Fact]
        public void APreviewBankIsBuiltIntoTheEmptiedPreviewFolderWithTheUncommittedWaves()
        {
            using (var project = new WaveProject())
            {
                // The preview folder starts with a stale subfolder and a stale .awc file, and both
                // must be gone after the build.
                string preview = Path.Combine(project.Temp, "preview");
                Directory.CreateDirectory(Path.Combine(preview, "old"));
                File.WriteAllText(Path.Combine(preview, "old.awc"), "old");
                project.Setting("PreviewFolder", preview);
                project.Open();
                project.Do(ActionType.AddBank, project.Node<PackNode>("SFX_SAMPLE"), name: "GUNS");
                project.Do(ActionType.AddWave, project.Node<BankNode>("SFX_SAMPLE\\GUNS"), source: project.MakeWave(Path.Combine(project.Temp, "GUN.WAV"), 100));
                // GUNS and GUN.WAV are committed here, and every change after this stays
                // uncommitted.
                Assert.True(project.Browser.CommitChanges(false));
                BankNode weapons = project.Node<BankNode>("SFX_SAMPLE\\WEAPONS");
                BankNode guns = project.Node<BankNode>("SFX_SAMPLE\\GUNS");
                project.Do(ActionType.AddTag, weapons, name: "samplerate", value: OnPC("22050"));
                project.Do(ActionType.AddTag, guns, name: "samplerate", value: OnPC("22050"));
                // WEAPONS gains EXTRA.WAV and then loses SHOT.WAV to GUNS. That leaves WEAPONS
                // with RELOAD and EXTRA, and GUNS with GUN and SHOT, so each preview container
                // holds 2 objects.
                project.Do(ActionType.AddWave, weapons, source: project.MakeWave(Path.Combine(project.Temp, "EXTRA.WAV"), 1000));
                var tree = (ctrlWaveEditorTreeView)project.Browser.GetEditorTreeView();
                Assert.True(tree.MoveWave(project.Node<WaveNode>("SFX_SAMPLE\\WEAPONS\\SHOT.WAV"), project.Node<BankNode>("SFX_SAMPLE\\GUNS")));

                tree.BuildPreviewBank(weapons);

                // After WEAPONS is built, the folder holds only WEAPONS.awc, so the old entries
                // were cleared.
                Assert.Equal(new[] { "WEAPONS.awc" }, Directory.GetFileSystemEntries(preview).Select(Path.GetFileName).ToArray());
                using (Stream awc = File.OpenRead(Path.Combine(preview, "WEAPONS.awc")))
                {
                    Assert.Equal(2, Solvitra.Audio.Data.Container.Deserialise(awc).Objects.Count);
                }
                // For GUNS, only its own container's object count is checked.
                tree.BuildPreviewBank(guns);
                using (Stream awc = File.OpenRead(Path.Combine(preview, "GUNS.awc")))
                {
                    Assert.Equal(2, Solvitra.Audio.Data.Container.Deserialise(awc).Objects.Count);
                }

                // SearchForActions on WEAPONS returns both a modify of the pack's samplerate tag
                // and a delete of the bank's own compressionType tag. Actions on the enclosing
                // pack therefore count for the bank.
                var modify = project.Do(ActionType.ModifyTag, project.Node<PackNode>("SFX_SAMPLE"), project.Node<TagNode>("SFX_SAMPLE\\samplerate"), name: "samplerate", value: OnPC("44100"));
                var delete = project.Do(ActionType.DeleteTag, weapons, project.Node<TagNode>("SFX_SAMPLE\\WEAPONS\\compressionType"));
                var found = project.Log.SearchForActions(weapons).ToList();
                Assert.Contains(modify, found);
                Assert.Contains(delete, found);
            }
        }
    }
}
