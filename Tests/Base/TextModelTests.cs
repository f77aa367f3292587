using System;
using System.Linq;
using LORVIVIO.Text.Model;
using Xunit;

namespace Tests.Base
{
    public class TextModelTests
    {
        private const string Listing = @"SESSION NAME:	Lines

T R A C K  L I S T I N G
TRACK NAME:	Franklin
COMMENTS:	first take
USER DELAY:	12 Samples
CHANNEL 	EVENT   	CLIP NAME      	START TIME    	END TIME      	DURATION      	STATE
1       	1       	FRA_LINE_01    	00:01.000     	01:02.500     	01:01.500     	Unmuted
1       	2       	FRA_LINE_02    	bad           	00:05.000     	00:01.000     	Muted
TRACK NAME:	Lamar
CHANNEL 	EVENT   	CLIP NAME      	START TIME    	END TIME      	DURATION      	STATE
2       	1       	LAM_LINE_01    	00:10.000     	00:11.000     	00:01.000     	Unmuted

M A R K E R S  L I S T I N G
TRACK NAME:	NotATrack
";

        [Fact]
        public void TrackListingsAreReadFromARecordingSessionFile()
        {
            using (var files = new TestFiles())
            {
                var listings = new TrackListings();
                listings.LoadRecordingFile(files.Write("session.txt", Listing));

                Assert.Equal(new[] { "Franklin", "Lamar" }, listings.Tracks.Select(t => t.Name));
                Track franklin = listings.Tracks[0];
                Assert.Equal("first take", franklin.Comments);
                Assert.Equal(12, franklin.UserDelaySamples);
                Assert.Equal(new[] { "FRA_LINE_01", "FRA_LINE_02" }, franklin.RecordedData.Select(d => d.ClipName));
                LineRecordedData first = franklin.RecordedData[0];
                Assert.Equal(new TimeSpan(0, 0, 1, 2, 500), first.EndDateTime.Value.TimeOfDay);
                Assert.Equal("Unmuted", first.State);
                Assert.Null(franklin.RecordedData[1].StartDateTime);
                Assert.Equal(2, listings.Tracks[1].RecordedData.Single().Channel);
            }
        }

        [Fact]
        public void CharacterMappingsMapSpeakersAndUndo()
        {
            var configurations = new DialogueConfigurations();
            Guid franklin = Guid.NewGuid(), voice = Guid.NewGuid(), other = Guid.NewGuid();
            configurations.Characters.Add(new DialogueCharacter(franklin, "Franklin", voice));
            var dialogue = new Dialogue("a.dlg", configurations);
            var mappings = new CharacterMappings(dialogue);
            Assert.False(dialogue.UndoEngine.CanUndo);

            mappings.AddOrModifyMapping(franklin, 3, Guid.Empty);
            Assert.Equal(3, mappings.GetSpeakerFromCharacterId(franklin));
            Assert.Equal(voice, mappings.GetVoiceIdFromCharacterId(franklin));
            Assert.False(mappings.IsCharacterMapped(Guid.Empty));

            mappings.AddOrModifyMapping(other, 3, Guid.Empty);
            Assert.False(mappings.IsCharacterMapped(franklin));
            dialogue.UndoEngine.Undo();
            Assert.True(mappings.IsCharacterMapped(franklin));
            Assert.Equal((int)SpeechSpeaker.Unspecified, mappings.GetSpeakerFromCharacterId(other));
        }
    }
}
