/*
 * Caches the output of a pipeline stage on local disk. The key is an MD5 digest of the input
 * package's properties, file names and types, and file contents or content hashes. Access computes
 * and remembers the key for an input and returns the stored output if an entry exists. Write later
 * stores the stage output under the key remembered for that same input object. Entries are written
 * to a uniquely named temporary folder and renamed into place, so a reader finds either a complete
 * entry or none, and the first entry stored for a key is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Solvitra.Audio.Data;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Keeps stage outputs in a local folder, one folder per input: its key is an MD5 of the input
    /// package's properties and of each file's name, type and properties (a file without a Hash
    /// property adds the MD5 of its bytes). Access computes the key before the stage changes the
    /// package, and Write stores the output under that key.
    /// </summary>
    public class CacheClient
    {
        /// <summary>
        /// Keys are held weakly per package object, so remembering a key does not keep the package
        /// alive. The key is tied to the object, not to its later contents.
        /// </summary>
        private readonly ConditionalWeakTable<Package, string> keys = new ConditionalWeakTable<Package, string>();

        /// <summary>
        /// All entries live under the user's temp folder, one subfolder per key.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Solvitra.Audio.Cache");

        /// <summary>
        /// The cached output for this input, or null.
        /// </summary>
        public CacheEntry Access(Package input)
        {
            string key = ComputeKey(input);
            // ConditionalWeakTable.Add throws for a key that is already present, so a key left by
            // an earlier Access of the same package is removed first.
            keys.Remove(input);
            keys.Add(input, key);
            string entryFolder = Path.Combine(folder, key);
            // package.xml marks a usable entry, and a folder without it counts as a miss.
            if (!File.Exists(Path.Combine(entryFolder, "package.xml")))
                return null;
            try
            {
                return new CacheEntry(input, ReadPackage(entryFolder));
            }
            catch (Exception)
            {
                // A corrupt or unreadable entry is treated as a miss, so the stage runs again.
                return null;
            }
        }

        public void Write(CacheEntry entry)
        {
            string key;
            if (!keys.TryGetValue(entry.Input, out key))
                key = ComputeKey(entry.Input);
            string entryFolder = Path.Combine(folder, key);
            if (Directory.Exists(entryFolder))
                return;

            // A GUID suffix gives each writer its own folder, so concurrent writes for one key
            // never mix their files.
            string tempFolder = entryFolder + "." + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(tempFolder);
            XElement root = new XElement("Package", PropertiesToXml(entry.Output.Properties));
            int index = 0;
            foreach (PackageFile file in entry.Output.Files)
            {
                file.LoadObject();
                // Blobs are named by position (0.bin, 1.bin and so on), and the XML records each
                // file's blob so reading restores the order.
                string blob = (index++) + ".bin";
                using (FileStream stream = File.Create(Path.Combine(tempFolder, blob)))
                    file.Object.SerializeToStream(stream, false);
                // kind stores the runtime type name, which ReadObject uses to choose the reader.
                root.Add(new XElement("File",
                    new XAttribute("name", file.ObjectName ?? ""),
                    new XAttribute("type", file.ObjectType ?? ""),
                    new XAttribute("kind", file.Object.GetType().Name),
                    new XAttribute("blob", blob),
                    PropertiesToXml(file.Properties)));
            }
            new XDocument(root).Save(Path.Combine(tempFolder, "package.xml"));
            try
            {
                // The rename publishes the finished entry in one step. If the target folder
                // already exists, the move fails.
                Directory.Move(tempFolder, entryFolder);
            }
            catch (IOException)
            {
                // Another worker stored the same entry first.
                Directory.Delete(tempFolder, true);
            }
        }

        private static string ComputeKey(Package package)
        {
            StringBuilder text = new StringBuilder();
            // Properties are sorted by ordinal key so that their dictionary order cannot change
            // the key. Files are taken in package order, so reordering them gives a different key.
            foreach (var property in package.Properties.OrderBy(p => p.Key, StringComparer.Ordinal))
                text.Append(property.Key).Append('=').Append(property.Value).Append('\n');
            foreach (PackageFile file in package.Files)
            {
                text.Append("file ").Append(file.ObjectName).Append('.').Append(file.ObjectType).Append('\n');
                foreach (var property in file.Properties.OrderBy(p => p.Key, StringComparer.Ordinal))
                    text.Append(property.Key).Append('=').Append(property.Value).Append('\n');
                // A file with a Hash property is identified by that property, which is already in
                // the text. Only a file without one adds the result of ComputeHash.
                if (!file.Properties.ContainsKey(PackageFile.HASH))
                    text.Append(file.ComputeHash()).Append('\n');
            }
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())).Select(b => b.ToString("x2")));
        }

        private static IEnumerable<XElement> PropertiesToXml(PackageProperties properties)
        {
            return properties.Select(p => new XElement("Property", new XAttribute("name", p.Key), new XAttribute("value", p.Value)));
        }

        private static void PropertiesFromXml(XElement element, PackageProperties properties)
        {
            foreach (XElement property in element.Elements("Property"))
                properties[property.Attribute("name").Value] = property.Attribute("value").Value;
        }

        private static Package ReadPackage(string entryFolder)
        {
            XElement root = XDocument.Load(Path.Combine(entryFolder, "package.xml")).Root;
            Package package = new Package();
            PropertiesFromXml(root, package.Properties);
            foreach (XElement fileElement in root.Elements("File"))
            {
                PackageFile file = new PackageFile
                {
                    ObjectName = fileElement.Attribute("name").Value,
                    ObjectType = fileElement.Attribute("type").Value
                };
                PropertiesFromXml(fileElement, file.Properties);
                byte[] data = File.ReadAllBytes(Path.Combine(entryFolder, fileElement.Attribute("blob").Value));
                // Each object is rebuilt from its bytes using the kind recorded when it was
                // written.
                file.Object = ReadObject(fileElement.Attribute("kind").Value, data);
                package.Files.Add(file);
            }

            // Container objects are stored by name hash only: give them back the names of the
            // package's files.
            foreach (PackageFile file in package.Files.Where(f => f.Object is PackageWaveContainer))
            {
                Container container = ((PackageWaveContainer)file.Object).Container;
                foreach (ContainerObject obj in container.Objects)
                {
                    // Each container object is matched to the package file whose name hashes to
                    // its NameHash. Objects with no match keep the name they were read with.
                    PackageFile named = package.Files.FirstOrDefault(f => new rage.ToolLib.Hash { Value = f.ObjectName }.Key == obj.NameHash);
                    if (named != null)
                        obj.Name = named.ObjectName;
                }
            }
            return package;
        }

        private static IPackageObject ReadObject(string kind, byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                switch (kind)
                {
                    case "PackageWaveObject": return PackageWaveObject.Read(reader);
                    case "PackageWaveMarkerObject": return PackageWaveMarkerObject.Read(reader);
                    case "PackageWaveFormatObject": return PackageWaveFormatObject.Read(reader);
                    case "PackageSeekTableObject":
                        // A seek table is a bare run of uints, so its length comes from the byte
                        // count. For example, 40 bytes give 10 entries, and any trailing 1 to 3
                        // bytes are ignored.
                        uint[] entries = new uint[data.Length / 4];
                        for (int i = 0; i < entries.Length; i++)
                            entries[i] = reader.ReadUInt32();
                        return new PackageSeekTableObject(entries);
                    case "PackageWaveContainer": return new PackageWaveContainer(Container.Deserialise(reader.BaseStream));
                    // Any other kind comes back as a generic object holding the raw bytes exactly
                    // as written.
                    default: return new PackageGenericObject(data);
                }
            }
        }
    }
}
