using System;
using System.IO;
using System.Linq;
using System.Xml;
using rage;
using rage.ToolLib.Logging;
using Rave.AssetManager;
using Rave.Instance;
using Rave.Metadata;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Rave.Types.Objects.Templates;
using Rave.Types.Waves;
using Rave.Utils;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;

namespace Tests.Core
{
    /// <summary>
    /// A depot holding the sample project's settings and type definitions (stubs/SampleProject)
    /// and the banks a test writes, opened the way the editor's start opens a project: settings,
    /// type definitions, lookup tables, template then object banks, references.
    /// </summary>
    public sealed class CoreProject : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));

        public CoreProject()
        {
            string sample = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(sample, "Rave.slnx")))
            {
                sample = Path.GetDirectoryName(sample);
            }
            Copy(Path.Combine(sample, "stubs", "SampleProject", "audio"), Path.Combine(Depot, "audio"));
            File.Copy(Path.Combine(sample, "stubs", "SampleDepot", "depot", "audio", "ProjectSettings.xml"), Path.Combine(Depot, "audio", "ProjectSettings.xml"));
        }

        public string Depot
        {
            get { return Path.Combine(m_root, "depot"); }
        }

        public string Workspace
        {
            get { return Path.Combine(m_root, "ws"); }
        }

        /// <summary>
        /// Writes a bank into the depot under audio/Objects.
        /// </summary>
        public void WriteBank(string path, string objects)
        {
            string full = Path.Combine(Depot, "audio", "Objects", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, objects);
        }

        public void Open()
        {
            RaveInstance.ObjectLookupTables.Clear();
            RaveInstance.AllBankManagers.Clear();
            RaveInstance.AllTypeDefinitions.Clear();
            RaveInstance.CheckedOutBanks.Clear();
            Template.TemplateLookupTables.Clear();
            WaveManager.WaveRefs.Clear();

            RaveInstance.AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, Depot, "audio", "tester", string.Empty, Workspace);
            RaveInstance.AssetManager.GetLatest("//depot/...", true);
            RaveInstance.RaveAssetManager = new RaveAssetManager();
            RaveInstance.RaveAssetManager.SetAssetManager(RaveInstance.AssetManager);

            var projects = new XmlDocument();
            projects.LoadXml("<Projects><Project name='Sample'><AssetServer>" + Depot + "</AssetServer><AssetProject>audio</AssetProject><UserName>tester</UserName>" +
                             "<DepotRoot>" + Workspace + "</DepotRoot><ProjectSettings>//depot/audio/ProjectSettings.xml</ProjectSettings></Project></Projects>");
            Configuration.Load(new audProjectEntry(projects.DocumentElement.FirstChild));

            foreach (audMetadataType metadataType in Configuration.MetadataTypes)
            {
                RaveInstance.AllTypeDefinitions[metadataType.Type] = new Rave.TypeDefinitions.TypeDefinitions(Configuration.GetTypeDefinitionPaths(metadataType.Type), null);
            }
            foreach (audMetadataFile metadataFile in Configuration.MetadataFiles)
            {
                RaveInstance.ObjectLookupTables[new ObjectLookupId(metadataFile.Type, metadataFile.Episode)] = new System.Collections.Generic.Dictionary<string, IObjectInstance>();
            }
            RaveInstance.XmlBankCompiler = new XmlBankMetaDataCompiler(new XmlLog(new NullLogWriter(), new ContextStack(), "tests"), Configuration.ProjectSettings);
            RaveInstance.TempCompiler = RaveInstance.XmlBankCompiler;

            foreach (audMetadataType metadataType in Configuration.MetadataTypes.Where(type => type.TemplatePath != string.Empty))
            {
                var templates = new XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers);
                Load(templates, metadataType.TemplatePath, metadataType.Type, BankTypes.TemplateBank);
                RaveInstance.AllBankManagers[metadataType.Type + "_TEMPLATE"] = templates;
            }
            foreach (audMetadataType metadataType in Configuration.MetadataTypes)
            {
                var objects = new XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers);
                Load(objects, metadataType.DataPath, metadataType.Type, BankTypes.ObjectBank);
                RaveInstance.AllBankManagers[metadataType.Type] = objects;
            }
            foreach (IXmlBankManager manager in RaveInstance.AllBankManagers.Values)
            {
                manager.ComputeReferences();
            }
        }

        private static void Load(XmlBankManager manager, string dataPath, string type, BankTypes bankType)
        {
            string path = Path.Combine(Configuration.ObjectXmlPath, dataPath.Replace('\\', Path.DirectorySeparatorChar));
            manager.LoadBanks(path, "BASE", type, RaveInstance.AllTypeDefinitions[type], bankType);
        }

        public IObjectInstance Find(string name)
        {
            return RaveInstance.ObjectLookupTables.Values.Select(table => table.ContainsKey(name) ? table[name] : null).FirstOrDefault(o => o != null);
        }

        public IObjectBank Bank(string type, string name)
        {
            return RaveInstance.AllBankManagers[type].FindObjectBankByName(name);
        }

        internal static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }
    }
}
