using System.Windows.Forms;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The pending wave lists of the active platforms, by platform tag.
    /// </summary>
    public interface IPendingWaveLists
    {
        IPendingWaveList GetPendingWaveList(string platform);

        void LoadPack(string packName, IWaveBrowser browser);

        bool LoadLatestWaveLists();

        bool LockPendingWaveList();

        bool SerialisePendingWaveList();

        void ShowPendingChanges(TreeView treeView, IActionLog log);

        void ShowBuiltWaves(TreeView treeView, IActionLog log);

        void ShowBuiltWavesOfPack(string packName, TreeView treeView, IActionLog log);
    }
}
