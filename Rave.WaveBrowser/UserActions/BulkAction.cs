/*
 * Wraps a list of user actions that have already been performed, read from
 * ActionParameters.Actions, so that they behave as one log entry. Undo walks the list in reverse,
 * while commit and apply walk it forward. The Find methods search the list recursively, going into
 * nested BulkAction entries and testing each plain action. The bulk action has no asset path of
 * its own, so path lookups go through these Find methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    /// <summary>
    /// Actions already done (an import, a tag edit on many nodes) logged as one: undone together,
    /// newest first, and committed together, oldest first.
    /// </summary>
    public class BulkAction : UserAction
    {
        public BulkAction(IActionParams parameters)
        {
            ActionParameters = parameters;
        }

        private IEnumerable<IUserAction> Actions
        {
            // Cast is lazy and runs on every access, so changes to the list show up at once. An
            // entry that is not an IUserAction throws InvalidCastException when it is reached.
            get { return ActionParameters.Actions.Cast<IUserAction>(); }
        }

        public override string GetAssetPath()
        {
            // An enclosing BulkAction never compares this null path, because it searches into this
            // one instead.
            return null;
        }

        public override string GetSummary()
        {
            // For example, two inner actions give their two summaries on separate lines.
            return string.Join(Environment.NewLine, Actions.Select(action => action.GetSummary()));
        }

        /// <summary>
        /// The actions ran when they were gathered.
        /// </summary>
        protected override bool doAction()
        {
            return true;
        }

        protected override bool doUndo()
        {
            // Later actions are undone first, so an action that built on an earlier one's node is
            // undone while that node still exists.
            foreach (IUserAction action in Actions.Reverse())
            {
                action.Undo();
            }
            return true;
        }

        protected override bool doCommit()
        {
            // All stops at the first Commit that returns false, which leaves the later actions
            // uncommitted and makes the result false. An empty list commits as true.
            return Actions.All(action => action.Commit());
        }

        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            // Actions are applied oldest first, so each one records after those before it in the
            // temporary list.
            foreach (IUserAction action in Actions)
            {
                action.Apply(temporaryWaveList, platform);
            }
            return true;
        }

        public IUserAction FindPackDeletion(string packPath)
        {
            // Each typed Find passes itself, bound to the same path, as the search into nested
            // bulk actions, so the type filter holds at every depth.
            return Find<DeletePackAction>(packPath, bulk => bulk.FindPackDeletion(packPath));
        }

        public IUserAction FindBankDeletion(string bankPath)
        {
            return Find<DeleteBankAction>(bankPath, bulk => bulk.FindBankDeletion(bankPath));
        }

        public IUserAction FindWaveDeletion(string wavePath)
        {
            return Find<DeleteWaveAction>(wavePath, bulk => bulk.FindWaveDeletion(wavePath));
        }

        public IUserAction FindAddPack(string packPath)
        {
            return Find<AddPackAction>(packPath, bulk => bulk.FindAddPack(packPath));
        }

        public IUserAction FindAddBank(string bankPath)
        {
            return Find<AddBankAction>(bankPath, bulk => bulk.FindAddBank(bankPath));
        }

        public IUserAction FindAddWave(string wavePath)
        {
            return Find<AddWaveAction>(wavePath, bulk => bulk.FindAddWave(wavePath));
        }

        /// <summary>
        /// The first action whose asset path contains the path.
        /// </summary>
        public IUserAction FindAction(string path)
        {
            foreach (IUserAction action in Actions)
            {
                var bulkAction = action as BulkAction;
                // The match is a case-sensitive substring test, so Pack\Bank matches an action on
                // Pack\Bank\Wave. The first match in list order wins, including one found inside a
                // nested bulk action.
                IUserAction found = bulkAction != null ? bulkAction.FindAction(path)
                    : (action.GetAssetPath() != null && action.GetAssetPath().Contains(path) ? action : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The actions whose node (or the node they add to) lies in the bank.
        /// </summary>
        public IEnumerable<IUserAction> FindActions(BankNode bankNode)
        {
            var actions = new List<IUserAction>();
            foreach (IUserAction action in Actions)
            {
                var bulkAction = action as BulkAction;
                if (bulkAction != null)
                {
                    actions.AddRange(bulkAction.FindActions(bankNode));
                }
                else if (EditorTreeNode.FindParentBankNode(action.Node ?? (action.ActionParameters == null ? null : action.ActionParameters.ParentNode)) == bankNode)
                {
                    actions.Add(action);
                }
            }
            return actions;
        }

        private IUserAction Find<T>(string path, Func<BulkAction, IUserAction> findInBulk) where T : IUserAction
        {
            foreach (IUserAction action in Actions)
            {
                var bulkAction = action as BulkAction;
                IUserAction found = bulkAction != null ? findInBulk(bulkAction)
                    : (action is T && string.Equals(action.GetAssetPath(), path, StringComparison.CurrentCultureIgnoreCase) ? action : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
