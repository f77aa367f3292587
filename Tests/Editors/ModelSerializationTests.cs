/*
 * Round-trips generated sound models through XML with the ModelLib extensions DeserializeToModel
 * and SerialializeToNode. An envelope sound is read, edited, written back into its own document
 * and read again. A context sound shows the defaults taken for missing fields and the yes/no
 * writing of tri-states and bits. A sine curve is written and read under a German culture, and a
 * sound set's list is shown to report an item's change only while it holds the item.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using ModelLib;
using ModelLib.Extentions;
using ModelLib.Types;
using Models;
using Xunit;

namespace Tests.Editors
{
    public class ModelSerializationTests
    {
        /// <summary>
        /// Holds an attribute on a value, an object reference, repeated list items (one negative,
        /// one with an extra field), nested outputs with points, and a Notes element that must
        /// survive saving.
        /// </summary>
        private const string EnvelopeXml =
            "<Objects><GraphicalEnvelopeSound name=\"ENV\" folder=\"envelopes\">" +
            "<Volume overrideParent=\"yes\">-600</Volume>" +
            "<SoundRef>CHILD</SoundRef>" +
            "<HoldLoopCount>2</HoldLoopCount>" +
            "<ShouldStopChildren>no</ShouldStopChildren>" +
            "<InputParams><Time>10</Time></InputParams><InputParams><Time>20</Time></InputParams>" +
            "<InputParams><Time>-1</Time></InputParams><InputParams><Time>40</Time><Variable>v</Variable></InputParams>" +
            "<Outputs><Destination>kEnvelopeSoundPitch</Destination><OutputRange><Min>0</Min><Max>0.5</Max></OutputRange>" +
            "<Phases><TransformPoints><x>0</x><y>0.25</y></TransformPoints><TransformPoints><x>1</x><y>1</y></TransformPoints>" +
            "<BezierPoints><x>0.5</x><y>0.625</y></BezierPoints></Phases></Outputs>" +
            "<Notes>kept as written</Notes>" +
            "</GraphicalEnvelopeSound></Objects>";

        [Fact]
        public void EnvelopeSoundSavedAndLoadedAgainIsUnchanged()
        {
            var document = new XmlDocument();
            document.LoadXml(EnvelopeXml);
            var node = document.DocumentElement.FirstChild;

            var sound = node.DeserializeToModel<GraphicalEnvelopeSound>();
            Assert.Equal("CHILD", sound.SoundRef.Reference);
            Assert.Equal(TriState.False, sound.ShouldStopChildren);
            // Each InputParams element becomes one list item in document order, with -1 read as a
            // plain number.
            Assert.Equal(new[] { 10, 20, -1, 40 }, sound.InputParams.Select(p => p.Time));
            var phase = sound.Outputs.Single().Phases.Single();
            Assert.Equal(0.25f, phase.TransformPoints[0].y);

            // Only this field is changed, so the saved node must show 15 and keep everything else.
            sound.InputParams[0].Time = 15;
            var saved = sound.SerialializeToNode();
            // The node is written into the document it was read from, not into a new one.
            Assert.Same(document, saved.OwnerDocument);
            Assert.Equal("ENV", saved.Attributes["name"].Value);
            Assert.Equal("yes", saved["Volume"].Attributes["overrideParent"].Value);
            Assert.Equal("kept as written", saved["Notes"].InnerText);

            var loaded = saved.DeserializeToModel<GraphicalEnvelopeSound>();
            Assert.Equal(new[] { 15, 20, -1, 40 }, loaded.InputParams.Select(p => p.Time));
            Assert.Equal("v", loaded.InputParams[3].Variable);
            Assert.Equal(-600, loaded.Volume);
            Assert.Equal(EnvelopeSoundMode.kEnvelopeSoundPitch, loaded.Outputs[0].Destination);
            Assert.Equal(0.5f, loaded.Outputs[0].OutputRange.Max);
            var loadedPhase = loaded.Outputs[0].Phases[0];
            Assert.Equal(new[] { 0.25f, 1f }, loadedPhase.TransformPoints.Select(p => p.y));
            Assert.Equal(0.625f, loadedPhase.BezierPoints.Single().y);
        }

        [Fact]
        public void MissingFieldsTakeTheirDefaultsAndFlagsAreWrittenYesOrNo()
        {
            var document = new XmlDocument();
            document.LoadXml("<ContextSound name=\"CTX\"><InvertPhase>yes</InvertPhase></ContextSound>");

            var context = document.DocumentElement.DeserializeToModel<ContextSound>();
            // Only InvertPhase is in the XML, so every other value is a default; Mute shows a
            // tri-state defaulting to Unset rather than False.
            Assert.Equal(-1, context.Pan);
            Assert.Equal(CrossfadeType.CROSSFADE_TYPE_EQUAL_POWER, context.CrossfadeType);
            Assert.Equal(TriState.False, context.DynamicSwitchingEnabled);
            Assert.Equal(TriState.True, context.InvertPhase);
            Assert.Equal(TriState.Unset, context.Mute);

            context.DefaultSound = new ObjectRef { Reference = "CTX_default" };
            context.SpeakerMask = new Sound.SpeakerMaskDefinition { FrontLeft = Bit.True };
            var saved = context.SerialializeToNode();
            Assert.Equal("CTX_default", saved["DefaultSound"].InnerText);
            // A False tri-state is written as "no" and True as "yes", while Unset writes no
            // element at all.
            Assert.Equal("no", saved["DynamicSwitchingEnabled"].InnerText);
            Assert.Equal("yes", saved["InvertPhase"].InnerText);
            Assert.Null(saved["Mute"]);
            Assert.Equal("CROSSFADE_TYPE_EQUAL_POWER", saved["CrossfadeType"].InnerText);
            // The mask's bits are all written, an unset one as "no".
            Assert.Equal("yes", saved["SpeakerMask"]["FrontLeft"].InnerText);
            Assert.Equal("no", saved["SpeakerMask"]["FrontRight"].InnerText);
        }

        [Fact]
        public void NumbersAreWrittenAndReadInvariantCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German uses a comma as decimal separator, so the "0.1" below and the values read
            // back show the model ignores the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var curve = new SineCurve { StartPhase = 0.1f, VerticalScaling = 1234.5f };
                var saved = curve.SerialializeToNode();
                Assert.Equal("SineCurve", saved.Name);
                Assert.Equal("0.1", saved["StartPhase"].InnerText);

                var loaded = saved.DeserializeToModel<SineCurve>();
                Assert.Equal(0.1f, loaded.StartPhase);
                Assert.Equal(1234.5f, loaded.VerticalScaling);
            }
            finally
            {
                // Restored in finally so a failing assert cannot leave the culture changed for
                // later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ListReportsAChangeOfOneOfItsItems()
        {
            var sounds = new SoundSet().Sounds;
            var entry = new SoundSet.SoundsDefinition();
            sounds.Add(entry);
            var changes = 0;
            // The handler is attached after the add so the add itself is not counted.
            sounds.CollectionChanged += (sender, e) => changes++;

            entry.Name = "A";
            sounds.Remove(entry);
            entry.Name = "B";

            // The rename while the item is in the list and its removal count; the rename after
            // removal raises nothing.
            Assert.Equal(2, changes);
        }
    }
}
