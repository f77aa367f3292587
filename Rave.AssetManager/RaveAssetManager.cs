namespace Rave.AssetManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Infrastructure.Interfaces;
    using Solvitra.AssetManager.Infrastructure.Data;
    using Solvitra.AssetManager.Interfaces;

    using Rave.Utils;

    /// <summary>
    /// The locked list and asset manager are static, so all instances share the same locks and
    /// backend.
    /// </summary>
    public class RaveAssetManager : IRaveAssetManager
    {
        /// <summary>
        /// A list of currently locked assets
        /// </summary>
        private static readonly List<IAsset> ms_lockedAssets = new List<IAsset>();

        #region Static Member(s)

        /// <summary>
        /// The global interface to Perforce.
        /// </summary>
        private static IAssetManager ms_assetManager;

        #endregion // Static Member(s)

        #region Properties

        /// <summary>
        /// A changelist created when any path is locked
        /// </summary>
        public IChangeList WaveChangeList { get; set; }

        #endregion // Properties

        #region Implementation of IRaveAssetManager

        /// <summary>
        /// Get the underlying asset manager..
        /// </summary>
        /// <returns>
        /// </returns>
        public IAssetManager GetAssetManager()
        {
            return ms_assetManager;
        }
        /// <summary>
        /// Determines whether a defined asset path within Wave is locked.
        /// </summary>
        /// <param name="waveAssetPath">The path within the Wave file ie: 'Rampage/Characters/Player'</param>
        /// <returns></returns>
        public bool IsWavePathLocked(string waveAssetPath)
        {
            string path = Configuration.PlatformWavePath + waveAssetPath;
            string lockName = path + ".lock";

            // A lock file that exists on disk but not as an asset still counts as locked, so the
            // checkout query is skipped for it.
            if (!GetAssetManager().ExistsAsAsset(lockName) && File.Exists(lockName))
            {
                // It's not a perforce asset, but it could be a local file
                return true;
            }

            return GetAssetManager().IsCheckedOut(lockName);
        }

        /// <summary>
        /// Locks a defined asset path within Wave so that nobody else can use it till
        /// it's unlocked.
        /// </summary>
        /// <param name="assetPath">Where to lock within the Wave file ie: 'Rampage/Characters/Player'</param>
        /// <returns></returns>
        public bool LockWavePath(string assetPath)
        {
            if (WaveChangeList == null)
            {
                // One changelist is created lazily on the first lock and reused for every later
                // checkout in this instance.
                WaveChangeList = GetAssetManager().CreateChangeList("[Rave] Wave Changelist");
            }

            string path = Configuration.PlatformWavePath + assetPath;
            string lockName = path + ".lock";

            // The lock file sits beside the folder path, so its parent directories must exist
            // before the writer opens it.
            Utils.RaveUtils.CreateRequiredDirectories(path);

            // Only a lock file that does not yet exist as an asset is written, submitted and then
            // checked out; an existing one goes through the status check below instead.
            if (!ms_assetManager.ExistsAsAsset(lockName))
            {
                // The writer appends, so a stale local lock file gains an extra line instead of
                // being overwritten.
                StreamWriter sw = new StreamWriter(lockName, true, System.Text.Encoding.ASCII);
                sw.WriteLine("{0} - {1}", Environment.UserName, DateTime.Now);
                sw.Close();

                try 
                {
                    IChangeList cl = ms_assetManager.CreateChangeList("[Rave] Lock for Wave Path added");
                    cl.MarkAssetForAdd(lockName, "text");
                    cl.Submit();
                }
                catch (Exception ex)
                {
                    ErrorManager.HandleError(ex);
                    return false;
                }

                try
                {
                    // Checkout happens only after the add is submitted, so the checkout goes into
                    // the shared wave changelist rather than the one-off add changelist.
                    IAsset lockedAsset = WaveChangeList.CheckoutAsset(lockName, true);
                    // Only successful checkouts are recorded, so UnlockAllAssets reverts just the
                    // locks this process actually took.
                    ms_lockedAssets.Add(lockedAsset);
                }
                catch(Exception ex)
                {
                    ErrorManager.HandleError(ex);
                    return false;
                }
            }
            else
            {
                FileStatus fs = ms_assetManager.GetFileStatus(lockName);
                
                if (fs.IsLocked)
                {
                    //Someone else has it locked, or we've already locked it
                    if (!fs.IsLockedByMe)
                    {
                        //We don't own this lock.  Give up and return false;
                        ErrorManager.HandleInfo(lockName + " is already locked by " + fs.Owner);
                        // A lock held by another user is reported as info, not as an error, and
                        // the caller just gets false.
                        return false;
                    }
                    else
                    {
                        //We already own this lock, don't do anything
                    }
                }
                else
                {
                    // If the file is unlocked but already held by this user, nothing is checked
                    // out again, which avoids a duplicate entry in the locked list.
                    if (!fs.IsLockedByMe)
                    {
                        //The file isn't locked, so grab it.
                        try
                        {
                            IAsset lockedAsset = WaveChangeList.CheckoutAsset(lockName, true);
                            ms_lockedAssets.Add(lockedAsset);
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.HandleError(ex);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Set the instance of the asset manager to use.
        /// </summary>
        /// <param name="assetManager"></param>
        public void SetAssetManager(IAssetManager assetManager)
        {
            ms_assetManager = assetManager;
        }

        /// <summary>
        /// Reverts all currently locked assets and removes them from the locked list.
        /// </summary>
        public void UnlockAllAssets()
        {
            List<IAsset> tmpCache = new List<IAsset>();

            foreach (IAsset lockedAsset in ms_lockedAssets)
            {
                try
                {
                    lockedAsset.Revert(true);
                    tmpCache.Add(lockedAsset);
                }
                catch (Exception ex)
                {
                    ErrorManager.HandleError(ex);
                }
            }
            // Removal is done after the loop because changing the list while iterating it would
            // throw; assets whose revert failed stay listed so a later call can retry them.
            foreach (IAsset lockedAsset in tmpCache)
            {
                ms_lockedAssets.Remove(lockedAsset);
            }
        }

        /// <summary>
        /// Unlocks a defined asset path within Wave so that others can use it.
        /// </summary>
        /// <param name="path">Where to unlock within the Wave file ie: 'Rampage/Characters/Player'</param>
        /// <returns></returns>
        public void UnlockWavePath(string path)
        {
            string lockName = Configuration.PlatformWavePath + path + ".lock";

            if (WaveChangeList != null)
            {
                // Only locks taken through this instance's changelist can be found and reverted
                // here; without that changelist the call does nothing.
                IAsset asset = WaveChangeList.GetAsset(lockName);
                if (asset != null)
                {
                    // The reverted asset is not removed from the locked list, so UnlockAllAssets
                    // will revert it again later.
                    asset.Revert(true);
                }
            }
        }

        #endregion // Implementation of IRaveAssetManager
    }
}
