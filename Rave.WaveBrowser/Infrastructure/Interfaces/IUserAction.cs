using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// A change the user makes in the wave browser: done at once on the tree (Action), taken
    /// back (Undo), or written into the pending wave lists and the changelist (Commit); Apply
    /// records it in a temporary list, for a preview.
    /// </summary>
    public interface IUserAction
    {
        EditorTreeNode Node { get; }

        IActionParams ActionParameters { get; }

        bool Action();

        bool Undo();

        bool Commit();

        bool Apply(IPendingWaveList waveList, string platform);

        string GetSummary();

        /// <summary>
        /// The path below the wave root the action works on.
        /// </summary>
        string GetAssetPath();
    }
}
