using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

namespace MetadataLib
{
    /// <summary>
    /// Reads a compiled metadata file. Layout, numbers in the platform's byte order: uint object
    /// count, then per object its name and its type name (each nul-terminated ASCII), a uint byte
    /// count and the object's compiled bytes. With a schema (a type definitions XML file), every
    /// object's type must be one of its TypeDefinition names.
    /// </summary>
    public class MetadataFile
    {
        public MetadataFile(string path, bool bigEndian, string schemaPath)
        {
            using (FileStream stream = File.OpenRead(path))
                Load(stream, bigEndian, schemaPath);
        }

        public IList<MetadataObject> Objects { get; private set; }

        /// <summary>
        /// Objects by name; a later object of the same name replaces an earlier one.
        /// </summary>
        public IDictionary<string, MetadataObject> ObjectLookup { get; private set; }

        private void Load(Stream stream, bool bigEndian, string schemaPath)
        {
            HashSet<string> knownTypes = null;
            if (!string.IsNullOrEmpty(schemaPath))
            {
                knownTypes = new HashSet<string>(XDocument.Load(schemaPath).Descendants("TypeDefinition")
                    .Select(type => (string)type.Attribute("name")));
            }

            Objects = new List<MetadataObject>();
            ObjectLookup = new Dictionary<string, MetadataObject>();
            BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, bigEndian);
            uint count = reader.ReadUInt();
            for (uint i = 0; i < count; i++)
            {
                string name = reader.ReadCString();
                string typeName = reader.ReadCString();
                if (knownTypes != null && !knownTypes.Contains(typeName))
                    throw new Exception("Object " + name + " has type " + typeName + ", which the schema does not define");
                MetadataObject obj = new MetadataObject(name, typeName, reader.ReadBytes((int)reader.ReadUInt(), false));
                Objects.Add(obj);
                ObjectLookup[name] = obj;
            }
        }
    }
}
