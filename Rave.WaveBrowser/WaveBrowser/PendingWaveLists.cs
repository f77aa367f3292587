/*
 * Keeps one pending wave list per active platform, keyed by platform tag, and runs each operation
 * across all of them. The usual cycle is to lock every list, change it, and then serialise it.
 * Locking rolls back the locks already taken if a later platform fails. Serialising either clears
 * the local stores or releases the locks, depending on whether every platform succeeded. The
 * display methods fill a shared TreeView platform by platform, filtered on each setting's IsActive
 * flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rave.Instance;
using Rave.Utils;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using rage;
using Rave.WaveBrowser.Infrastructure;
using Rave.BuildManager.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.WaveBrowser
{
    public class PendingWaveLists : IPendingWaveLists
    {
        /// <summary>
        /// Static, so each constructor call replaces the dictionary for every instance with one
        /// built from the current platform settings.
        /// </summary>
        static Dictionary<string, IPendingWaveList> ms_waveLists;

        readonly IWaveBrowser m_waveBrowser;

        public PendingWaveLists(IWaveBrowser waveBrowser)
        {
            m_waveBrowser = waveBrowser;
            ms_waveLists = new Dictionary<string, IPendingWaveList>();
            foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
            {
                // Dictionary.Add throws if two settings share a PlatformTag.
                ms_waveLists.Add(setting.PlatformTag, new PendingWaveList(setting.BuildInfo, m_waveBrowser));
            }
        }

        public void LoadPack(string packName, IWaveBrowser browser)
        {
            foreach (KeyValuePair<string, IPendingWaveList> pendingWaveList in ms_waveLists)
            {
                pendingWaveList.Value.LoadPack(packName, browser);
            }
        }
        
        public IPendingWaveList GetPendingWaveList(string name)
        {
            // Throws KeyNotFoundException for a tag that had no platform setting at construction.
            return ms_waveLists[name];
        }

        /// <summary>
        /// Refresh the pending wavelists.
        /// Gets the latest from Asset Manager and deserilizes the XML into memory.
        /// </summary>
        public bool LoadLatestWaveLists()
        {
            bool result = true;
            foreach (KeyValuePair<string, IPendingWaveList> waveList in ms_waveLists)
            {
                // Because of the short-circuit, the pending list is not fetched for a platform
                // whose built-list fetch failed. The loop still goes on to the other platforms.
                if ((!waveList.Value.GetLatestBuiltWaveListFromAssetManager() ||
                    !waveList.Value.GetLatestPendingWaveListFromAssetManager()))
                {
                    result = false;
                }
                // Both lists are reloaded from whatever is local even when the fetch failed, so
                // the method returns false but still leaves the lists loaded.
                waveList.Value.LoadPendingWaveList();
                waveList.Value.LoadBuiltWaveList();
            }
            
            return result;

        }
        /// <summary>
        /// Locks all pending wavelists
        /// </summary>
        /// <returns></returns>
        public bool LockPendingWaveList()
        {
            bool result = true;
            // Records the lists locked so far in enumeration order, so a failure can release
            // exactly those.
            List<IPendingWaveList> list = new List<IPendingWaveList>();

            foreach (KeyValuePair<string, IPendingWaveList> waveList in ms_waveLists)
            {
                bool locked = waveList.Value.LockPendingWaveList();
                if (!locked)
                {
                    // Only lists that locked earlier are in this list. The one that just failed
                    // was never added, so it is not undone here.
                    foreach (IPendingWaveList _waveList in list)
                    {
                        _waveList.UndoLockPendingWaveList();
                    }
                    result = false;
                    break;
                }
                // The list is reloaded right after locking, so edits start from the version that
                // is now held.
                waveList.Value.LoadPendingWaveList();
                list.Add(waveList.Value);
            }
            return result;
        }

        /// <summary>
        /// Serilizes the pending wavelist to Asset Manager
        /// </summary>
        /// <returns></returns>
        public bool SerialisePendingWaveList()
        {
            // This assumes LockPendingWaveList succeeded first, because the failure branch
            // releases the locks.
            bool result = true;

            foreach (KeyValuePair<string, IPendingWaveList> waveList in ms_waveLists)
            {
                if (!waveList.Value.SerialisePendingWaveList())
                {
                    result = false; 
                    // Platforms after the first failure are not serialised at all.
                    break;
                }
            }

            if (result)
            {
                foreach (KeyValuePair<string, IPendingWaveList> waveList in ms_waveLists)
                {
                    waveList.Value.ClearLocalStore();
                }
            }
            else
            {
                // On failure every platform's lock is undone, including those whose serialise had
                // already succeeded.
                foreach (KeyValuePair<string, IPendingWaveList> waveList in ms_waveLists)
                {
                    waveList.Value.UndoLockPendingWaveList();
                }
            }

            return result;
        }

        public void ShowPendingChanges(TreeView treeView, IActionLog log)
        {
            foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
            {
                // The dictionary lookup relies on this tag having been present when the
                // constructor ran.
                if(setting.IsActive)
                    ms_waveLists[setting.PlatformTag].ShowPendingChanges(treeView, log, setting.PlatformTag);
            }

            // Update display after all changes are added so that there isn't one node forever in "green"
            // after deation, etc., without anything else changing
            UpdateDisplayState(treeView.Nodes);
        }

        public void ShowBuiltWaves(TreeView treeView, IActionLog log)
        {
            foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
            {
                if (setting.IsActive)
                    ms_waveLists[setting.PlatformTag].ShowBuiltWaves(treeView, log, setting.PlatformTag);
            }
        }

        public void ShowBuiltWavesOfPack(string packName, TreeView treeView, IActionLog log)
        {
            foreach (PlatformSetting setting in Configuration.ActivePlatformSettings)
            {
                if (setting.IsActive)
                    ms_waveLists[setting.PlatformTag].ShowBuiltWavesOfPack(packName, treeView,  log, setting.PlatformTag);
            }
        }
        
        /// <summary>
        ///A method to check the check out status of the pending wavelists in asset manager.
        ///We need to ensure there are no wavelists checked out in DLC, or else a live wavelist might get overwritten.
        /// </summary>
        /// <returns></returns>
        public bool ArePendingWavelistsCheckedOut()
        {
            // The view is refreshed first so the checkout status reflects the current state of the
            // asset manager. Any() then stops at the first checked-out list.
            RaveInstance.AssetManager.RefreshView();
            return ms_waveLists.Any(kvp => kvp.Value.IsPendingWaveListCheckedOut());
        }
        
        private static void UpdateDisplayState(TreeNodeCollection nodes)
        {
            // The foreach casts each node to EditorTreeNode, so any other TreeNode type in the
            // tree throws InvalidCastException. The method recurses depth-first, updating each
            // parent before its children.
            foreach (EditorTreeNode node in nodes)
            {
                node.UpdateDisplay();
                UpdateDisplayState(node.Nodes);
            }
        }
    }
}
