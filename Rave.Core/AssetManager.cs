/*
 * Static holder for the program's IAssetManager and for wave-path locks held as ".lock" files
 * under Configuration.PlatformWavePath. LockWavePath writes the lock file, adds and submits it
 * through a one-off change list, then checks it out into the shared WaveChangeList and records the
 * checked-out asset in ms_lockedAssets. UnlockAllAssets reverts those recorded assets, and
 * UnlockWavePath reverts a single lock found in WaveChangeList. Every method but SetAssetManager
 * reads ms_assetManager, so SetAssetManager has to run first or the calls throw a
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Solvitra.AssetManager.Infrastructure.Data;
using Solvitra.AssetManager.Interfaces;

namespace Rave.Core {
	public class AssetManager {
		private static readonly List<IAsset> ms_lockedAssets = new List<IAsset>();
		private static IAssetManager ms_assetManager;

		public static IChangeList WaveChangeList { get; set; }

		public static IAssetManager GetAssetManager() {
			return ms_assetManager;
		}

		public static bool IsWavePathLocked(string waveAssetPath) {
			string checkoutFilename = Configuration.PlatformWavePath + waveAssetPath;
			string search = checkoutFilename + ".lock";

			// The && binds tighter than ||, so the path counts as locked when the lock file is on
			// disk but not yet a tracked asset, or when the asset manager reports it checked out.
			return !GetAssetManager().ExistsAsAsset(search) && File.Exists(search) || GetAssetManager().IsCheckedOut(search, false);
		}

		public static bool LockWavePath(string assetPath) {
			// The shared change list is made on the first lock and then gathers the checkout of
			// every later lock.
			if (WaveChangeList == null)
				WaveChangeList = GetAssetManager().CreateChangeList("[Rave] Wave Changelist");

			string checkoutFilename = Configuration.PlatformWavePath + assetPath;
			string search = checkoutFilename + ".lock";

			Utilities.CreateRequiredDirectories(checkoutFilename);

			// For a new lock the file records the user name and time, is added and submitted as a
			// text asset, and is then checked out so that this user holds it.
			if (!ms_assetManager.ExistsAsAsset(search)) {
				var streamWriter = new StreamWriter(search, true, Encoding.ASCII);
				streamWriter.WriteLine("{0} - {1}", Environment.UserName, DateTime.Now);
				streamWriter.Close();
				try {
					IChangeList autoChangeList = ms_assetManager.CreateChangeList("[Rave] Lock for Wave Path added");
					autoChangeList.MarkAssetForAdd(search, "text");
					autoChangeList.Submit();
				} catch (Exception e) {
					ErrorManager.HandleError(e, false);
					return false;
				}
				try {
					IAsset asset = WaveChangeList.CheckoutAsset(search, true);
					ms_lockedAssets.Add(asset);
				} catch (Exception e) {
					ErrorManager.HandleError(e, false);
					return false;
				}
			} else {
				FileStatus statusFile = ms_assetManager.GetFileStatus(search);

				// For an existing lock file, a lock held by someone else fails, a free lock is
				// checked out, and a lock already held by this user returns true without a new
				// checkout.
				if (statusFile.IsLocked) {
					if (!statusFile.IsLockedByMe) {
						ErrorManager.HandleInfo(search + " is already locked by " + statusFile.Owner, false);
						return false;
					}
				} else if (!statusFile.IsLockedByMe) {
					try {
						IAsset asset = WaveChangeList.CheckoutAsset(search, true);
						ms_lockedAssets.Add(asset);
					} catch (Exception e) {
						ErrorManager.HandleError(e, false);
						return false;
					}
				}
			}

			return true;
		}

		public static void SetAssetManager(IAssetManager assetManager) {
			ms_assetManager = assetManager;
		}

		public static void UnlockAllAssets() {
			var assetLockedToRemove = new List<IAsset>();
			// Reverted assets are removed after the loop because the list cannot change while it
			// is enumerated; assets whose revert failed stay in the list for a later call.
			foreach (IAsset asset in ms_lockedAssets)
				try {
					asset.Revert(true);
					assetLockedToRemove.Add(asset);
				} catch (Exception e) {
					ErrorManager.HandleError(e, false);
				}
			foreach (IAsset asset in assetLockedToRemove)
				ms_lockedAssets.Remove(asset);
		}

		public static void UnlockWavePath(string path) {
			// This path is built the same way as the one LockWavePath uses, so it matches a lock
			// made there.
			string search = Configuration.PlatformWavePath + path + ".lock";

			// Nothing happens while WaveChangeList is unset, so only locks checked out into that
			// change list are released here.
			if (WaveChangeList != null) {
				IAsset lockFile = WaveChangeList.GetAsset(search);
				if (lockFile != null)
					lockFile.Revert(true);
			}
		}
	}
}
