using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests.Base
{
    public class GeneratorTests
    {
        [Fact]
        public void CutsceneSoundsAreGeneratedFromBuiltWaves()
        {
            var builtWaves = XDocument.Parse(@"<BuiltWaves><Pack name='CUTSCENES'>
  <Bank name='INTRO_MASTERED'><Wave builtName='INTRO_LEFT.WAV' sourceSize='96000' sourceSampleRate='48000' /></Bank>
  <Bank name='INTRO'><Tag name='Sound.Category' value='MUSIC' /><Wave builtName='INTRO.C.WAV' sourceSize='48000' sourceSampleRate='48000' /></Bank>
</Pack></BuiltWaves>");
            var generator = new CutsceneSoundGenerator.CutsceneSoundGenerator();
            Assert.True(generator.Init(null, null, null, null));
            XElement objects = generator.Generate(null, builtWaves).Root;

            XElement set = objects.Elements("SoundSet").Single();
            Assert.Equal("CUTSCENES_INTRO_SET", (string)set.Attribute("name"));
            Assert.Equal(new[] { "Mastered", "basic" }, set.Elements("Sounds").Select(s => (string)s.Element("Name")));
            XElement mastered = objects.Elements("StreamingSound").First();
            Assert.Equal("cutscenes_intro_mastered", (string)mastered.Attribute("name"));
            Assert.Equal("CUTSCENES", (string)mastered.Element("Category"));
            Assert.Equal("1000", (string)mastered.Element("Duration"));
            Assert.Equal("MUSIC", (string)objects.Elements("StreamingSound").Last().Element("Category"));
            Assert.Equal("307", (string)objects.Elements("SimpleSound").First().Element("Pan"));
            Assert.Equal("yes", (string)objects.Elements("SimpleSound").Last().Element("SpeakerMask").Element("FrontCenter"));
        }
    }
}
