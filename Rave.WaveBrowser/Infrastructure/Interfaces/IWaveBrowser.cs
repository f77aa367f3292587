using Rave.WaveBrowser.Infrastructure.Enums;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The wave browser pane, as the other parts of the editor and the plug-ins use it.
    /// </summary>
    public interface IWaveBrowser
    {
        /// <summary>
        /// A name as the game knows it: upper case, spaces as underscores.
        /// </summary>
        string FormatGameString(string name);

        IActionLog GetActionLog();

        IWaveEditorTreeView GetEditorTreeView();

        IPendingWaveLists GetPendingWaveLists();

        /// <summary>
        /// A new action of the type, not yet run.
        /// </summary>
        IUserAction CreateAction(ActionType type, IActionParams parameters);

        /// <summary>
        /// Commits the logged actions into the pending wave lists; asks first when askUser is set.
        /// </summary>
        bool CommitChanges(bool askUser);

        /// <summary>
        /// Reloads the built and pending wave lists (getting the latest first when asked) and
        /// rebuilds the tree.
        /// </summary>
        void LoadWaveLists(bool getLatest);
    }
}
