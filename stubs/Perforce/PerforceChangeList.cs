// Stands in for a changelist of the Perforce client (not available here); PerforceAssetManager
// does the work on the depot folder.
using System;
using System.Collections.Generic;
using Solvitra.AssetManager.Interfaces;

namespace Stubs.Perforce
{
    public class PerforceChangeList : IChangeList
    {
        private readonly PerforceAssetManager m_assetManager;

        // One asset object per file, so callers can compare assets and changelists by reference.
        private readonly Dictionary<string, PerforceAsset> m_assets = new Dictionary<string, PerforceAsset>(StringComparer.OrdinalIgnoreCase);

        internal PerforceChangeList(PerforceAssetManager assetManager, string number)
        {
            m_assetManager = assetManager;
            NumberAsString = number;
            Description = string.Empty;
        }

        public IAssetManager AssetManager
        {
            get { return m_assetManager; }
        }

        public string NumberAsString { get; private set; }

        public string Description { get; internal set; }

        public IList<IAsset> Assets
        {
            get { return m_assetManager.GetAssets(this); }
        }

        internal PerforceAsset AssetFor(string relativePath)
        {
            PerforceAsset asset;
            if (!m_assets.TryGetValue(relativePath, out asset))
            {
                asset = new PerforceAsset(m_assetManager, this, relativePath);
                m_assets.Add(relativePath, asset);
            }

            return asset;
        }

        /// <summary>
        /// Takes over an asset moved here from another changelist.
        /// </summary>
        internal void Take(PerforceAsset asset)
        {
            ((PerforceChangeList)asset.ChangeList).m_assets.Remove(asset.RelativePath);
            asset.ChangeList = this;
            m_assets[asset.RelativePath] = asset;
        }

        public IAsset CheckoutAsset(string path, bool lockAsset)
        {
            return m_assetManager.Checkout(this, path, lockAsset);
        }

        public bool LockAsset(string path)
        {
            return m_assetManager.Lock(path);
        }

        /// <summary>
        /// The file type is not kept: nothing here reads it.
        /// </summary>
        public IAsset MarkAssetForAdd(string path, string fileType = null)
        {
            return m_assetManager.MarkForAdd(this, path);
        }

        public IAsset MarkAssetForDelete(string path)
        {
            return m_assetManager.MarkForDelete(this, path);
        }

        public IAsset GetAsset(string path)
        {
            return m_assetManager.GetAsset(this, path);
        }

        public void RemoveAsset(IAsset asset)
        {
            if (GetAsset(asset.DepotPath) != null)
            {
                m_assetManager.Revert(((PerforceAsset)asset).RelativePath, false, true);
            }
        }

        public void Revert(bool deleteAddedFiles, bool unchangedOnly)
        {
            m_assetManager.Revert(this, deleteAddedFiles, unchangedOnly);
        }

        public void RevertUnchanged()
        {
            Revert(false, true);
        }

        public bool Submit(string description = null)
        {
            return m_assetManager.Submit(this, description);
        }

        public void Delete()
        {
            m_assetManager.Delete(this);
        }
    }
}
