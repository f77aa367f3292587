/*
 * Tests two metadata generators. Each takes a built-waves pack XML document and returns an
 * XDocument of objects: one for cutscene sounds, one for radio track ids. Init must be called
 * before Generate. The tests pass null wherever a source or path is not used.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.Generators
{
    public class GeneratorTests
    {
        /// <summary>
        /// A cutscene's banks (the mastered one and the plain one) make its sound set, a
        /// streaming sound per bank as long as its longest wave and a simple sound per wave, panned
        /// or sent to a speaker by its name; tags set the sounds' fields.
        /// </summary>
        [Fact]
        public void CutsceneSoundGeneratorMakesSetsAndSoundsFromBanks()
        {
            // INTRO_MASTERED has one wave of 96000 bytes at 48000 Hz. INTRO has a 48000-byte wave
            // and a tag that sets Volume to -3.5.
            XDocument builtWaves = XDocument.Parse(
                "<Pack name='CUTS'>" +
                "<Bank name='INTRO_MASTERED'><Wave builtName='SPEECH.LEFT.WAV' sourceSize='96000' sourceSampleRate='48000'/></Bank>" +
                "<Bank name='INTRO'><Tag name='Sound.Volume' value='-3.5'/><Wave builtName='AMB.C.WAV' sourceSize='48000' sourceSampleRate='48000'/></Bank>" +
                "</Pack>");
            var generator = new CutsceneSoundGenerator.CutsceneSoundGenerator();
            Assert.True(generator.Init(null, null, null, null));

            XElement objects = generator.Generate(null, builtWaves).Root;

            XElement set = objects.Elements("SoundSet").Single();
            Assert.Equal("CUTSCENES_INTRO_SET", (string)set.Attribute("name"));
            // The set is named from the bank INTRO. The mastered stream is listed first under the
            // name "Mastered", the plain one second under "basic".
            Assert.Equal(new[] { "cuts_intro_mastered:Mastered", "cuts_intro:basic" }, set.Elements("Sounds").Select(s => s.Element("Sound").Value + ":" + s.Element("Name").Value));
            XElement mastered = objects.Elements("StreamingSound").Single(s => (string)s.Attribute("name") == "cuts_intro_mastered");
            // For a source size of 96000 at 48000 Hz, the duration comes out as 1000.
            Assert.Equal("1000", mastered.Element("Duration").Value);
            Assert.Equal("CUTSCENES", mastered.Element("Category").Value);
            // The tag value -3.5 is written as -350, that is, times 100.
            Assert.Equal("-350", objects.Elements("StreamingSound").Single(s => (string)s.Attribute("name") == "cuts_intro").Element("Volume").Value);
            XElement left = objects.Elements("SimpleSound").Single(s => (string)s.Attribute("name") == "intro_mastered_speech.left");
            Assert.Equal("307", left.Element("Pan").Value);
            // BankName is the pack and bank names, lower-cased and joined by a backslash.
            Assert.Equal(@"cuts\intro_mastered", left.Element("WaveRef").Element("BankName").Value);
            // The ".C" part of AMB.C.WAV sets FrontCenter in the speaker mask.
            Assert.Equal("yes", objects.Elements("SimpleSound").Single(s => (string)s.Attribute("name") == "intro_amb.c").Element("SpeakerMask").Element("FrontCenter").Value);
        }

        [Fact]
        public void RadioTrackIdGeneratorListsMarkersPerBank()
        {
            // The markers are not in time order, and the last BEAT marker has no value after the
            // colon.
            XDocument builtWaves = XDocument.Parse(
                "<Pack name='R'><Bank name='B'><Wave name='T.WAV'><Chunk name='MARKERS'>" +
                "<Marker timeMs='200'>TRACKID:7</Marker><Marker timeMs='100'>TRACKID:5</Marker><Marker timeMs='300'>BEAT:4</Marker><Marker timeMs='50'>BEAT:</Marker>" +
                "</Chunk></Wave></Bank></Pack>");
            var generator = new rage.RadioTrackIdGenerator();
            generator.Init(null, null, null, null);

            XElement objects = generator.Generate(null, builtWaves).Root;

            // Both object names use the hash of "R_B" (pack and bank) as eight hex digits, with
            // the prefix RTT_ for track ids and RTB_ for beats.
            string hash = new rage.ToolLib.Hash { Value = "R_B" }.Key.ToString("X8");
            XElement text = objects.Elements("RadioTrackTextIds").Single(e => (string)e.Attribute("name") == "RTT_" + hash);
            // Track ids come out sorted by time: 100 ms with id 5 before 200 ms with id 7.
            Assert.Equal(new[] { "100:5", "200:7" }, text.Elements("TextId").Select(t => t.Element("OffsetMs").Value + ":" + t.Element("TextId").Value));
            XElement beats = objects.Elements("RadioTrackTextIds").Single(e => (string)e.Attribute("name") == "RTB_" + hash);
            // Only the 300 ms BEAT:4 is the first beat entry. The output holds exactly one Warning
            // element.
            Assert.Equal("300", beats.Element("TextId").Element("OffsetMs").Value);
            Assert.Single(objects.Elements("Warning"));

            // Init is run again with "nobeats", after which no RTB_ object is produced.
            generator.Init(null, null, null, null, "nobeats");
            Assert.DoesNotContain(generator.Generate(null, builtWaves).Root.Elements(), e => ((string)e.Attribute("name") ?? "").StartsWith("RTB_"));
        }
    }
}
