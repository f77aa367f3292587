using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using rage.ToolLib;
using rage.ToolLib.CmdLine;
using rage.ToolLib.Encryption;
using rage.ToolLib.WavesFiles;
using Xunit;

namespace Tests.Base
{
    public class ToolLibTests
    {
        private class Config : CommandLineConfiguration
        {
            public Config(string[] args) : base(args) { }

            [Description("the pack to build")]
            public string Pack { get; set; }

            [Description("how many"), OptionalParameter, DefaultValue(3)]
            public int Count { get; set; }

            [OptionalParameter]
            public string Client { get; set; }
        }

        [Fact]
        public void CommandLineFillsPropertiesAndReportsUsage()
        {
            var config = new Config(new[] { "-pack", "SFX", "-COUNT", "7", "-STAY_OPEN_ON_ERROR", "true" });
            Assert.Equal("SFX", config.Pack);
            Assert.Equal(7, config.Count);
            Assert.Equal(3, new Config(new[] { "-PACK", "" }).Count);

            var missing = Assert.Throws<CommandLineConfiguration.ParameterException>(() => new Config(new[] { "-COUNT", "2" }));
            Assert.Contains("-PACK", missing.Message);
            Assert.Contains("-PACK <value>", missing.Usage);
            Assert.Contains("[-COUNT <value>]", missing.Usage);
            Assert.Contains("[-CLIENT <value>]", missing.Usage);
            Assert.Throws<CommandLineConfiguration.ParameterException>(() => new Config(new[] { "-PACK", "a", "-COUNT", "x" }));
        }

        private enum Token { Name, OutputType }

        [Fact]
        public void EnumParsing()
        {
            Assert.Equal(Token.OutputType, Enum<Token>.Parse("outputtype"));
            Assert.Throws<System.ArgumentException>(() => Enum<Token>.Parse("outputtype", false));
            Assert.Equal(Token.Name, Enum<Token>.TryParse("outputtype", false, Token.Name));
            Assert.Equal(Token.Name, Enum<Token>.TryParse("5", true, Token.Name));
            Assert.Null(Enum<Token>.TryParse("nothing", true));
        }

        [Fact]
        public void HashIgnoresCaseAndSlashStyle()
        {
            uint key = new Hash { Value = @"SFX\Bank" }.Key;
            Assert.Equal(key, new Hash { Value = "sfx/bank" }.Key);
            Assert.NotEqual(key, new Hash { Value = "sfx/bank2" }.Key);
        }

        [Fact]
        public void EncrypterIsKeyedAndKeepsLength()
        {
            byte[] plain = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            byte[] data = (byte[])plain.Clone();
            Assert.Same(data, EncrypterFactory.Create("").Encrypt(data, true));
            Assert.Equal(plain, data);

            byte[] a = EncrypterFactory.Create("key-a").Encrypt(plain, false);
            Assert.Equal(40, a.Length);
            Assert.NotEqual(plain, a);
            Assert.NotEqual(a, EncrypterFactory.Create("key-b").Encrypt(plain, false));
            EncrypterFactory.Create("key-a").Encrypt(a, true);
            Assert.Equal(plain, a);
        }

        [Fact]
        public void BinaryReaderFollowsTheWritersByteOrder()
        {
            foreach (bool bigEndian in new[] { false, true })
            {
                var stream = new MemoryStream();
                var writer = new rage.ToolLib.Writer.BinaryWriter(stream, bigEndian);
                writer.Write(0x01020304u);
                writer.WriteCString("ok");
                stream.Position = 0;
                Assert.Equal(bigEndian ? (byte)1 : (byte)4, stream.ToArray()[0]);
                var reader = new rage.ToolLib.Reader.BinaryReader(stream, bigEndian);
                Assert.Equal(0x01020304u, reader.ReadUInt());
                Assert.Equal("ok\0", reader.ReadCString());
            }
        }

        [Fact]
        public void KeyValueStringsAndSortedSets()
        {
            var values = Utility.ParseKeyValueString("VOLUME=-60, duration=0.5;flag");
            Assert.Equal("-60", values["volume"]);
            Assert.Equal("0.5", values["DURATION"]);
            Assert.Equal(string.Empty, values["flag"]);

            var set = new ObservableSortedSet<string>();
            int changes = 0;
            set.CollectionChanged += (s, e) => changes++;
            set.Add("b");
            set.Add("a");
            set.Add("a");
            Assert.Equal(new[] { "a", "b" }, set.ToArray());
            Assert.Equal(2, changes);
        }

        [Fact]
        public void WavesFileCombinerJoinsThePacks()
        {
            using (var files = new TestFiles())
            {
                files.Write("A.xml", "<BuiltWaves><Pack name='A' /></BuiltWaves>");
                files.Write("B.xml", "<BuiltWaves><Pack name='B' /></BuiltWaves>");
                string list = files.Write("BuiltWaves_PACK_LIST.xml", "<Packs><PackFile>A.xml</PackFile><PackFile>Missing.xml</PackFile><PackFile>B.xml</PackFile></Packs>");
                string combined = new WavesFileCombiner().Run(list, files.Dir, null);
                Assert.Equal(new[] { "A", "B" }, XDocument.Load(combined).Root.Elements("Pack").Select(p => (string)p.Attribute("name")));
            }
        }
    }
}
