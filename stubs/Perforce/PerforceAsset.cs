// Stands in for a file opened through the Perforce client (not available here).
using Solvitra.AssetManager.Interfaces;

namespace Stubs.Perforce
{
    /// <summary>
    /// Pairs a changelist with a path below the depot root; paths, Lock and Revert go through the
    /// manager.
    /// </summary>
    public class PerforceAsset : IAsset
    {
        private readonly PerforceAssetManager m_assetManager;

        internal PerforceAsset(PerforceAssetManager assetManager, PerforceChangeList changeList, string relativePath)
        {
            m_assetManager = assetManager;
            ChangeList = changeList;
            RelativePath = relativePath;
        }

        public IChangeList ChangeList { get; internal set; }

        /// <summary>
        /// Path below the depot root, with '/' separators.
        /// </summary>
        internal string RelativePath { get; private set; }

        public string DepotPath
        {
            get { return m_assetManager.ToDepot(RelativePath); }
        }

        public string LocalPath
        {
            get { return m_assetManager.ToLocal(RelativePath); }
        }

        public bool Lock()
        {
            return m_assetManager.Lock(DepotPath);
        }

        public void Revert(bool deleteAddedFile)
        {
            m_assetManager.Revert(RelativePath, deleteAddedFile, false);
        }
    }
}
