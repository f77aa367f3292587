using System;
using System.Collections.Generic;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Stubs.Perforce;

namespace Solvitra.AssetManager.Main
{
    /// <summary>
    /// Creates asset managers and hands the one created last for a type to later callers.
    /// </summary>
    public static class AssetManagerFactory
    {
        private static readonly Dictionary<AssetManagerType, IAssetManager> ms_instances = new Dictionary<AssetManagerType, IAssetManager>();

        /// <summary>
        /// The asset manager created last for this type, or null when none has been created.
        /// </summary>
        public static IAssetManager GetInstance(AssetManagerType type)
        {
            IAssetManager assetManager;
            ms_instances.TryGetValue(type, out assetManager);
            return assetManager;
        }

        /// <summary>
        /// Connects a new asset manager to the server.
        /// </summary>
        /// <param name="client">Workspace name; null names it after the project.</param>
        /// <param name="server">Server address.</param>
        /// <param name="project">Project on the server.</param>
        /// <param name="user">User name.</param>
        /// <param name="password">Password (may be empty).</param>
        /// <param name="depotRoot">Local root of the workspace.</param>
        public static IAssetManager GetInstance(AssetManagerType type, string client, string server, string project, string user, string password, string depotRoot)
        {
            IAssetManager assetManager;
            switch (type)
            {
                case AssetManagerType.Perforce:
                    // The Perforce server is not available here: the stand-in keeps its depot in
                    // the folder named by the server argument and needs no password.
                    assetManager = new PerforceAssetManager(server, client ?? project, user, depotRoot);
                    break;
                default:
                    throw new ArgumentException("Unknown asset manager type: " + type);
            }

            ms_instances[type] = assetManager;
            return assetManager;
        }
    }
}
