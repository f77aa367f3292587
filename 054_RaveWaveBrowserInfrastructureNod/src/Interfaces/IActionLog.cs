namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The wave browser's log of user actions, with undo and redo and the commit of the pending
    /// changes.
    /// </summary>
    public interface IActionLog
    {
        /// <summary>
        /// The number of actions waiting to be committed.
        /// </summary>
        int GetCommitLogCount();
    }
}
