using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using rage;
using Rave.Instance;

namespace Rave.Utils
{
    /// <summary>
    /// The settings of the open project: the project list entry (name, asset server, depot), the
    /// project settings XML (platforms, wave paths) and the editor's RaveSettings.xml beside it:
    /// <code>
    /// &lt;RaveSettings&gt;
    ///   &lt;ObjectXmlPath&gt;//depot/audio/Objects/&lt;/ObjectXmlPath&gt;
    ///   &lt;PreviewFolder&gt;C:\Preview&lt;/PreviewFolder&gt;   (and the other single values by name)
    ///   &lt;PluginList&gt;//depot/audio/Plugins.xml&lt;/PluginList&gt;
    ///   &lt;MetadataTypes&gt;&lt;MetadataType Type="Sounds" DataPath="Sounds\" ...&gt;&lt;TypeDefinitions&gt;//depot/...xml&lt;/TypeDefinitions&gt;&lt;/MetadataType&gt;&lt;/MetadataTypes&gt;
    ///   &lt;MetadataFiles&gt;&lt;MetadataFile Name="Sounds" Type="Sounds" Episode="BASE" DataPath="Sounds\" ... /&gt;&lt;/MetadataFiles&gt;
    ///   &lt;BuildSets&gt;&lt;BuildSet name="All"&gt;&lt;Waves name="SFX" /&gt;&lt;/BuildSet&gt;&lt;/BuildSets&gt;
    ///   &lt;WaveAttributes&gt;&lt;Attribute&gt;DoNotBuild&lt;/Attribute&gt;&lt;/WaveAttributes&gt;  (WaveSlotAttributes, MuteSoloEnabledTypes alike)
    /// &lt;/RaveSettings&gt;
    /// </code>
    /// Depot paths ("//...") are turned into local paths through the asset manager.
    /// </summary>
    public static class Configuration
    {
        public const string RaveSettingsFileName = "RaveSettings.xml";

        private static XmlDocument ms_raveSettings;

        #region Project entry

        public static string ProjectName { get; private set; }
        public static string AssetServer { get; private set; }
        public static string AssetProject { get; private set; }
        public static string AssetUser { get; private set; }
        public static string AssetPassword { get; private set; }
        public static string DepotRoot { get; private set; }

        /// <summary>
        /// The depot path of the project settings XML.
        /// </summary>
        public static string ProjectSettingsAssetPath { get; private set; }

        #endregion

        #region Project settings

        public static audProjectSettings ProjectSettings { get; private set; }

        public static List<PlatformSetting> PlatformSettings
        {
            get { return ProjectSettings.GetPlatformSettings(); }
        }

        public static List<PlatformSetting> ActivePlatformSettings
        {
            get { return ProjectSettings.GetPlatformSettings().Where(platform => platform.IsActive).ToList(); }
        }

        /// <summary>
        /// The local wave folder of the current platform, ending in a separator.
        /// </summary>
        public static string PlatformWavePath
        {
            get { return WithSeparator(LocalPath(ProjectSettings.GetWaveInputPath())); }
        }

        /// <summary>
        /// The local path of the wave-slot settings XML.
        /// </summary>
        public static string WaveSlotFile
        {
            get { return LocalPath(ProjectSettings.GetWaveSlotSettings()); }
        }

        public static bool SetCurrentPlatformByTag(string platformTag)
        {
            return ProjectSettings.SetCurrentPlatformByTag(platformTag);
        }

        /// <summary>
        /// Puts the current platform in the path.
        /// </summary>
        public static string ResolvePath(string path)
        {
            return ProjectSettings.ResolvePath(path);
        }

        #endregion

        #region Editor settings

        /// <summary>
        /// The local root of the object banks, ending in a separator.
        /// </summary>
        public static string ObjectXmlPath { get; private set; }

        public static List<audMetadataType> MetadataTypes { get; private set; }
        public static List<audMetadataFile> MetadataFiles { get; private set; }
        public static List<audBuildSet> BuildSets { get; private set; }
        public static List<string> WaveAttributes { get; private set; }
        public static List<string> WaveSlotAttributes { get; private set; }
        public static List<string> MuteSoloEnabledTypes { get; private set; }

        /// <summary>
        /// The folder preview banks are built into; empty when there is none.
        /// </summary>
        public static string PreviewFolder { get; private set; }

        /// <summary>
        /// The folder, laid out as PACK\BANK\..., whose files the wave browser imports; empty
        /// when there is none.
        /// </summary>
        public static string WaveDropFolder { get; private set; }

        /// <summary>
        /// The sound type that wraps a sound, and the one made for a dropped wave.
        /// </summary>
        public static string SoundWrapperSoundType { get; private set; }
        public static string WaveWrapperSoundType { get; private set; }

        /// <summary>
        /// The wave builder program, and the depot folder of its tools.
        /// </summary>
        public static string WaveBuildPath { get; private set; }
        public static string WaveBuildToolsPath { get; private set; }

        /// <summary>
        /// The metadata compiler program, the folder it works in and the code root it writes to.
        /// </summary>
        public static string MetadataCompilerPath { get; private set; }
        public static string WorkingPath { get; private set; }
        public static string SoftRoot { get; private set; }

        public static bool IsProgrammerSupportEnabled { get; private set; }

        /// <summary>
        /// The local path of the plug-in list (Rave.Plugins.PluginList); empty when there is none.
        /// </summary>
        public static string PluginList { get; private set; }

        /// <summary>
        /// The first metadata file of the type (case ignored), or null.
        /// </summary>
        public static audMetadataFile GetMetadataFile(string metadataType)
        {
            return MetadataFiles.FirstOrDefault(file => string.Compare(file.Type, metadataType, true) == 0);
        }

        /// <summary>
        /// The local paths of the type definition files of a metadata type.
        /// </summary>
        public static string[] GetTypeDefinitionPaths(string metadataType)
        {
            return ms_raveSettings.DocumentElement.SelectNodes("MetadataTypes/MetadataType").Cast<XmlNode>()
                .Where(node => node.Attributes["Type"] != null && string.Compare(node.Attributes["Type"].Value, metadataType, true) == 0)
                .SelectMany(node => node.SelectNodes("TypeDefinitions").Cast<XmlNode>())
                .Select(node => LocalPath(node.InnerText)).ToArray();
        }

        #endregion

        /// <summary>
        /// Reads the settings of a project of the project list. The asset manager must be set,
        /// and the settings files must be in the local workspace.
        /// </summary>
        public static void Load(audProjectEntry project)
        {
            ProjectName = project.Name;
            AssetServer = project.AssetServer;
            AssetProject = project.AssetProject;
            AssetUser = project.UserName;
            AssetPassword = project.Password;
            DepotRoot = project.DepotRoot;
            ProjectSettingsAssetPath = project.ProjectSettings;

            string projectSettingsPath = LocalPath(project.ProjectSettings);
            ProjectSettings = new audProjectSettings(projectSettingsPath);

            ms_raveSettings = new XmlDocument();
            ms_raveSettings.Load(Path.Combine(Path.GetDirectoryName(projectSettingsPath), RaveSettingsFileName));
            XmlElement root = ms_raveSettings.DocumentElement;

            ObjectXmlPath = WithSeparator(LocalPath(Value(root, "ObjectXmlPath")));
            PreviewFolder = Value(root, "PreviewFolder");
            WaveDropFolder = Value(root, "WaveDropFolder");
            SoundWrapperSoundType = Value(root, "SoundWrapperSoundType");
            WaveWrapperSoundType = Value(root, "WaveWrapperSoundType");
            WaveBuildPath = LocalPath(Value(root, "WaveBuildPath"));
            WaveBuildToolsPath = Value(root, "WaveBuildToolsPath");
            MetadataCompilerPath = LocalPath(Value(root, "MetadataCompilerPath"));
            WorkingPath = LocalPath(Value(root, "WorkingPath"));
            SoftRoot = Value(root, "SoftRoot");
            IsProgrammerSupportEnabled = Value(root, "ProgrammerSupport").ToLower() == "true";
            PluginList = LocalPath(Value(root, "PluginList"));

            MetadataTypes = root.SelectNodes("MetadataTypes/MetadataType").Cast<XmlNode>().Select(node => new audMetadataType(node)).ToList();
            MetadataFiles = root.SelectNodes("MetadataFiles/MetadataFile").Cast<XmlNode>().Select(node => new audMetadataFile(node)).ToList();
            BuildSets = root.SelectNodes("BuildSets/BuildSet").Cast<XmlNode>().Select(node => new audBuildSet(node)).ToList();
            WaveAttributes = Values(root, "WaveAttributes");
            WaveSlotAttributes = Values(root, "WaveSlotAttributes");
            MuteSoloEnabledTypes = Values(root, "MuteSoloEnabledTypes");
        }

        private static string Value(XmlNode root, string name)
        {
            XmlNode node = root.SelectSingleNode(name);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        private static List<string> Values(XmlNode root, string listName)
        {
            return root.SelectNodes(listName + "/*").Cast<XmlNode>().Select(node => node.InnerText.Trim()).ToList();
        }

        private static string LocalPath(string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith("//") ? RaveInstance.AssetManager.GetLocalPath(path) : path;
        }

        private static string WithSeparator(string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\") || path.EndsWith("/"))
            {
                return path;
            }
            return path + Path.DirectorySeparatorChar;
        }
    }
}
