using System.Collections.Generic;
using Solvitra.AssetManager.Infrastructure.Data;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Infrastructure.Interfaces;

namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// Access to the version-control server through one workspace. A path may be a depot path
    /// (//depot/...) or a local path in the workspace; "..." and "*" are wildcards, and a path
    /// ending in a separator names everything below it.
    /// </summary>
    public interface IAssetManager
    {
        /// <summary>
        /// Pending changelists of this workspace, keyed by number ("default" included).
        /// </summary>
        IDictionary<string, IChangeList> ChangeLists { get; }

        /// <summary>
        /// Handler for raw server commands.
        /// </summary>
        IRequestHandler RequestHandler { get; }

        IChangeList CreateChangeList(string description);

        /// <summary>
        /// Gets a pending changelist by number; refresh re-reads it from the server even when it
        /// is already known.
        /// </summary>
        IChangeList GetChangeList(string number, bool refresh);

        /// <summary>
        /// Files of a pending or submitted changelist, as depot paths or local paths.
        /// </summary>
        IList<string> GetChangeListFiles(string number, bool depotPaths);

        /// <summary>
        /// Number of the last submitted changelist.
        /// </summary>
        int GetLatestChangeListNumber();

        string GetLocalPath(string path);

        string GetDepotPath(string path);

        /// <summary>
        /// Copies the server's files to the workspace (at the given changelist, else the latest).
        /// Force also overwrites files that are up to date or writable. Returns false on errors.
        /// </summary>
        bool GetLatest(string path, bool force = false, string changeListNumber = null);

        /// <summary>
        /// As GetLatest, but errors are thrown.
        /// </summary>
        bool GetLatestForceErrors(string path);

        bool HaveLatest(string path);

        bool ExistsAsAsset(string path, bool includeDeleted = false);

        /// <summary>
        /// Whether the file is open in this workspace (and, if asked, locked by it).
        /// </summary>
        bool IsCheckedOut(string path, bool locked = false);

        bool IsMarkedForAdd(string path);

        /// <summary>
        /// Whether the file is open in any pending changelist, of any workspace.
        /// </summary>
        bool ExistsInPendingChangeList(string path);

        FileStatus GetFileStatus(string path);

        /// <summary>
        /// The asset of a file open in this workspace, or null.
        /// </summary>
        IAsset GetCheckedOutAsset(string path);

        void MoveAsset(IAsset asset, IChangeList changeList);

        /// <summary>
        /// Whether an open file is based on the server's latest revision.
        /// </summary>
        bool IsResolved(string path);

        void Resolve(string path, ResolveAction action);

        void Reconnect();

        /// <summary>
        /// Drops the changelists this workspace no longer has and reads new ones from the server.
        /// </summary>
        void RefreshView();
    }
}
