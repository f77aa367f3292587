using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using rage.ToolLib;
using WaveSlotDataLib;
using Xunit;

namespace Tests.Generators
{
    public class WaveSlotDataTests
    {
        private static void Object(BinaryWriter writer, string name, string type, byte[] data)
        {
            writer.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
            writer.Write((uint)data.Length);
            writer.Write(data);
        }

        private static byte[] Slot(string name, uint id, byte loadType, uint headerSize, uint staticBank)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(new Hash { Value = name }.Key);
            writer.Write(id);
            writer.Write(new byte[] { loadType, 0, 0, 0 });
            foreach (uint value in new uint[] { 4096, headerSize, staticBank, 2048, 65536 })
                writer.Write(value);
            return stream.ToArray();
        }

        [Fact]
        public void SlotsComeOutInListOrderWithTheirStaticBanks()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "schema.xml"), "<TypeDefinitions><TypeDefinition name='Slot'/><TypeDefinition name='WaveSlotsList'/></TypeDefinitions>");
            File.WriteAllText(Path.Combine(dir, "BuiltWaves_PACK_LIST.xml"), "<PackList><PackFile>P_PACK_FILE.XML</PackFile></PackList>");
            File.WriteAllText(Path.Combine(dir, "P_PACK_FILE.XML"), "<Pack name='P'><Bank name='B'/></Pack>");

            var list = new MemoryStream();
            var listWriter = new BinaryWriter(list);
            foreach (uint value in new uint[] { 2, 0, 0, new Hash { Value = "MUSIC" }.Key, new Hash { Value = "SPEECH_1" }.Key })
                listWriter.Write(value);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(dir, "audioconfig.dat"))))
            {
                writer.Write(3u);
                Object(writer, "SPEECH_1", "Slot", Slot("SPEECH_1", 2, 1, 512, 0));
                Object(writer, "WAVESLOTSLIST", "WaveSlotsList", list.ToArray());
                Object(writer, "MUSIC", "Slot", Slot("MUSIC", 1, 2, 1024, new Hash { Value = @"P\B" }.Key));
            }

            XDocument slots = new WaveSlotDataGenerator(Path.Combine(dir, "schema.xml"), Path.Combine(dir, "BuiltWaves_PACK_LIST.xml"), false, Path.Combine(dir, "audioconfig.dat")).Run();

            Assert.Equal(new[] { "MUSIC", "SPEECH_1" }, slots.Descendants("Slot").Select(s => s.Element("Name").Value));
            XElement music = slots.Descendants("Slot").First();
            Assert.Equal("STREAM", music.Element("LoadType").Value);
            Assert.Equal("1024", (string)music.Element("Size").Attribute("value"));
            Assert.Equal(@"P\B", music.Element("StaticBank").Value);
            Assert.Null(slots.Descendants("Slot").Last().Element("StaticBank"));
        }
    }
}
