/*
 * Runs each report plug-in of the Reports menu inside a temporary PluginProject and checks the
 * text it shows. A test writes the depot files the report reads: object XML, built pack files,
 * peds metadata, dialogue, animations or binary config. It then opens the project, builds the
 * plug-in from an XML settings fragment and calls DisplayResults. Finally it reads the window's
 * text back by title through PluginProject.Report. Most tests write before Open. Several asserts
 * also count on objects the sample depot already holds, such as SHOT and RELOAD in the WEAPONS
 * bank.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.NameValidation;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WavesXslReport;
using Solvitra.Rave.Reports.CollisionCategory;
using Solvitra.Rave.Reports.CutsceneWaves;
using Solvitra.Rave.Reports.DialogueIssues;
using Solvitra.Rave.Reports.LipsyncOldAnims;
using Solvitra.Rave.Reports.ModSynthInvalidRefs;
using Solvitra.Rave.Reports.PedPlaceholderVoices;
using Solvitra.Rave.Reports.PedUnusedAssets;
using Solvitra.Rave.Reports.PedWikiDiff;
using Solvitra.Rave.Reports.WaveRefs;
using Tests.Generators;
using Tests.Panes;
using Xunit;

namespace Tests.Plugins
{
    /// <summary>
    /// Each report (as the Reports menu runs it) writes its report from the data a test
    /// puts into the sample depot, and shows it in a report window.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Five peds of different types and voice groups, shared by the three ped reports. Only
        /// PED_PVG and RACE_R2PVG get defined by an object file, and only in the unused-assets
        /// test.
        /// </summary>
        private const string Peds =
            "<CPedModelInfo__InitDataList><InitDatas>" +
            "<Item><Name>A_M_Y_Frank</Name><Pedtype>CIVMALE</Pedtype><PedVoiceGroup>PED_PVG</PedVoiceGroup></Item>" +
            "<Item><Name>Game_Only</Name><Pedtype>CIVMALE</Pedtype><PedVoiceGroup>COP_PVG</PedVoiceGroup></Item>" +
            "<Item><Name>A_C_Deer</Name><Pedtype>ANIMAL</Pedtype><PedVoiceGroup>SILENT_PVG</PedVoiceGroup></Item>" +
            "<Item><Name>CS_Mary</Name><Pedtype>CIVFEMALE</Pedtype><PedVoiceGroup>RACE_R2PVG</PedVoiceGroup></Item>" +
            "<Item><Name>Lost</Name><Pedtype>CIVMALE</Pedtype><PedVoiceGroup>MISSING_PVG</PedVoiceGroup></Item>" +
            "</InitDatas></CPedModelInfo__InitDataList>";

        /// <summary>
        /// A GameObjects metadata type (a collision material using SHOT and CLANG) and ModularSynth
        /// sound types beside the sample's.
        /// </summary>
        private static void WriteGameObjectTypes(PluginProject project)
        {
            // Adds a GameObjects metadata type and file, plus a second Sounds type-definition
            // file, by string replacement on the sample settings. Each Replace does nothing if its
            // anchor text isn't in the file, so these anchors must stay in the sample.
            string settings = File.ReadAllText(Path.Combine(project.Depot, "audio", "RaveSettings.xml"))
                .Replace("</MetadataTypes>", "<MetadataType Type='GameObjects' DataPath='GameObjects\\'><TypeDefinitions>//depot/audio/TypeDefinitions/GameObjects.xml</TypeDefinitions></MetadataType></MetadataTypes>")
                .Replace("</MetadataFiles>", "<MetadataFile Name='GameObjects' Type='GameObjects' Episode='BASE' DataPath='GameObjects\\' /></MetadataFiles>")
                .Replace("Sounds.xml</TypeDefinitions>", "Sounds.xml</TypeDefinitions><TypeDefinitions>//depot/audio/TypeDefinitions/Synths.xml</TypeDefinitions>");
            project.Write("audio/RaveSettings.xml", settings);
            // HardImpact and SolidImpact are references to Sound objects, which the collision
            // report follows.
            project.Write("audio/TypeDefinitions/GameObjects.xml",
                "<TypeDefinitions><TypeDefinition name='CollisionMaterialSettings'>" +
                "<Field name='HardImpact' type='string' units='ObjectRef' allowedType='Sound' /><Field name='SolidImpact' type='string' units='ObjectRef' allowedType='Sound' />" +
                "</TypeDefinition></TypeDefinitions>");
            // ModularSynthSound's Synth field refers to a ModularSynth, whose ExportForGame field
            // the synth report checks.
            project.Write("audio/TypeDefinitions/Synths.xml",
                "<TypeDefinitions><TypeDefinition name='ModularSynthSound'><Field name='Synth' type='string' units='ObjectRef' allowedType='ModularSynth' /></TypeDefinition>" +
                "<TypeDefinition name='ModularSynth'><Field name='ExportForGame' type='string' /></TypeDefinition></TypeDefinitions>");
            // The one material, METAL, refers to SHOT, a sample sound, and to CLANG, which the
            // collision test writes.
            project.Write("audio/Objects/GameObjects/MATERIALS.XML", "<Objects><CollisionMaterialSettings name='METAL'><HardImpact>SHOT</HardImpact><SolidImpact>CLANG</SolidImpact></CollisionMaterialSettings></Objects>");
        }

        [Fact]
        public void CollisionCategoryListsImpactSoundsOutsideTheCollisionsCategory()
        {
            using (var project = new PluginProject())
            {
                WriteGameObjectTypes(project);
                // CLANG is put in the COLLISIONS category, so only SHOT, whose category is SFX,
                // should be reported.
                project.Write("audio/Objects/Sounds/COLLISIONS.XML", "<Objects><SimpleSound name='CLANG'><Category>COLLISIONS</Category></SimpleSound></Objects>");
                project.Open();

                project.Plugin<CollisionCategory>("<Name>Collisions</Name>").DisplayResults(null, null);

                string report = PluginProject.Report("Collisions Report");
                // The columns are sound, bank, type, category and the material field that refers
                // to the sound.
                Assert.Contains("SHOT\tWEAPONS\tSimpleSound\tSFX\tHardImpact", report);
                Assert.DoesNotContain("CLANG", report);
            }
        }

        [Fact]
        public void ModSynthInvalidRefsListsReferencedSynthsNotExportedForTheGame()
        {
            using (var project = new PluginProject())
            {
                WriteGameObjectTypes(project);
                // Both synth sounds refer to a synth. Only ENGINE_SYNTH has ExportForGame, so
                // HORN_SYNTH is the one reported, named as file/object.
                project.Write("audio/Objects/Sounds/SYNTHS.XML",
                    "<Objects><ModularSynthSound name='ENGINE'><Synth>ENGINE_SYNTH</Synth></ModularSynthSound><ModularSynthSound name='HORN'><Synth>HORN_SYNTH</Synth></ModularSynthSound>" +
                    "<ModularSynth name='ENGINE_SYNTH'><ExportForGame>yes</ExportForGame></ModularSynth><ModularSynth name='HORN_SYNTH' /></Objects>");
                project.Open();

                project.Plugin<ModSynthInvalidRefs>("<Name>Synths</Name>").DisplayResults(null, null);

                string report = PluginProject.Report("Synths Report");
                Assert.Contains("SYNTHS.XML/HORN_SYNTH", report);
                Assert.DoesNotContain("ENGINE_SYNTH", report);
            }
        }

        [Fact]
        public void WaveRefsListsSoundsWithoutAWave()
        {
            using (var project = new PluginProject())
            {
                // One sound has no WaveRef and one has empty wave and bank names; both are listed
                // as Not Set.
                project.Write("audio/Objects/Sounds/SILENT.XML", "<Objects><SimpleSound name='NO_WAVE' /><SimpleSound name='EMPTY_WAVE'><WaveRef><WaveName /><BankName /></WaveRef></SimpleSound></Objects>");
                project.Open();

                project.Plugin<WaveRefs>("<Name>Waves</Name>").DisplayResults(null, null);

                string report = PluginProject.Report("Waves Report");
                Assert.Contains("NO_WAVE\tSILENT\tNot Set", report);
                Assert.Contains("EMPTY_WAVE\tSILENT\tNot Set", report);
                Assert.DoesNotContain("SHOT", report);
            }
        }

        [Fact]
        public void CutsceneWavesListsWavesWithoutAChannelSuffix()
        {
            using (var project = new PluginProject())
            {
                // Of the three waves in one bank, only INTRO_LEFT.WAV carries a channel suffix.
                // INTRO.WAV has none, and INTRO.L.MP3's .L is not taken as one.
                project.Write("audio/build/PC/BuiltWaves/CS_PACK_FILE.XML", "<Pack name='CS'><Bank name='INTRO'><Wave name='INTRO_LEFT.WAV' /><Wave name='INTRO.WAV' /><Wave name='INTRO.L.MP3' /></Bank></Pack>");
                project.Open();

                project.Plugin<CutsceneWaves>("<Name>Cutscenes</Name><CutsceneBuiltWavesDepotPath>//depot/audio/build/PC/BuiltWaves/CS_PACK_FILE.XML</CutsceneBuiltWavesDepotPath>").DisplayResults(null, null);

                // The whole report must match: a title, then each listed wave as pack\bank\wave,
                // in the pack file's order.
                Assert.Equal("Invalid Cutscene Waves\r\nCS\\INTRO\\INTRO.WAV\r\nCS\\INTRO\\INTRO.L.MP3".Replace("\r\n", Environment.NewLine), PluginProject.Report("Cutscenes Report"));
            }
        }

        [Fact]
        public void DialogueIssuesListsWrongVoicesMissingAndUnusedLines()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                // Character guids g1 and g2 map to Frank and Mary; the lines below name their
                // speakers by guid.
                project.Write("dialogue/Config.xml", "<Config><Character guid='g1' name='Frank' /><Character guid='g2' name='Mary' /></Config>");
                // In the SS_FRANK conversation, HELLO is Frank's line and BYE and GONE are Mary's.
                // The CS conversation's line has a speaker guid no character has.
                project.Write("dialogue/M1.dstar",
                    "<Mission><Conversation root='SS_FRANK' cutscene='false' random='false'><Line guid='g1' filename='HELLO' dialogue='Hello' />" +
                    "<Line guid='g2' filename='BYE' dialogue='Bye' /><Line guid='g2' filename='GONE' dialogue='Gone' /></Conversation>" +
                    "<Conversation root='CS'><Line guid='nobody' filename='CUT' dialogue='Cut' /></Conversation></Mission>");
                // The built pack holds HELLO, BYE and an UNUSED wave that no line names, all in
                // bank FRANK with voice FRANK. GONE has no wave.
                project.Write("audio/build/PC/BuiltWaves/SS_FRANK_PACK_FILE.xml",
                    "<Pack name='SS_FRANK'><Bank name='FRANK'><Tag name='voice' value='FRANK' /><Wave name='HELLO_01.WAV' /><Wave name='BYE_01.WAV' /><Wave name='UNUSED_01.WAV' /></Bank></Pack>");

                project.Plugin<DialogueIssues>("<Name>Dialogue</Name><DstarConfigPath>//depot/dialogue/Config.xml</DstarConfigPath>" +
                    "<DstarRootPath>//depot/dialogue/</DstarRootPath><BuiltWavesPath>//depot/audio/build/PC/BuiltWaves/</BuiltWavesPath>").DisplayResults(null, null);

                string report = PluginProject.Report("Dialogue Report");
                // BYE is Mary's line, but its wave is voiced FRANK.
                Assert.Contains("Wave voice name 'FRANK' doesn't match DStar character MARY: " + Path.Combine("SS_FRANK", "FRANK", "BYE_01.WAV"), report);
                // Only GONE is missing. The count of 1 shows the CS line isn't counted. The
                // missing line's path is root, upper-cased speaker and filename.
                Assert.Contains("Lines in DialogStar but not in Built Waves (1)" + Environment.NewLine + "SS_FRANK\\MARY\\GONE - \"Gone\"", report);
                Assert.Contains("Speech Waves in Built Waves but not in DialogStar (1)" + Environment.NewLine + Path.Combine("SS_FRANK", "FRANK", "UNUSED_01.WAV"), report);
            }
        }

        [Fact]
        public void LipsyncOldAnimsListsAnimsOlderThanTheirWaveOrWithout()
        {
            using (var project = new PluginProject())
            {
                // HELLO.anim is dated a day back, so it is older than HELLO.WAV written below.
                // GONE.anim has no wave. SHOT.anim, written now, must appear in neither list.
                File.SetLastWriteTimeUtc(project.Write("anim/lipsync/HELLO.anim", "old"), DateTime.UtcNow.AddDays(-1));
                project.Write("anim/lipsync/GONE.anim", "no wave");
                project.Write("anim/lipsync/SHOT.anim", "new");
                project.Write("audio/Waves/SS/HELLO.WAV", "wave");
                project.Open();

                var report = project.Plugin<LipsyncOldAnims>("<Name>Lipsync</Name><CustomAnimsPath>//depot/anim/lipsync/...</CustomAnimsPath><WavesPath>//depot/audio/Waves/...</WavesPath>");
                report.DisplayResults(null, null);
                // The report is read once, then the run is repeated. The final text lists each
                // file once, so a second run doesn't add to the first run's results.
                PluginProject.Report("Lipsync Report");
                // Run again from the menu, it starts afresh.
                report.DisplayResults(null, null);

                // The heading "Old Lipsync Anim Files" is taken out and the ends are trimmed. What
                // remains is the three sections in order, with None for no general errors.
                Assert.Equal(string.Join(Environment.NewLine, "Missing Waves", "//depot/anim/lipsync/GONE.anim", "Out of Date Custom Anim Files", "//depot/anim/lipsync/HELLO.anim", "General Errors", "None"),
                    PluginProject.Report("Lipsync Report").Replace("Old Lipsync Anim Files", string.Empty).Trim());
            }
        }

        [Fact]
        public void PedPlaceholderVoicesSortsPedsByVoiceGroup()
        {
            using (var project = new PluginProject())
            {
                project.Write("game/peds.meta", Peds);
                project.Open();

                project.Plugin<PedPlaceholderVoices>("<Name>Placeholders</Name><PedGameDataDepotPath>//depot/game/peds.meta</PedGameDataDepotPath>").DisplayResults(null, null);

                string report = PluginProject.Report("Placeholders Report");
                // Game_Only's COP_PVG is among the placeholder groups this section names, and the
                // count of 1 shows it is the only ped matched there.
                Assert.Contains("Peds with Placeholder Voices" + Environment.NewLine + "Peds matching PVGs: COP_PVG, FEMALE_PVG, MALE_BRAVE_PVG, MALE_COWARDLY_PVG, MALE_GANG_PVG" + Environment.NewLine + "Count: 1" + Environment.NewLine + "Game_Only", report);
                Assert.Contains("SILENT_PVG" + Environment.NewLine + "Count: 1" + Environment.NewLine + "A_C_Deer", report);
                // The last section, for the silent cutscene and multiplayer groups, matches no ped
                // and shows None.
                Assert.EndsWith("SILENT_CUTSCENE_PVG, SILENT_MP_PVG" + Environment.NewLine + "None", report);
            }
        }

        [Fact]
        public void PedUnusedAssetsComparesPedsVoiceGroupsAndVoices()
        {
            using (var project = new PluginProject())
            {
                project.Write("game/peds.meta", Peds);
                // PED_PVG names the voices FRANK and GHOST, LONE_PVG names none, and the race
                // group RACE_R2PVG points to PED_PVG.
                project.Write("game/objects/peds.xml",
                    "<Objects><PedVoiceGroups name='PED_PVG'><VoiceName>FRANK</VoiceName><VoiceName>GHOST</VoiceName></PedVoiceGroups><PedVoiceGroups name='LONE_PVG' />" +
                    "<PedRaceToPVG name='RACE_R2PVG'><PVG>PED_PVG</PVG></PedRaceToPVG></Objects>");
                // OLD_PACK_FILE.XML is listed but never written, and the Skip setting old_ names
                // its prefix in lower case.
                project.Write("speech/built/PACK_LIST.XML", "<PackList><PackFile>SS_PACK_FILE.XML</PackFile><PackFile>OLD_PACK_FILE.XML</PackFile></PackList>");
                // Both a Voice and a voice tag are read as voices: the asserts treat FRANK and
                // MARY as existing voices.
                project.Write("speech/built/SS_PACK_FILE.XML", "<Pack name='SS'><Bank name='B'><Tag name='Voice' value='FRANK' /><Tag name='voice' value='MARY' /></Bank></Pack>");
                project.Open();

                project.Plugin<PedUnusedAssets>("<Name>Unused</Name><GameObjectsDepotPath>//depot/game/objects</GameObjectsDepotPath><PedGameDataDepotPath>//depot/game/peds.meta</PedGameDataDepotPath>" +
                    "<BuiltWaves><DepotPath>//depot/speech/built/</DepotPath><PackListFileName>PACK_LIST.XML</PackListFileName><Skip>old_</Skip></BuiltWaves>").DisplayResults(null, null);

                // Line breaks become | so that each section can be matched as one string. Names
                // appear in lower case.
                string report = PluginProject.Report("Unused Report").Replace(Environment.NewLine, "|");
                // MARY is in no PVG. GHOST is in PED_PVG but has no voice. LONE_PVG is referenced
                // by no race and no ped. COP_PVG, MISSING_PVG and SILENT_PVG are named in
                // peds.meta but not defined, while PED_PVG and RACE_R2PVG are.
                Assert.Contains("Unreferenced Voices|Definition: Any voices that are not referenced by a PVG.|Count: 1|mary|", report);
                Assert.Contains("Invalid PVG Voice Referencers|Definition: Any voices that are referenced by a PVG, but where the voice doesn't exist.|Count: 1|ghost|", report);
                Assert.Contains("Unreferenced PVGs|Definition: Any PVGs that are not referenced by a PedRaceToPVG (unless referenced directly by peds.meta).|Count: 1|lone_pvg|", report);
                Assert.Contains("Invalid PVG Referencers|Definition: Any PVGs that are referenced in peds.meta, but where the PVG doesn't exist.|Count: 3|cop_pvg|missing_pvg|silent_pvg|", report);
            }
        }

        [Fact]
        public void PedWikiDiffComparesTheWikiPageWithTheGamesPeds()
        {
            using (var project = new PluginProject())
            {
                project.Write("game/peds.meta", Peds);
                // Only paragraphs of class name count as wiki peds, so Lost in a plain paragraph
                // isn't one. The written file path serves as the wiki's URI.
                string wiki = project.Write("wiki/Peds.html", "<html><body><p class=\"name\">A_M_Y_Frank</p><p class=\"name\">Wiki_Only</p><p>Lost</p></body></html>");
                project.Open();

                project.Plugin<PedWikiDiff>("<Name>Wiki</Name><PedWikiUri>" + wiki + "</PedWikiUri><PedGameDataDepotPath>//depot/game/peds.meta</PedGameDataDepotPath>").DisplayResults(null, null);

                string report = PluginProject.Report("Wiki Report").Replace(Environment.NewLine, "|");
                // The wiki has A_M_Y_Frank and Wiki_Only. The game counts 3 of the 5 peds:
                // A_M_Y_Frank, Game_Only and Lost, as the difference lists show. So A_C_Deer and
                // CS_Mary aren't counted.
                Assert.Contains("Peds in Wiki: 2|Peds in Game: 3|", report);
                Assert.Contains("Peds in Game but not in Wiki|Count: 2|game_only|lost|", report);
                Assert.Contains("Peds in Wiki but not in Game|Count: 1|wiki_only|", report);
            }
        }

        [Fact]
        public void XslReportTransformsTheWaveSlotsOfTheAudioConfig()
        {
            using (var project = new PluginProject())
            {
                // A schema with the two type names that the config objects use, and an empty pack
                // list.
                project.Write("audio/config/schema.xml", "<TypeDefinitions><TypeDefinition name='Slot'/><TypeDefinition name='WaveSlotsList'/></TypeDefinitions>");
                project.Write("audio/config/PACK_LIST.XML", "<PackList />");
                // The binary audio config holds a leading unsigned value, then two objects written
                // by WaveSlotDataTests' helpers: the slot list naming MUSIC, and the MUSIC slot
                // itself.
                using (var writer = new BinaryWriter(File.Create(Path.Combine(project.Depot, "audio", "config", "audioconfig.dat"))))
                {
                    writer.Write(2u);
                    WaveSlotDataTests.Object(writer, "WAVESLOTSLIST", "WaveSlotsList", WaveSlotDataTests.List("MUSIC"));
                    WaveSlotDataTests.Object(writer, "MUSIC", "Slot", WaveSlotDataTests.Slot("MUSIC", 1, 2, 1024, 0));
                }
                project.Open();

                // {DepotRoot} stands for the depot folder in local paths, beside the //depot path
                // of the binary config.
                project.Plugin<Rave.XslReport.XslReport>("<Name>Slots</Name><Platform>PC</Platform><Schema>{DepotRoot}/audio/config/schema.xml</Schema>" +
                    "<BuiltWavesPackListFile>{DepotRoot}/audio/config/PACK_LIST.XML</BuiltWavesPackListFile><AudioConfigPath>//depot/audio/config/audioconfig.dat</AudioConfigPath>" +
                    "<XslPath>{DepotRoot}/audio/Reports/WaveSlots.xsl</XslPath><Output>html</Output>").DisplayResults(null, null);

                // The slot's row shows its name and the 1024 passed to Slot.
                Assert.Contains("MUSIC\tSTREAM\t1024", PluginProject.Report("Slots Report"));
            }
        }

        [Fact]
        public void MarkerValidatorChecksTheWaveNamesOfItsPacks()
        {
            using (var project = new PluginProject())
            {
                project.Open();
                // The base names STEP and SHOT, one per line, go in the folder the plug-in's Dir
                // setting points to.
                string names = project.Write("names/steps.txt", "STEP\nSHOT");
                project.Waves.Do(ActionType.AddBank, project.Waves.Browser.GetEditorTreeView().GetPackNodes().Single(), name: "STEPS");
                BankNode bank = project.Waves.Node<BankNode>("SFX_SAMPLE\\STEPS");
                // STEP_01 and STEP_03 leave a gap at 02, and WALK has no base name.
                foreach (string wave in new[] { "STEP_01.WAV", "STEP_03.WAV", "WALK_01.WAV" })
                {
                    project.Waves.Do(ActionType.AddWave, bank, source: project.Waves.MakeWave(Path.Combine(project.Waves.Temp, wave), 100));
                }

                // Pack is given in lower case and still matches SFX_SAMPLE, as the results show.
                project.Plugin<MarkerValidator>("<Name>Names</Name><Dir>" + Path.GetDirectoryName(names) + "</Dir><Pack>sfx_sample</Pack>").DisplayResults(project.Waves.Browser, null);

                // The report's order is the sample's WEAPONS bank first, then STEPS. SHOT.WAV
                // lacks a variation number, and RELOAD has no base name. The missing-variation
                // message is matched exactly as the plug-in writes it.
                Assert.Equal(new[] { "Invalid name format: SFX_SAMPLE\\WEAPONS\\SHOT.WAV", "Base name not found: SFX_SAMPLE\\WEAPONS\\RELOAD.WAV",
                                     "Base name not found: SFX_SAMPLE\\STEPS\\WALK_01.WAV", "Missing varaition STEP_2in SFX_SAMPLE\\STEPS" },
                    PluginProject.Report("Names Report").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// The pending waves report, as the shipped plug-in list sets it up, of the pack chosen in
        /// its dialog; it opens the report with the system's program (cmd's start).
        /// </summary>
        [Fact]
        public void WavesXslReportShowsThePendingWavesOfTheChosenPack()
        {
            using (var project = new PluginProject())
            {
                // A text-output stylesheet that lists the name of every wave in the pack passed as
                // its pack parameter, each followed by a comma.
                project.Write("audio/Reports/Names.xsl",
                    "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:output method='text'/>" +
                    "<xsl:param name='pack'/><xsl:template match='/'><xsl:for-each select='//Pack[@name=$pack]//Wave'><xsl:value-of select='@name'/>,</xsl:for-each></xsl:template></xsl:stylesheet>");
                // A pending file for another pack, whose NOISE.WAV must not reach the report on
                // SFX_SAMPLE.
                project.Write("audio/build/PC/PendingWaves/OTHER.XML", "<PendingWaves><Pack name='OTHER' operation='add'><Bank name='B' operation='add'><Wave name='NOISE.WAV' operation='add' /></Bank></Pack></PendingWaves>");
                project.Open();
                string report = Path.Combine(project.Waves.Temp, "report.html");
                // A cmd script that walks its arguments to the last one and copies that file to
                // report.html. With its folder first on PATH, it is what the plug-in runs to open
                // the report.
                string cmd = project.Tool("cmd", "for last; do :; done; cp \"$last\" " + report);
                string path = Environment.GetEnvironmentVariable("PATH");
                // PATH is process-wide, so it is put back in finally even when an assert fails.
                Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(cmd) + Path.PathSeparator + path);
                try
                {
                    // The pack dialog's only list box is set to SFX_SAMPLE before OK is clicked.
                    using (new Dialogs(dialog =>
                    {
                        dialog.Controls.OfType<ListBox>().Single().SelectedItem = "SFX_SAMPLE";
                        return Dialogs.Click(dialog, "OK");
                    }))
                    {
                        project.Plugin<WavesXslReport>("<Name>Pending</Name><PendingWavesDirectory>{DepotRoot}/audio/build/PC/PendingWaves</PendingWavesDirectory>" +
                            "<XslPath>{DepotRoot}/audio/Reports/PendingWaves.xsl</XslPath><Platform>PC</Platform><OutputType>html</OutputType><PromptForPack>true</PromptForPack>")
                            .DisplayResults(project.Waves.Browser, null);
                    }
                    // The HTML report names the platform and the pack, and lists the sample's
                    // RELOAD.WAV.
                    string text = File.ReadAllText(report);
                    Assert.Contains("<h2>Pending Waves PC</h2>", text);
                    Assert.Contains("<td>SFX_SAMPLE</td>\n", text.Replace("\r\n", "\n"));
                    Assert.Contains("<td>RELOAD.WAV</td>", text);
                    Assert.DoesNotContain("NOISE", text);

                    // A stylesheet with text output gives a plain text report (txt, the default output type).
                    using (new Dialogs(dialog =>
                    {
                        dialog.Controls.OfType<ListBox>().Single().SelectedItem = "SFX_SAMPLE";
                        return Dialogs.Click(dialog, "OK");
                    }))
                    {
                        project.Plugin<WavesXslReport>("<Name>Names</Name><PendingWavesDirectory>{DepotRoot}/audio/build/PC/PendingWaves</PendingWavesDirectory>" +
                            "<XslPath>{DepotRoot}/audio/Reports/Names.xsl</XslPath><Platform>PC</Platform><PromptForPack>true</PromptForPack>")
                            .DisplayResults(project.Waves.Browser, null);
                    }
                    // The stylesheet's text output, in the pending file's wave order, is the whole
                    // copied report.
                    Assert.Equal("SHOT.WAV,RELOAD.WAV,", File.ReadAllText(report));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                }
            }
        }
    }
}
