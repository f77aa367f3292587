namespace Rave.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using global::Rave.Plugins.Infrastructure.Interfaces;
    using global::Rave.Instance;

    /// <summary>
    /// Load .NET assemblies and cache IOC plugins.
    /// </summary>
    public class PluginManager : IPluginManager
    {
        /// <summary>
        /// The editor plugins.
        /// </summary>
        private readonly List<IRAVEEditorPlugin> m_editorPlugins;

        /// <summary>
        /// The game object browser plugins.
        /// </summary>
        private readonly List<IRAVEObjectBrowserPlugin> m_objectBrowserPlugins;

        /// <summary>
        /// The game object editor plugins.
        /// </summary>
        private readonly Dictionary<string, Type> m_objectEditorPlugins;

        /// <summary>
        /// The game object editor XML.
        /// </summary>
        private readonly Dictionary<string, XmlNode> m_objectEditorPluginXml;

        /// <summary>
        /// The report plugins.
        /// </summary>
        private readonly List<IRAVEReportPlugin> m_reportPlugins;

        /// <summary>
        /// The wave browser plugins.
        /// </summary>
        private readonly List<IRAVEWaveBrowserPlugin> m_waveBrowserPlugins;

        /// <summary>
        /// The wave import plugins.
        /// </summary>
        private readonly List<IRAVEWaveImportPlugin> m_waveImportPlugins;

        /// <summary>
        /// The speech search plugins.
        /// </summary>
        private readonly List<IRAVESpeechSearchPlugin> m_speechSearchPlugins;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginManager"/> class.
        /// </summary>
        /// <param name="pluginNodes">The plugin nodes.</param>
        public PluginManager(IEnumerable<XmlNode> pluginNodes)
        {
            m_editorPlugins = new List<IRAVEEditorPlugin>();
            m_objectEditorPlugins = new Dictionary<string, Type>();
            m_objectEditorPluginXml = new Dictionary<string, XmlNode>();
            m_objectBrowserPlugins = new List<IRAVEObjectBrowserPlugin>();
            m_reportPlugins = new List<IRAVEReportPlugin>();
            m_waveBrowserPlugins = new List<IRAVEWaveBrowserPlugin>();
            m_waveImportPlugins = new List<IRAVEWaveImportPlugin>();
            m_speechSearchPlugins = new List<IRAVESpeechSearchPlugin>();

            foreach (XmlNode pluginNode in pluginNodes)
            {

                // Open the assembly and scan all of its types.
                string pluginPath = pluginNode.Attributes["path"].Value;
                // The extension test ignores case, so "plugin.dll" passes; the path keeps its case,
                // which file names need off Windows.
                string localPath = RaveInstance.AssetManager.GetLocalPath(pluginPath);

                // Entries whose file is absent or is not a DLL are skipped quietly rather than
                // failing the whole load, so one bad list entry leaves the other add-ins usable.
                if (!File.Exists(localPath) || string.Compare(Path.GetExtension(localPath), ".DLL", true) != 0)
                {
                    continue;
                }

                Assembly pluginAssembly = Assembly.LoadFile(localPath);
                if (pluginAssembly == null)
                {
                    continue;
                }

                // Only public types are scanned, and every qualifying class is created once here
                // even if it is later used only as an object editor template.
                foreach (Type type in ExportedTypes(pluginAssembly))
                {
                    // Skip non-class, abstract and non-plugin types.
                    if (!type.IsClass || type.IsAbstract || !ImplementsInterface<IRAVEPlugin>(type))
                    {
                        continue;
                    }

                    // One assembly holds many plug-ins: a node's type attribute names its class.
                    if (pluginNode.Attributes["type"] != null && type.FullName != pluginNode.Attributes["type"].Value)
                    {
                        continue;
                    }


                    // A type whose instance cannot be created as a plugin, or whose Init returns
                    // false, is dropped and lands in none of the lists.
                    var newPlugin = CreateAndInitialize<IRAVEPlugin>(pluginNode, type);
                    if (null == newPlugin)
                    {
                        continue;
                    }

                    // These checks are independent, not else-if, so one instance that implements
                    // several plugin interfaces is added to every matching list and shared between
                    // them.
                    if (ImplementsInterface<IRAVEWaveImportPlugin>(type)) //wave import plugins
                    {
                        this.m_waveImportPlugins.Add(newPlugin as IRAVEWaveImportPlugin);
                    }
                    if (ImplementsInterface<IRAVEWaveBrowserPlugin>(type)) //wave browser plugins
                    {
                        this.m_waveBrowserPlugins.Add(newPlugin as IRAVEWaveBrowserPlugin);
                    }
                    if (ImplementsInterface<IRAVESpeechSearchPlugin>(type)) //Speech Search plugins
                    {
                        m_speechSearchPlugins.Add(newPlugin as IRAVESpeechSearchPlugin);
                    }
                    if (ImplementsInterface<IRAVEReportPlugin>(type)) //report plugins
                    {
                        m_reportPlugins.Add(newPlugin as IRAVEReportPlugin);
                    }
                    if (ImplementsInterface<IRAVEEditorPlugin>(type)) //menu item plugins
                    {
                        m_editorPlugins.Add(newPlugin as IRAVEEditorPlugin);
                    }
                    if (ImplementsInterface<IRAVEObjectBrowserPlugin>(type)) //object browser plugins
                    {
                        m_objectBrowserPlugins.Add(newPlugin as IRAVEObjectBrowserPlugin);
                    }
                    if (ImplementsInterface<IRAVEObjectEditorPlugin>(type)) //game object editor plugins
                    {
                        var objectEditorPlugin = newPlugin as IRAVEObjectEditorPlugin;

                        // ObjectType may name several game object types separated by '/', e.g.
                        // "SOUND/MUSIC" registers the same editor type under both keys.
                        string[] gameObjectTypes = objectEditorPlugin.ObjectType.Split('/');
                        foreach (string s in gameObjectTypes)
                        {
                            // Keys are stored upper-cased, and a later plugin claiming the same
                            // object type overwrites the earlier one, so the last loaded wins.
                            m_objectEditorPlugins[s.ToUpper()] = type;
                            // The node is kept beside the type so each fresh editor can be
                            // initialized with the same configuration the scan used.
                            m_objectEditorPluginXml[s.ToUpper()] = pluginNode;
                        }
                    }
                }
            }
        }
        #endregion

        #region Public properties (IPluginManager Interface)

        /// <summary>
        /// Gets the wave import plugins.
        /// </summary>
        public IList<IRAVEWaveImportPlugin> WaveImportPlugins
        {
            get
            {
                // Callers get a read-only view, so they cannot add or remove plugins, though the
                // view reflects this manager's list.
                return m_waveImportPlugins.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the wave browser plugins.
        /// </summary>
        public IList<IRAVEWaveBrowserPlugin> WaveBrowserPlugins
        {
            get
            {
                return m_waveBrowserPlugins.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the speech search plugins.
        /// </summary>
        public IList<IRAVESpeechSearchPlugin> SpeechSearchPlugins
        {
            get
            {
                return m_speechSearchPlugins.AsReadOnly();
            }
        }


        /// <summary>
        /// Gets the report plugins.
        /// </summary>
        public IList<IRAVEReportPlugin> ReportPlugins
        {
            get
            {
                return m_reportPlugins.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the editor plugins.
        /// </summary>
        public IList<IRAVEEditorPlugin> EditorPlugins
        {
            get
            {
                return m_editorPlugins.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the object browser plugins.
        /// </summary>
        public IList<IRAVEObjectBrowserPlugin> ObjectBrowserPlugins
        {
            get
            {
                return m_objectBrowserPlugins.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the object editor plugin.
        /// </summary>
        /// <param name="objectType">Game object type.</param>
        /// <returns>Object editor plugin for the specified game object type.</returns>
        public IRAVEObjectEditorPlugin GetObjectEditorPlugin(string objectType)
        {          
            // The lookup uses the key as given, while registration stored upper-case keys, so
            // callers must pass the type name in upper case to find a match.
            if (m_objectEditorPlugins.ContainsKey(objectType))
            {
                // Create the object editor plugin.
                return CreateAndInitialize<IRAVEObjectEditorPlugin>(
                    m_objectEditorPluginXml[objectType],
                    m_objectEditorPlugins[objectType]);
            }

            // Null means no editor is registered for this object type.
            return null;
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Creates and initializes a plugin.
        /// </summary>
        /// <typeparam name="T">Generic type parameter.</typeparam>
        /// <param name="pluginNode">The plugin node.</param>
        /// <param name="type">The type.</param>
        /// <returns>Newly created object.</returns>
        private static T CreateAndInitialize<T>(XmlNode pluginNode, Type type) where T : class, IRAVEPlugin
        {
            // Activator needs a public parameterless constructor; the "as" cast yields null
            // instead of throwing when the instance is not a T.
            var plugin = Activator.CreateInstance(type) as T;
            return (plugin != null && plugin.Init(pluginNode)) ? plugin : default(T);
        }

        /// <summary>
        /// The assembly's public types that load here. One assembly holds the plug-ins that were
        /// each an assembly of their own, so a type that cannot load (a WPF editor off Windows)
        /// leaves the others usable.
        /// </summary>
        private static IEnumerable<Type> ExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null && type.IsVisible);
            }
        }

        /// <summary>
        /// Determines whether the type implements the specified interface.
        /// </summary>
        /// <typeparam name="T">Type.</typeparam>
        /// <param name="type">Type to check.</param>
        /// <returns>True if the type implements the specified interface.</returns>
        private static bool ImplementsInterface<T>(Type type)
        {
            // Interfaces are matched by exact type handle, so this is true for a class that
            // implements T directly or through a base class or inherited interface.
            return type.FindInterfaces(delegate(Type x, object y) { return x.TypeHandle.Equals(typeof(T).TypeHandle); }, null).Length > 0;
        }
        #endregion
    }
}
