using System.Windows.Forms;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// One platform's built and pending wave lists (BuiltWaves and PendingWaves XML under the
    /// platform's build info folder), with the changes recorded here until they are serialised.
    /// Paths are below the wave root, "PACK\BANK\WAVE.WAV".
    /// </summary>
    public interface IPendingWaveList
    {
        void LoadPack(string packName, IWaveBrowser browser);

        bool GetLatestBuiltWaveListFromAssetManager();

        bool GetLatestPendingWaveListFromAssetManager();

        void LoadPendingWaveList();

        void LoadBuiltWaveList();

        /// <summary>
        /// Checks out the pending wave list files in the wave changelist.
        /// </summary>
        bool LockPendingWaveList();

        void UndoLockPendingWaveList();

        bool IsPendingWaveListCheckedOut();

        /// <summary>
        /// Merges the recorded changes into the pending wave lists and saves them.
        /// </summary>
        bool SerialisePendingWaveList();

        void ClearLocalStore();

        void ShowPendingChanges(TreeView treeView, IActionLog log, string platform);

        void ShowBuiltWaves(TreeView treeView, IActionLog log, string platform);

        void ShowBuiltWavesOfPack(string packName, TreeView treeView, IActionLog log, string platform);

        void RecordAddPack(string path);

        void RecordAddBankFolder(string path);

        void RecordAddBank(string path);

        void RecordAddWaveFolder(string path);

        void RecordAddWave(string path);

        void RecordAddTag(string path, string value);

        void RecordAddPreset(string path, string value);

        void RecordModifyWave(string path);

        void RecordModifyTag(string path, string value);

        void RecordDeletePack(string path);

        void RecordDeleteBankFolder(string path);

        void RecordDeleteBank(string path);

        void RecordDeleteWave(string path);

        void RecordDeleteTag(string path);
    }
}
