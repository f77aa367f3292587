using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using rage;
using rage.ToolLib.Logging;
using Rave.AssetManager;
using Rave.Instance;
using Rave.Metadata;
using Rave.Plugins;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Rave.Utils;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;

namespace Rave
{
    /// <summary>
    /// The editor's start without its windows (App shows them): the project list, the project's
    /// settings, and what RaveInstance holds for the main window and its panes.
    /// </summary>
    public static class EditorStart
    {
        /// <summary>
        /// The project list (rage.audProjectList): Projects.xml in the user's local application
        /// data folder, under Rave.
        /// </summary>
        public static string ProjectListPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rave", "Projects.xml"); }
        }

        /// <summary>
        /// The folder of the error logs (ErrorManager).
        /// </summary>
        public static string LogDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rave", "Logs"); }
        }

        /// <summary>
        /// Puts the project picked first in the list, where it is offered next time, and saves the list.
        /// </summary>
        public static void RememberProject(audProjectList projects, audProjectEntry project)
        {
            projects.RemeberProject(project.Name);
            projects.Save();
        }

        /// <summary>
        /// Connects to the project's asset server, gets the latest of the folder that holds the
        /// project settings (the editor's settings, type definitions, banks and wave lists beside
        /// them) and loads the settings.
        /// </summary>
        public static void LoadConfiguration(audProjectEntry project)
        {
            RaveInstance.AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, project.AssetServer, project.AssetProject, project.UserName, project.Password, project.DepotRoot);
            RaveInstance.RaveAssetManager = new RaveAssetManager();
            RaveInstance.RaveAssetManager.SetAssetManager(RaveInstance.AssetManager);
            string settingsFolder = Path.GetDirectoryName(RaveInstance.AssetManager.GetLocalPath(project.ProjectSettings));
            RaveInstance.AssetManager.GetLatest(settingsFolder + Path.DirectorySeparatorChar);
            Configuration.Load(project);
        }

        /// <summary>
        /// Gets the latest of each metadata type's type definition files and reads them; type
        /// definitions already loaded are read again in place, so the banks holding them see the new ones.
        /// </summary>
        public static void LoadTypeDefinitions()
        {
            foreach (audMetadataType metadataType in Configuration.MetadataTypes)
            {
                string[] paths = Configuration.GetTypeDefinitionPaths(metadataType.Type);
                foreach (string path in paths)
                {
                    RaveInstance.AssetManager.GetLatest(path);
                }

                ITypeDefinitions typeDefinitions;
                if (RaveInstance.AllTypeDefinitions.TryGetValue(metadataType.Type, out typeDefinitions))
                {
                    typeDefinitions.Load(paths);
                }
                else
                {
                    RaveInstance.AllTypeDefinitions[metadataType.Type] = new TypeDefinitions.TypeDefinitions(paths, null);
                }
            }
        }

        /// <summary>
        /// Loads the banks: a lookup table for each metadata file, the metadata compiler, each
        /// type's template banks (as "TYPE_TEMPLATE") then its object banks, then the references
        /// between the objects.
        /// </summary>
        public static void LoadBanks()
        {
            foreach (audMetadataFile metadataFile in Configuration.MetadataFiles)
            {
                RaveInstance.ObjectLookupTables[new ObjectLookupId(metadataFile.Type, metadataFile.Episode)] = new Dictionary<string, IObjectInstance>();
            }
            RaveInstance.RaveLog = new XmlLog(new NullLogWriter(), new ContextStack(), "Rave");
            RaveInstance.XmlBankCompiler = new XmlBankMetaDataCompiler(RaveInstance.RaveLog, Configuration.ProjectSettings);

            foreach (audMetadataType metadataType in Configuration.MetadataTypes.Where(type => !string.IsNullOrEmpty(type.TemplatePath)))
            {
                RaveInstance.AllBankManagers[metadataType.Type + "_TEMPLATE"] = LoadBanks(metadataType.TemplatePath, metadataType.Type, BankTypes.TemplateBank);
            }
            foreach (audMetadataType metadataType in Configuration.MetadataTypes)
            {
                RaveInstance.AllBankManagers[metadataType.Type] = LoadBanks(metadataType.DataPath, metadataType.Type, BankTypes.ObjectBank);
            }
            foreach (var bankManager in RaveInstance.AllBankManagers.Values)
            {
                bankManager.ComputeReferences();
            }
        }

        /// <summary>
        /// Loads the plug-ins of the plug-in list the settings name (Configuration.PluginList);
        /// without one there are none.
        /// </summary>
        public static void LoadPlugins()
        {
            if (!string.IsNullOrEmpty(Configuration.PluginList))
            {
                RaveInstance.AssetManager.GetLatest(Configuration.PluginList);
                RaveInstance.PluginManager = new PluginManager(PluginList.Load(Configuration.PluginList));
            }
        }

        /// <summary>
        /// Starts listening for the game (RemoteControl, TCP port 48000).
        /// </summary>
        public static RemoteControl.RemoteControl StartRemoteControl()
        {
            var remoteControl = new RemoteControl.RemoteControl();
            RaveInstance.RemoteControl = remoteControl;
            remoteControl.Start();
            return remoteControl;
        }

        private static XmlBankManager LoadBanks(string dataPath, string type, BankTypes bankType)
        {
            var bankManager = new XmlBankManager(RaveInstance.XmlBankCompiler.MetadataManagers);
            string path = Path.Combine(Configuration.ObjectXmlPath, dataPath.Replace('\\', Path.DirectorySeparatorChar));
            bankManager.LoadBanks(path, "BASE", type, RaveInstance.AllTypeDefinitions[type], bankType);
            return bankManager;
        }
    }
}
