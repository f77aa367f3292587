/*
 * Writes compiled metadata for Slot and WaveSlotsList objects into audioconfig.dat, then checks
 * that the wave slot data generator lists the slots in the list's order. Object writes one object
 * record. Slot and List build its payload through Data, which runs a BinaryWriter over a memory
 * stream and returns the bytes.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using rage.ToolLib;
using Tests.Base;
using WaveSlotDataLib;
using Xunit;

namespace Tests.Generators
{
    public class WaveSlotDataTests
    {
        /// <summary>
        /// An object of compiled metadata (MetadataLib.MetadataFile): its name and type, its size and bytes.
        /// </summary>
        internal static void Object(BinaryWriter writer, string name, string type, byte[] data)
        {
            // Name and type are ASCII, each ended by a zero byte, followed by the payload length
            // as a uint. For "MUSIC" and "Slot" that is 6 + 5 = 11 bytes of text.
            writer.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
            writer.Write((uint)data.Length);
            writer.Write(data);
        }

        /// <summary>
        /// A Slot object's data.
        /// </summary>
        internal static byte[] Slot(string name, uint id, byte loadType, uint headerSize, uint staticBank)
        {
            return Data(writer =>
            {
                // The payload is the name's hash, the id, the load type padded to four bytes, then
                // five uints: 4096, headerSize, staticBank, 2048, 65536. That is 32 bytes,
                // little-endian.
                writer.Write(new Hash { Value = name }.Key);
                writer.Write(id);
                writer.Write(new byte[] { loadType, 0, 0, 0 });
                foreach (uint value in new uint[] { 4096, headerSize, staticBank, 2048, 65536 })
                    writer.Write(value);
            });
        }

        /// <summary>
        /// A WaveSlotsList object's data: the slots in their order.
        /// </summary>
        internal static byte[] List(params string[] slots)
        {
            return Data(writer =>
            {
                // The payload is the slot count, two zero uints, then one hash per slot name. Two
                // slots give 5 × 4 = 20 bytes.
                foreach (uint value in new uint[] { (uint)slots.Length, 0, 0 }.Concat(slots.Select(slot => new Hash { Value = slot }.Key)))
                    writer.Write(value);
            });
        }

        private static byte[] Data(System.Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream));
            return stream.ToArray();
        }

        /// <summary>
        /// The slots of the compiled metadata, in the slot list's order, with their sizes,
        /// load types and static banks.
        /// </summary>
        [Fact]
        public void SlotsComeOutInListOrderWithTheirStaticBanks()
        {
            using (var files = new TestFiles())
            {
                string schema = files.Write("schema.xml", "<TypeDefinitions><TypeDefinition name='Slot'/><TypeDefinition name='WaveSlotsList'/></TypeDefinitions>");
                string packList = files.Write("BuiltWaves_PACK_LIST.xml", "<PackList><PackFile>P_PACK_FILE.XML</PackFile></PackList>");
                files.Write("P_PACK_FILE.XML", "<Pack name='P'><Bank name='B'/></Pack>");
                string config = Path.Combine(files.Dir, "audioconfig.dat");
                using (var writer = new BinaryWriter(File.Create(config)))
                {
                    // The object count, 3, comes first.
                    writer.Write(3u);
                    // SPEECH_1 is written first, but the list names MUSIC first, and the output
                    // must follow the list.
                    Object(writer, "SPEECH_1", "Slot", Slot("SPEECH_1", 2, 1, 512, 0));
                    Object(writer, "WAVESLOTSLIST", "WaveSlotsList", List("MUSIC", "SPEECH_1"));
                    // MUSIC's static bank is the hash of P\B, the pack P and bank B named through
                    // the pack list. SPEECH_1 passes 0.
                    Object(writer, "MUSIC", "Slot", Slot("MUSIC", 1, 2, 1024, new Hash { Value = @"P\B" }.Key));
                }

                XDocument slots = new WaveSlotDataGenerator(schema, packList, false, config).Run();

                Assert.Equal(new[] { "MUSIC", "SPEECH_1" }, slots.Descendants("Slot").Select(s => s.Element("Name").Value));
                XElement music = slots.Descendants("Slot").First();
                // Load type 2 reads as STREAM.
                Assert.Equal("STREAM", music.Element("LoadType").Value);
                // The headerSize of 1024 shows as the slot's Size.
                Assert.Equal("1024", (string)music.Element("Size").Attribute("value"));
                Assert.Equal(@"P\B", music.Element("StaticBank").Value);
                // SPEECH_1's static bank of 0 gives no StaticBank element.
                Assert.Null(slots.Descendants("Slot").Last().Element("StaticBank"));
            }
        }
    }
}
