using System.Collections.Generic;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// The wave browser's log of user actions, with undo and redo and the commit of the pending
    /// changes.
    /// </summary>
    public interface IActionLog
    {
        void AddAction(IUserAction action);

        void Reset();

        IUserAction GetUndoAction();

        void UndoLastAction();

        void RedoNextAction();

        /// <summary>
        /// Validates and commits the logged actions, oldest first.
        /// </summary>
        bool Commit();

        string GetCommitSummary();

        /// <summary>
        /// The number of actions waiting to be committed.
        /// </summary>
        int GetCommitLogCount();

        IUserAction SearchForWaveDeletion(string wavePath);

        IUserAction SearchForWaveAdd(string wavePath);

        IUserAction SearchForAction(string path);

        /// <summary>
        /// The logged actions that touch the bank.
        /// </summary>
        IEnumerable<IUserAction> SearchForActions(BankNode bankNode);
    }
}
