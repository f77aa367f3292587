using System;
using System.Collections.Generic;
using System.Windows.Forms;
using rage.ToolLib.Logging;
using Rave.AssetManager.Infrastructure.Interfaces;
using Rave.BuildManager.Infrastructure.Interfaces;
using Rave.HierarchyBrowser.Infrastructure.Interfaces;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;

namespace Rave.Instance
{
    /// <summary>
    /// What the running editor shares between its parts: the asset manager, the loaded type
    /// definitions, banks and objects, and the panes other parts call. The program's start fills
    /// it; metadata types are keyed ignoring case.
    /// </summary>
    public static class RaveInstance
    {
        static RaveInstance()
        {
            AllBankManagers = new Dictionary<string, IXmlBankManager>(StringComparer.OrdinalIgnoreCase);
            AllTypeDefinitions = new Dictionary<string, ITypeDefinitions>(StringComparer.OrdinalIgnoreCase);
            CheckedOutBanks = new List<IXmlBank>();
            ObjectLookupTables = new Dictionary<ObjectLookupId, Dictionary<string, IObjectInstance>>();
        }

        /// <summary>
        /// The owner window of the dialogs the editor shows.
        /// </summary>
        public static IWin32Window ActiveWindow { get; set; }

        /// <summary>
        /// The version control connection.
        /// </summary>
        public static IAssetManager AssetManager { get; set; }

        /// <summary>
        /// The wave path locks and the wave changelist.
        /// </summary>
        public static IRaveAssetManager RaveAssetManager { get; set; }

        /// <summary>
        /// The bank managers by metadata type; template banks under "TYPE_TEMPLATE".
        /// </summary>
        public static Dictionary<string, IXmlBankManager> AllBankManagers { get; private set; }

        /// <summary>
        /// The type definitions by metadata type.
        /// </summary>
        public static Dictionary<string, ITypeDefinitions> AllTypeDefinitions { get; private set; }

        /// <summary>
        /// The banks checked out (or checked out locally) in this session.
        /// </summary>
        public static List<IXmlBank> CheckedOutBanks { get; private set; }

        /// <summary>
        /// The objects by name, one table per metadata type and episode; the start makes a table
        /// for each metadata file before its banks load.
        /// </summary>
        public static Dictionary<ObjectLookupId, Dictionary<string, IObjectInstance>> ObjectLookupTables { get; private set; }

        /// <summary>
        /// The metadata compiler used for builds and template processing.
        /// </summary>
        public static IXmlBankMetaDataCompiler XmlBankCompiler { get; set; }

        /// <summary>
        /// The metadata compiler used for checks before saving.
        /// </summary>
        public static IXmlBankMetaDataCompiler TempCompiler { get; set; }

        public static ILog RaveLog { get; set; }

        public static IBuildManager BuildManager { get; set; }
        public static IHierarchyBrowser HierarchyBrowser { get; set; }
        public static IPluginManager PluginManager { get; set; }
        public static IRemoteControl RemoteControl { get; set; }
        public static IWaveBrowser WaveBrowser { get; set; }
    }
}
