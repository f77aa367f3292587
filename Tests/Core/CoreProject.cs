using System;
using System.IO;
using System.Linq;
using System.Xml;
using rage;
using Rave;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Objects.Templates;
using Rave.Types.Waves;
using Xunit;

// The tests run one at a time: they share RaveInstance, the asset manager the factory made last
// and the remote-control port 48000, and Mono (6.8) can crash in native code (g_str_hash) when
// test classes start in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Core
{
    /// <summary>
    /// A depot holding the sample project (stubs/SampleProject) and the banks a test writes,
    /// with its workspace.
    /// </summary>
    public sealed class CoreProject : IDisposable
    {
        /// <summary>
        /// The repository root (the folder of Rave.slnx).
        /// </summary>
        internal static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        private readonly string m_root = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));

        public CoreProject()
        {
            Copy(Path.Combine(Root, "stubs", "SampleProject", "audio"), Path.Combine(Depot, "audio"));
            File.Copy(Path.Combine(Root, "stubs", "SampleDepot", "depot", "audio", "ProjectSettings.xml"), Path.Combine(Depot, "audio", "ProjectSettings.xml"));
        }

        private static string FindRoot(string folder)
        {
            return File.Exists(Path.Combine(folder, "Rave.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder));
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
        /// Writes a file into the depot (a path below the depot root, before Open).
        /// </summary>
        public string Write(string path, string text)
        {
            string full = Path.Combine(Depot, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        /// <summary>
        /// The project's entry in a project list: this depot, this workspace, the sample's settings.
        /// </summary>
        public string Entry
        {
            get
            {
                return "<Project name='Sample'><AssetServer>" + Depot + "</AssetServer><AssetProject>audio</AssetProject><UserName>tester</UserName>" +
                       "<DepotRoot>" + Workspace + "</DepotRoot><ProjectSettings>//depot/audio/ProjectSettings.xml</ProjectSettings></Project>";
            }
        }

        /// <summary>
        /// Copies the rest of the sample depot (stubs/SampleDepot: waves, wave-slot settings, the
        /// pending waves) into the depot (before Open).
        /// </summary>
        public void AddSampleDepot()
        {
            string from = Path.Combine(Root, "stubs", "SampleDepot", "depot", "audio");
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("ProjectSettings.xml")))
            {
                string to = Path.Combine(Depot, "audio", file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
        }

        /// <summary>
        /// Forgets the banks, objects and type definitions an earlier project left in RaveInstance.
        /// </summary>
        internal static void Clear()
        {
            RaveInstance.ObjectLookupTables.Clear();
            RaveInstance.AllBankManagers.Clear();
            RaveInstance.AllTypeDefinitions.Clear();
            RaveInstance.CheckedOutBanks.Clear();
            Template.TemplateLookupTables.Clear();
            WaveManager.WaveRefs.Clear();
        }

        /// <summary>
        /// Opens the project as the editor's start does (EditorStart), with all of the depot got.
        /// </summary>
        public void Open()
        {
            Clear();
            var project = new XmlDocument();
            project.LoadXml(Entry);
            EditorStart.LoadConfiguration(new audProjectEntry(project.DocumentElement));
            RaveInstance.AssetManager.GetLatest("//depot/...", true);
            EditorStart.LoadTypeDefinitions();
            EditorStart.LoadBanks();
            RaveInstance.TempCompiler = RaveInstance.XmlBankCompiler;
        }

        public IObjectInstance Find(string name)
        {
            return RaveInstance.ObjectLookupTables.Values.Select(table => table.ContainsKey(name) ? table[name] : null).FirstOrDefault(o => o != null);
        }

        public IObjectBank Bank(string type, string name)
        {
            return RaveInstance.AllBankManagers[type].FindObjectBankByName(name);
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
            // A bank checked out leaves its original in the temp folder, under its path in capitals.
            string originals = Path.GetTempPath() + m_root.ToUpper();
            if (Directory.Exists(originals))
            {
                Directory.Delete(originals, true);
            }
        }

        private static void Copy(string from, string to)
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
    }
}
