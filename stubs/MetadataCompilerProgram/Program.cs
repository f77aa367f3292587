// Stand-in for the maker's metadata compiler program, which the build manager runs for metadata
// data and code builds:
//   MetadataCompiler.exe -project <project settings> -metadata <type> -platform <tag>
//       -workingpath <workspace root> -logformat XML [-cl <changelist>] [-runtimemode dev|release]
//       [-codeoutput true [-softroot <code root>] [-nameSpace <namespace>]]
// Depot paths (//<depot>/a/b) are read as <workspace root>/a/b. The editor's settings
// (RaveSettings.xml beside the project settings) name the type's banks, templates, type
// definitions and output files. A data build compiles the banks of each metadata file of the type
// through the compiler library stand-in (stubs/MetadataCompiler) into <OutputFile><version> for
// the platform, with the object names in <OutputFile><version>.nametable; a code build writes a
// header with a struct per type to <code root><CodePath>. The answer on standard output:
//   <MetadataCompilerOutput>
//     <Text>...</Text>
//     <CompilerError file=".." type=".." object="..">message</CompilerError>
//     <Exception file=".." object="..">message</Exception>
//     <Summary><ObjectsCompiled/><Errors/><Exceptions/><Warnings/><AverageObjectSize/><LargestObjectSize name=".."/></Summary>
//   </MetadataCompilerOutput>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using rage;
using rage.Compiler;
using rage.Enums;
using rage.Templates;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace MetadataCompiler
{
    public static class Program
    {
        private static readonly XElement ms_output = new XElement("MetadataCompilerOutput");
        private static readonly Dictionary<string, string> ms_objectTypes = new Dictionary<string, string>();
        private static string ms_workingPath;
        private static int ms_errors;
        private static int ms_exceptions;

        public static int Main(string[] args)
        {
            var summary = new XElement("Summary");
            try
            {
                var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    options[args[i].TrimStart('-')] = args[i + 1];
                }
                ms_workingPath = Option(options, "workingpath");
                string projectSettingsPath = Local(Option(options, "project"));
                var projectSettings = new audProjectSettings(projectSettingsPath);
                projectSettings.SetCurrentPlatformByTag(Option(options, "platform"));
                var raveSettings = new XmlDocument();
                raveSettings.Load(Path.Combine(Path.GetDirectoryName(projectSettingsPath), "RaveSettings.xml"));

                string type = Option(options, "metadata");
                XmlNode typeNode = raveSettings.SelectNodes("RaveSettings/MetadataTypes/MetadataType").Cast<XmlNode>()
                    .First(node => string.Compare(node.Attributes["Type"].Value, type, true) == 0);
                var metadataType = new audMetadataType(typeNode);
                var typeDefinitions = new Rave.TypeDefinitions.TypeDefinitions(typeNode.SelectNodes("TypeDefinitions").Cast<XmlNode>().Select(node => Local(node.InnerText.Trim())).ToArray(), null);

                if (Option(options, "codeoutput") == "true")
                {
                    WriteCode(typeDefinitions, metadataType, Option(options, "softroot"), Option(options, "nameSpace"));
                }
                else
                {
                    string objectPath = Local(raveSettings.SelectSingleNode("RaveSettings/ObjectXmlPath").InnerText.Trim());
                    var runtimeMode = Option(options, "runtimemode") == "release" ? EnumRuntimeMode.rmodRelease : EnumRuntimeMode.rmodDev;
                    var objectSizes = new List<KeyValuePair<string, uint>>();
                    foreach (XmlNode fileNode in raveSettings.SelectNodes("RaveSettings/MetadataFiles/MetadataFile"))
                    {
                        var metadataFile = new audMetadataFile(fileNode);
                        if (string.Compare(metadataFile.Type, type, true) == 0)
                        {
                            objectSizes.AddRange(Compile(typeDefinitions, metadataFile, metadataType, objectPath, projectSettings, runtimeMode));
                        }
                    }

                    if (objectSizes.Count > 0)
                    {
                        KeyValuePair<string, uint> largest = objectSizes.OrderByDescending(entry => entry.Value).First();
                        summary.Add(new XElement("ObjectsCompiled", objectSizes.Count),
                                    new XElement("AverageObjectSize", (uint)objectSizes.Average(entry => entry.Value)),
                                    new XElement("LargestObjectSize", new XAttribute("name", largest.Key), largest.Value));
                    }
                }
            }
            catch (Exception exception)
            {
                ms_exceptions++;
                ms_output.Add(new XElement("Exception", exception.Message));
            }

            summary.Add(new XElement("Errors", ms_errors), new XElement("Exceptions", ms_exceptions), new XElement("Warnings", 0));
            ms_output.Add(summary);
            Console.Out.Write(ms_output.ToString());
            return ms_errors + ms_exceptions > 0 ? 1 : 0;
        }

        private static string Option(Dictionary<string, string> options, string name)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static string Local(string path)
        {
            path = path.Replace('\\', '/');
            if (path.StartsWith("//"))
            {
                int depotEnd = path.IndexOf('/', 2);
                path = Path.Combine(ms_workingPath, depotEnd < 0 ? string.Empty : path.Substring(depotEnd + 1));
            }
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The sizes of the objects compiled, by name.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, uint>> Compile(ITypeDefinitions typeDefinitions, audMetadataFile metadataFile, audMetadataType metadataType, string objectPath, audProjectSettings projectSettings, EnumRuntimeMode runtimeMode)
        {
            var templates = new TemplateManager();
            string templatePath = Path.Combine(objectPath, metadataType.TemplatePath.Replace('\\', Path.DirectorySeparatorChar));
            if (metadataType.TemplatePath != string.Empty && Directory.Exists(templatePath))
            {
                foreach (string file in XmlFiles(templatePath))
                {
                    templates.Load(XDocument.Load(file));
                }
            }

            var documents = new List<DocumentEntry>();
            foreach (string file in XmlFiles(Path.Combine(objectPath, metadataFile.DataPath.Replace('\\', Path.DirectorySeparatorChar))))
            {
                XDocument document = XDocument.Load(file);
                templates.Process(document);
                foreach (XElement objectElement in document.Root.Elements())
                {
                    ms_objectTypes[(string)objectElement.Attribute("name") ?? string.Empty] = objectElement.Name.LocalName;
                }
                documents.Add(new DocumentEntry { Document = document, DocumentPath = file });
            }

            var compiler = new MetaDataCompiler(null, () => typeDefinitions);
            compiler.LoggedError += (context, message, unused) => Report("CompilerError", context, message, ref ms_errors);
            compiler.LoggedException += (context, exception) => Report("Exception", context, exception.Message, ref ms_exceptions);

            string outputPath = Local(projectSettings.ResolvePath(metadataFile.OutputFile)) + compiler.Version;
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
            using (var stream = File.Create(outputPath))
            {
                var writer = new rage.ToolLib.Writer.BinaryWriter(stream, projectSettings.GetCurrentPlatform().IsBigEndian);
                compiler.Compile(documents, writer, metadataFile, 0, runtimeMode, outputPath + ".nametable", false);
            }
            ms_output.Add(new XElement("Text", "Wrote " + outputPath));

            return new MetadataLib.MetadataFile(outputPath, projectSettings.GetCurrentPlatform().IsBigEndian, null).Objects
                .Select(obj => new KeyValuePair<string, uint>(obj.Name, (uint)obj.Data.Length)).ToList();
        }

        private static IEnumerable<string> XmlFiles(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(file => string.Compare(Path.GetExtension(file), ".xml", true) == 0);
        }

        private static void Report(string kind, string context, string message, ref int count)
        {
            count++;
            int split = context.LastIndexOf(": ", StringComparison.Ordinal);
            string objectName = split < 0 ? string.Empty : context.Substring(split + 2);
            string type;
            ms_output.Add(new XElement(kind,
                                       new XAttribute("file", split < 0 ? context : context.Substring(0, split)),
                                       new XAttribute("type", ms_objectTypes.TryGetValue(objectName, out type) ? type : string.Empty),
                                       new XAttribute("object", objectName),
                                       message));
        }

        private static void WriteCode(ITypeDefinitions typeDefinitions, audMetadataType metadataType, string softRoot, string nameSpace)
        {
            if (string.IsNullOrEmpty(metadataType.CodePath))
            {
                ms_output.Add(new XElement("Text", "No code path for " + metadataType.Type));
                return;
            }

            var code = new StringBuilder();
            code.AppendLine("// " + metadataType.TypeNotUpper + " metadata types, written by the metadata compiler");
            code.AppendLine("namespace " + (string.IsNullOrEmpty(nameSpace) ? "rage" : nameSpace) + " {");
            foreach (ITypeDefinition typeDefinition in typeDefinitions.ObjectTypes)
            {
                // The fields of a type include those it inherits.
                code.AppendLine("struct " + typeDefinition.Name + " {");
                WriteFields(code, typeDefinition.Fields, "\t");
                code.AppendLine("};");
            }
            code.AppendLine("}");

            string path = Local(softRoot + metadataType.CodePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, code.ToString());
            ms_output.Add(new XElement("Text", "Wrote " + path));
        }

        private static void WriteFields(StringBuilder code, IEnumerable<IFieldDefinition> fields, string indent)
        {
            foreach (IFieldDefinition field in fields)
            {
                var composite = field as ICompositeFieldDefinition;
                if (composite == null)
                {
                    code.AppendLine(indent + field.TypeName + " " + field.Name + ";");
                }
                else
                {
                    code.AppendLine(indent + "struct {");
                    WriteFields(code, composite.Fields, indent + "\t");
                    code.AppendLine(indent + "} " + field.Name + (composite.MaxOccurs == 1 ? ";" : "[" + composite.MaxOccurs + "];"));
                }
            }
        }
    }
}
