/*
 * Checks how XmlBuiltWavesInfo.updateBuiltWaves merges a pending pack into a built-waves document.
 * Added, removed and modified waves, banks and tags are written into the built document, and their
 * operation attributes are dropped. The banks touched are reported as modified or deleted, keyed
 * by their pack\bank path. Applied entries are taken out of the pending pack, while one that
 * cannot be applied stays there and yields a message.
 */
using System.Linq;
using System.Xml.Linq;
using Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor;
using Xunit;

namespace Tests.Builder
{
    public class MergeTests
    {
        /// <summary>
        /// Each test builds a fresh document so one test's merge never reaches another: pack P with
        /// a samplerate tag and banks B1 and B2 of one wave each.
        /// </summary>
        private static XmlBuiltWavesInfo Built()
        {
            return new XmlBuiltWavesInfo(XDocument.Parse(
                "<BuiltWaves><Pack name='P'><Tag name='samplerate' value='22050'/>" +
                "<Bank name='B1'><Wave name='a.wav' sourceSize='4'/></Bank>" +
                "<Bank name='B2'><Wave name='c.wav' sourceSize='4'/></Bank></Pack></BuiltWaves>"));
        }

        [Fact]
        public void AddRemoveAndModifyMergeIntoTheBuiltWaves()
        {
            XmlBuiltWavesInfo built = Built();
            XDocument pending = XDocument.Parse(
                "<PendingWaves><Pack name='P'>" +
                "<Bank name='B1'><Wave name='b.wav' operation='add' sourceSize='10'/><Wave name='a.wav' operation='remove'/></Bank>" +
                "<Bank name='B2' operation='remove'/>" +
                "<Bank name='B3'><Wave name='d.wav' operation='modify'/></Bank></Pack></PendingWaves>");

            // Merges in place and also edits the pending element, so both documents are checked
            // afterwards.
            var messages = built.updateBuiltWaves(pending.Root.Element("Pack"));

            XElement b1 = built.Document.Descendants("Bank").Single(b => (string)b.Attribute("name") == "B1");
            Assert.Equal(new[] { "b.wav" }, b1.Elements("Wave").Select(w => (string)w.Attribute("name")));
            Assert.Equal("10", (string)b1.Element("Wave").Attribute("sourceSize"));
            Assert.Null(b1.Element("Wave").Attribute("operation"));
            // B1 is modified by its add and remove; B3 is not listed because its only entry could
            // not be applied.
            Assert.Equal(new[] { @"P\B1" }, built.getModifiedBanks().Keys);
            Assert.Equal(new[] { @"P\B2" }, built.getDeletedBanks().Keys);
            Assert.DoesNotContain(built.Document.Descendants("Bank"), b => (string)b.Attribute("name") == "B2");

            // The modify of a wave that was never built stays pending, with a warning.
            Assert.Single(messages);
            Assert.Equal(new[] { "d.wav" }, pending.Descendants("Wave").Select(w => (string)w.Attribute("name")));
        }

        [Fact]
        public void ATagChangedOnThePackRebuildsEveryBankBelow()
        {
            XmlBuiltWavesInfo built = Built();
            XDocument pending = XDocument.Parse("<PendingWaves><Pack name='P'><Tag name='samplerate' value='32000' operation='modify'/></Pack></PendingWaves>");

            built.updateBuiltWaves(pending.Root.Element("Pack"));

            // A tag on the pack reaches every bank below it, so both banks are listed; sorting
            // keeps the check off the dictionary's order.
            Assert.Equal(new[] { @"P\B1", @"P\B2" }, built.getModifiedBanks().Keys.OrderBy(k => k));
            Assert.Equal("32000", (string)built.Document.Descendants("Tag").Single().Attribute("value"));
            // Once applied, the tag leaves the pending pack, which is left with no children.
            Assert.Empty(pending.Root.Elements());
        }
    }
}
