// Stand-in for the maker's metadata compiler library (rage.Compiler): compiles the objects of
// object bank documents by their type definitions into a plain layout:
//   u32 object count, then per object: name and type name (nul-terminated ASCII),
//   u32 data size, data (each field in definition order: u8/s8/bit/tristate 1 byte, u16/s16/f16
//   2 bytes, u32/s32/enum 4 bytes, f32 float, anything else the u32 hash of its text; a
//   repeating composite writes a u32 count before its entries).
// Objects whose type has no definition (template instances) are reported through LoggedError.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using rage.Enums;
using rage.Templates;
using rage.ToolLib;
using rage.ToolLib.Logging;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace rage.Compiler
{
    public class MetaDataCompiler : IMetaDataCompiler
    {
        private readonly ILog m_log;
        private readonly Func<ITypeDefinitions> m_typeDefinitions;

        public MetaDataCompiler(ILog log, Func<ITypeDefinitions> typeDefinitions)
        {
            m_log = log;
            m_typeDefinitions = typeDefinitions;
        }

        public event Action<string, string, bool> LoggedError;
        public event Action<string, Exception> LoggedException;

        public string Version
        {
            get { return "1"; }
        }

        public ITemplateManager CreateTemplateManager()
        {
            return new TemplateManager();
        }

        public void Compile(IList<DocumentEntry> documents, ToolLib.Writer.BinaryWriter writer, audMetadataFile metadataFile, int schemaVersion, EnumRuntimeMode runtimeMode, string nameTablePath, bool editMode)
        {
            ITypeDefinitions typeDefinitions = m_typeDefinitions();
            var compiled = new List<KeyValuePair<XElement, byte[]>>();
            foreach (DocumentEntry entry in documents)
            {
                foreach (XElement objectElement in entry.Document.Root.Elements())
                {
                    string context = entry.DocumentPath + ": " + (string)objectElement.Attribute("name");
                    ITypeDefinition typeDefinition = typeDefinitions.FindTypeDefinition(objectElement.Name.LocalName);
                    if (typeDefinition == null)
                    {
                        OnError(context, "No type definition for " + objectElement.Name.LocalName);
                        continue;
                    }
                    try
                    {
                        var data = new MemoryStream();
                        var dataWriter = new ToolLib.Writer.BinaryWriter(data, writer.IsBigEndian);
                        WriteFields(dataWriter, objectElement, typeDefinition.Fields, typeDefinitions);
                        dataWriter.BinWriter.Flush();
                        compiled.Add(new KeyValuePair<XElement, byte[]>(objectElement, data.ToArray()));
                    }
                    catch (Exception exception)
                    {
                        if (LoggedException != null)
                        {
                            LoggedException(context, exception);
                        }
                    }
                }
            }

            writer.Write((uint)compiled.Count);
            foreach (KeyValuePair<XElement, byte[]> pair in compiled)
            {
                writer.WriteCString((string)pair.Key.Attribute("name"));
                writer.WriteCString(pair.Key.Name.LocalName);
                writer.Write((uint)pair.Value.Length);
                writer.BinWriter.Write(pair.Value);
            }
            writer.BinWriter.Flush();

            if (nameTablePath != null)
            {
                File.WriteAllLines(nameTablePath, compiled.Select(pair => (string)pair.Key.Attribute("name")).ToArray());
            }
            if (m_log != null)
            {
                m_log.Information("Compiled " + compiled.Count + " objects of " + metadataFile.Name);
            }
        }

        private void OnError(string context, string message)
        {
            if (m_log != null)
            {
                m_log.Error(context + ": " + message);
            }
            if (LoggedError != null)
            {
                LoggedError(context, message, true);
            }
        }

        private static void WriteFields(ToolLib.Writer.BinaryWriter writer, XElement parent, IEnumerable<IFieldDefinition> fields, ITypeDefinitions typeDefinitions)
        {
            foreach (IFieldDefinition field in fields)
            {
                var composite = field as ICompositeFieldDefinition;
                if (composite == null)
                {
                    XElement element = parent.Element(field.Name);
                    WriteValue(writer, field, element != null ? element.Value : field.DefaultValue ?? string.Empty, typeDefinitions);
                }
                else if (composite.MaxOccurs == 1)
                {
                    WriteFields(writer, parent.Element(field.Name) ?? new XElement(field.Name), composite.Fields, typeDefinitions);
                }
                else
                {
                    List<XElement> entries = parent.Elements(field.Name).ToList();
                    writer.Write((uint)entries.Count);
                    foreach (XElement entry in entries)
                    {
                        WriteFields(writer, entry, composite.Fields, typeDefinitions);
                    }
                }
            }
        }

        private static void WriteValue(ToolLib.Writer.BinaryWriter writer, IFieldDefinition field, string text, ITypeDefinitions typeDefinitions)
        {
            text = text.Trim();
            switch (field.TypeName)
            {
                case "u8":
                    writer.Write((byte)Number(text));
                    break;
                case "s8":
                    writer.Write((sbyte)Number(text));
                    break;
                case "bit":
                    writer.Write((byte)(IsYes(text) ? 1 : 0));
                    break;
                case "tristate":
                    writer.Write((byte)(IsYes(text) ? 1 : text == "no" || text == "false" ? 0 : 2));
                    break;
                case "u16":
                case "f16":
                    writer.Write((ushort)Number(text));
                    break;
                case "s16":
                    writer.Write((short)Number(text));
                    break;
                case "u32":
                    writer.Write((uint)Number(text));
                    break;
                case "s32":
                    writer.Write((int)Number(text));
                    break;
                case "f32":
                    writer.Write((float)Number(text));
                    break;
                case "enum":
                    var simple = field as ISimpleFieldDefinition;
                    var enumDefinition = simple == null ? null : typeDefinitions.FindEnumDefinition(simple.EnumName);
                    int index = enumDefinition == null ? -1 : Array.FindIndex(enumDefinition.Values, value => value.ValueName == text);
                    writer.Write(Math.Max(index, 0));
                    break;
                default:
                    writer.Write(string.IsNullOrEmpty(text) ? 0u : new Hash { Value = text }.Key);
                    break;
            }
        }

        private static bool IsYes(string text)
        {
            return text == "yes" || text == "true" || text == "1";
        }

        private static double Number(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
