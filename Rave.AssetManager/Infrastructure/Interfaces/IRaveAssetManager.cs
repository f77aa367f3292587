using Solvitra.AssetManager.Interfaces;

namespace Rave.AssetManager.Infrastructure.Interfaces
{
    /// <summary>
    /// The editor's use of version control for waves: locks on wave folders and the changelist
    /// wave edits go into.
    /// </summary>
    public interface IRaveAssetManager
    {
        IChangeList WaveChangeList { get; set; }

        IAssetManager GetAssetManager();
        bool IsWavePathLocked(string waveAssetPath);
        bool LockWavePath(string assetPath);
        void SetAssetManager(IAssetManager assetManager);
        void UnlockAllAssets();
        void UnlockWavePath(string path);
    }
}
