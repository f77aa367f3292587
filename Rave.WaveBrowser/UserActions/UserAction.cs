/*
 * Runs a user action through a guarded lifecycle: Action executes it, Undo reverses it while it is
 * uncommitted, and Commit finalises it, after which it can no longer be executed, undone or
 * committed again. Subclasses supply the do* steps, while the public wrappers check two flags,
 * report misuse through ErrorManager.HandleInfo and return false.
 */
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    /// <summary>
	/// Base class for action events that are triggered by the user (or effect an assets data directly)
	/// </summary>
	public abstract class UserAction : IUserAction
	{
        /// <summary>
        /// Once true this stays true, since only a successful doCommit sets it and Commit refuses
        /// to run again afterwards.
        /// </summary>
        bool isCommited = false;
        bool isExecuted = false;

        /// <summary>
        /// Gets or sets the node.
        /// </summary>
        /// <value>
        /// The node.
        /// </value>
        public EditorTreeNode Node { get; protected set; }

        public IActionParams ActionParameters { get; protected set; }
        
        protected abstract bool doCommit();
        protected abstract bool doAction();
        protected abstract bool doUndo();
        /// <summary>
        /// Apply calls this with no state checks, so it may run before, after or without execution.
        /// </summary>
        protected abstract bool doApply(IPendingWaveList temporaryWaveList, string platform);

        public abstract string GetSummary();
        public abstract string GetAssetPath();

        public bool Commit()
        {
            if (isCommited)
            {
                ErrorManager.HandleInfo("attempt to commit a commited action!");
                return false;
            }
            if (!isExecuted)
            {
                ErrorManager.HandleInfo("attempt to commit an action that has not yet been executed");
                return false;
            }

            isCommited = doCommit();
            return isCommited;
        }

        /// <summary>
        /// The result of doApply is ignored; Apply returns true whatever it reports.
        /// </summary>
        public bool Apply(IPendingWaveList waveList, string platform)
        {
            doApply(waveList, platform);
            return true;
        }

        public bool Undo()
        {
            if (isCommited)
            {
                ErrorManager.HandleInfo("attempt to undo a commited action!");
                return false;
            }
            if (!isExecuted)
            {
                ErrorManager.HandleInfo("attempt to undo an action that has not yet been executed");
                return false;
            }

            // A successful doUndo leaves isExecuted false, so the action may be run again with
            // Action; a failed undo keeps it executed.
            isExecuted = !doUndo();
            return !isExecuted;
        }

        public bool Action()
        {
            if (isCommited)
            {
                ErrorManager.HandleInfo("attempt to execute a commited action!");
                return false;
            }
            if (isExecuted)
            {
                ErrorManager.HandleInfo("attempt to execute an action that has already been executed");
                return false;
            }

            // A false result from doAction leaves the action unexecuted, so Commit and Undo refuse
            // it and Action may be retried.
            isExecuted = doAction();
            return isExecuted;

        }       
            
	}
}
