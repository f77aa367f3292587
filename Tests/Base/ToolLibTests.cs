/*
 * Tests of the tool library: command-line options filling a configuration's properties and its
 * usage text, name hashing, the byte order of the binary writer and reader, and joining built-wave
 * pack files. Each test builds its input in memory or in temporary files, makes one library call
 * and asserts on the result.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using rage.ToolLib;
using rage.ToolLib.CmdLine;
using rage.ToolLib.WavesFiles;
using Xunit;

namespace Tests.Base
{
    public class ToolLibTests
    {
        /// <summary>
        /// Pack has no OptionalParameter attribute, so the tests expect it to be required. Count is
        /// optional with a DefaultValue of 3, and Client is optional with no default.
        /// </summary>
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
            // The option names are in mixed case, and STAY_OPEN_ON_ERROR has no property on
            // Config, yet both are expected to be accepted.
            var config = new Config(new[] { "-pack", "SFX", "-COUNT", "7", "-STAY_OPEN_ON_ERROR", "true" });
            Assert.Equal("SFX", config.Pack);
            Assert.Equal(7, config.Count);
            // Leaving out -COUNT should give the DefaultValue of 3.
            Assert.Equal(3, new Config(new[] { "-PACK", "A" }).Count);

            // Leaving out -PACK should throw. The message names it, and the usage shows required
            // options bare and optional ones in brackets.
            var missing = Assert.Throws<CommandLineConfiguration.ParameterException>(() => new Config(new[] { "-COUNT", "2" }));
            Assert.Contains("-PACK", missing.Message);
            Assert.Contains("-PACK <value>", missing.Usage);
            Assert.Contains("[-COUNT <value>]", missing.Usage);
            Assert.Contains("[-CLIENT <value>]", missing.Usage);
            // A value that isn't an integer, "x", is expected to throw as well.
            Assert.Throws<CommandLineConfiguration.ParameterException>(() => new Config(new[] { "-PACK", "a", "-COUNT", "x" }));
        }

        [Fact]
        public void HashIgnoresCaseAndSlashStyle()
        {
            // A backslash against a slash and a change of case should give the same key, while a
            // different name should give a different key.
            uint key = new Hash { Value = @"SFX\Bank" }.Key;
            Assert.Equal(key, new Hash { Value = "sfx/bank" }.Key);
            Assert.NotEqual(key, new Hash { Value = "sfx/bank2" }.Key);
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
                // The first byte of 0x01020304 is 1 in big-endian order and 4 in little-endian
                // order, which shows that the writer follows its flag.
                Assert.Equal(bigEndian ? (byte)1 : (byte)4, stream.ToArray()[0]);
                var reader = new rage.ToolLib.Reader.BinaryReader(stream, bigEndian);
                Assert.Equal(0x01020304u, reader.ReadUInt());
                Assert.Equal("ok", reader.ReadCString());
            }
        }

        [Fact]
        public void WavesFileCombinerJoinsThePacks()
        {
            using (var files = new TestFiles())
            {
                files.Write("A.xml", "<BuiltWaves><Pack name='A' /></BuiltWaves>");
                files.Write("B.xml", "<BuiltWaves><Pack name='B' /></BuiltWaves>");
                // The list names Missing.xml, which is never written. Expecting A and then B means
                // the combiner skips the missing entry and keeps the list's order.
                string list = files.Write("BuiltWaves_PACK_LIST.xml", "<Packs><PackFile>A.xml</PackFile><PackFile>Missing.xml</PackFile><PackFile>B.xml</PackFile></Packs>");
                string combined = new WavesFileCombiner().Run(list, files.Dir, null);
                Assert.Equal(new[] { "A", "B" }, XDocument.Load(combined).Root.Elements("Pack").Select(p => (string)p.Attribute("name")));
            }
        }
    }
}
