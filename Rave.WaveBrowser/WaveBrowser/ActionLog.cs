/*
 * Keeps a history of user edits in two lists: an undo list of applied, uncommitted actions and a
 * redo list of undone ones. AddAction appends to the undo list and empties the redo list.
 * UndoLastAction and RedoNextAction move the last action from one list to the other, but only when
 * that action's own Undo or Action call reports success. Commit first validates the affected banks
 * and asks about warnings, then commits the undo list from oldest to newest behind a busy popup.
 * The search methods scan the same undo list to find pending actions for a path or a bank.
 */
using System.Collections.Generic;
using System.Text;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using SWF = System.Windows.Forms;
using System;
using Rave.WaveBrowser.UserActions;
using Rave.Utils;
using Rave.Instance;

namespace Rave.WaveBrowser.WaveBrowser
{
    public class ActionLog : IActionLog
    {
        /// <summary>
        /// Undone actions; the last element is the next one to redo, and the list is emptied
        /// whenever a new action is added.
        /// </summary>
        readonly List<IUserAction>  m_redoLog;
        /// <summary>
        /// Applied but uncommitted actions in the order they were made; the last element is the
        /// next one to undo, and Commit and every search walk it from the oldest.
        /// </summary>
        readonly List<IUserAction>  m_undoLog;

        public ActionLog()
        {
            m_undoLog = new List<IUserAction>();
            m_redoLog = new List<IUserAction>();
        }

        /// <summary>
        /// Pushes a new edit onto the undo stack. The redo stack is cleared.
        /// </summary>
        public void AddAction(IUserAction action)
        {
            m_undoLog.Add(action);
            // Redo entries were undone from an earlier state, so once a new edit is made they can
            // no longer be replayed.
            m_redoLog.Clear();
        }

        /// <summary>
        /// Drops all pending edits from both lists without undoing or committing any of them.
        /// </summary>
        public void Reset()
        {
            m_undoLog.Clear();
            m_redoLog.Clear();
        }

        /// <summary>
        /// Peeks at the next action to undo without removing it; returns null when nothing is
        /// pending.
        /// </summary>
        public IUserAction GetUndoAction()
        {
            if(m_undoLog.Count > 0)
                return m_undoLog[m_undoLog.Count - 1];

            return null;
        }

        /// <summary>
        /// Peeks at the next action to redo without removing it; returns null when the redo list is
        /// empty.
        /// </summary>
        public IUserAction GetRedoAction()
        {
            if(m_redoLog.Count > 0)
                return m_redoLog[m_redoLog.Count - 1];

            return null;
        }

        /// <summary>
        /// The action leaves the undo list only when its Undo returns true; otherwise it stays on
        /// top, so a later call retries the same action.
        /// </summary>
        public void UndoLastAction()
        {
            if (m_undoLog.Count > 0)
            {
                IUserAction actionToUndo = m_undoLog[m_undoLog.Count - 1];
                if (actionToUndo.Undo())
                {
                    m_undoLog.Remove(actionToUndo);
                    // The check compares exact types, so only an object whose runtime type is
                    // BulkAction itself is kept out of the redo list.
                    if(actionToUndo.GetType() != typeof(BulkAction)) // we do not wish to redo bulk actions
                        m_redoLog.Add(actionToUndo);
                }
            }
        }

        /// <summary>
        /// Mirrors undo: the action moves back to the end of the undo list only if Action() returns
        /// true, and the rest of the redo list is kept.
        /// </summary>
        public void RedoNextAction()
        {
            if (m_redoLog.Count > 0)
            {
                IUserAction actionToRedo = m_redoLog[m_redoLog.Count - 1];
                if(actionToRedo.Action())
                {
                    m_redoLog.Remove(actionToRedo);
                    m_undoLog.Add(actionToRedo);
                }
            }
        }

        /// <summary>
        /// Returns false without committing anything when validation fails or the user cancels at
        /// the warning prompt. It stops at the first action that returns false or throws, so
        /// earlier actions stay committed and later ones are not attempted. Neither list is changed
        /// here.
        /// </summary>
        public bool Commit()
        {
            if (!ValidateActions())
                return false;

            bool success = true;
            
            using (var form = new Rave.Utils.Popups.frmBusy(false))
            {
                form.SetStatusText("Working...");
                form.Show();

                int counter = 0;
                foreach (IUserAction action in m_undoLog)
                {
                    counter++;

                    form.SetStatusText("Commiting: " + action.GetSummary());
                    // Example with 3 actions: 1/3 gives 33.33, truncated to 33; then 66; then 100.
                    form.SetProgress((int)(((float)counter / m_undoLog.Count) * 100.0f));
                    // Lets the busy form repaint between commits, since this loop runs on the
                    // calling thread.
                    SWF.Application.DoEvents();
                    try
                    {
                        if (!action.Commit())
                        {
                            success = false;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.HandleError(ex, false);
                        success = false;
                        break;
                    }
                }

                // Runs after both success and failure, because break only leaves the loop.
                form.FinishedWorking();
            }

            return success;
        }

        /// <summary>
        /// Lists one summary per pending action, oldest first, each ending in CRLF; returns an
        /// empty string when nothing is pending.
        /// </summary>
        public string GetCommitSummary()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IUserAction action in m_undoLog)
            {
                sb.AppendFormat("{0}\r\n", action.GetSummary());
            }

            return sb.ToString();
        }

        public int GetCommitLogCount()
        {
            return m_undoLog.Count;
        }

        /// <summary>
        /// Compares paths with ==, which is an exact, case-sensitive match. When the scan reaches a
        /// BulkAction, the method returns that bulk action's own lookup result and looks at no
        /// later actions.
        /// </summary>
        public IUserAction SearchForPackDeletion(string packPath)
        {
            foreach (IUserAction action in m_undoLog)
            {
                var deleteAction = action as DeletePackAction;
                var bulkAction = action as BulkAction;

                if (deleteAction != null)
                {
                    if (deleteAction.GetAssetPath() == packPath)
                        return deleteAction;
                }
                else if (bulkAction != null)
                {
                    return bulkAction.FindPackDeletion(packPath);
                }
            }

            return null;
        }

        public IUserAction SearchForBankDeletion(string bankPath)
        {
            foreach (IUserAction action in m_undoLog)
            {
                var deleteAction = action as DeleteBankAction;
                var bulkAction = action as BulkAction;

                if (deleteAction != null)
                {
                    if (deleteAction.GetAssetPath() == bankPath)
                        return deleteAction;
                }
                else if (bulkAction != null)
                {
                    return bulkAction.FindBankDeletion(bankPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as the pack and bank versions, matching DeleteWaveAction paths exactly.
        /// </summary>
        public IUserAction SearchForWaveDeletion(string wavePath)
        {
            foreach (IUserAction action in m_undoLog)
            {
                var deleteAction = action as DeleteWaveAction;
                var bulkAction = action as BulkAction;

                if (deleteAction != null)
                {
                    if (deleteAction.GetAssetPath() == wavePath)
                        return deleteAction;
                }
                else if (bulkAction != null)
                {
                    return bulkAction.FindWaveDeletion(wavePath);
                }
            }

            return null;
        }

        public IUserAction SearchForPackAdd(string packPath)
        {
            foreach (IUserAction action in m_undoLog)
            {
                var addAction = action as AddPackAction;
                var bulkAction = action as BulkAction;

                if (addAction != null)
                {
                    if (addAction.GetAssetPath() == packPath)
                        return addAction;
                }
                else if (bulkAction != null)
                {
                    return bulkAction.FindAddPack(packPath);
                }
            }

            return null;
        }

        public IUserAction SearchForBankAdd(string bankPath)
        {
            foreach (IUserAction action in m_undoLog)
            {
                var addAction = action as AddBankAction;
                var bulkAction = action as BulkAction;

                if (addAction != null)
                {
                    if (addAction.GetAssetPath() == bankPath)
                        return addAction;
                }
                else if (bulkAction != null)
                {
                    return bulkAction.FindAddBank(bankPath);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the other searches, the wave-add match ignores case, using current-culture rules.
        /// </summary>
        public IUserAction SearchForWaveAdd(string wavePath)
        {
            foreach (IUserAction action in m_undoLog)
            {
                var addAction = action as AddWaveAction;
                var bulkAction = action as BulkAction;

                if (addAction != null)
                {
                    if (addAction.GetAssetPath().Equals(wavePath, StringComparison.CurrentCultureIgnoreCase))
                        return addAction;
                }
                else if (bulkAction != null)
                {
                    return bulkAction.FindAddWave(wavePath);
                }
            }

            return null;
        }

        /// <summary>
        /// The direct test is a substring match, so a path of "Bank1" also matches an action on
        /// "Bank10". Actions with a null asset path skip that test. A MoveWaveAction matches only
        /// when its delete or add half has exactly this path. As in the other searches, the first
        /// BulkAction ends the scan with its own result.
        /// </summary>
        public IUserAction SearchForAction(string path)
        {
            foreach (IUserAction action in m_undoLog)
            {
                if (null != action.GetAssetPath() && action.GetAssetPath().Contains(path))
                    return action;

                var tempBulkAction = action as BulkAction;
                if (tempBulkAction != null)
                    return tempBulkAction.FindAction(path);

                var moveWaveAction = action as MoveWaveAction;
                if (moveWaveAction != null)
                {
                    if (moveWaveAction.DeleteWaveAction.GetAssetPath() == path) return moveWaveAction;
                    if (moveWaveAction.AddWaveAction.GetAssetPath() == path) return moveWaveAction;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every pending action tied to this bank, with no de-duplication. Bulk actions
        /// contribute whatever their FindActions returns. Moves count if the bank's path contains
        /// the source wave's path or the destination parent's path. Tag actions match at pack
        /// level. All other actions match when their parent bank node is this bank.
        /// </summary>
        public IEnumerable<IUserAction> SearchForActions(BankNode bankNode)
        {
            var actions = new List<IUserAction>();
            foreach(IUserAction action in m_undoLog)
            {
                var bulkAction = action as BulkAction;
                if (null != bulkAction)
                {
                    actions.AddRange(bulkAction.FindActions(bankNode));
                    continue;
                }

                var moveWaveAction = action as MoveWaveAction;
                if (null != moveWaveAction)
                {
                    if(bankNode.FullPath.Contains(moveWaveAction.DeleteWaveAction.Node.FullPath))
                        actions.Add(moveWaveAction);
                    else if(bankNode.FullPath.Contains(moveWaveAction.AddWaveAction.Node.Parent.FullPath))
                        actions.Add(moveWaveAction);

                    continue;
                }

                if (action is AddTagAction || action is DeleteTagAction || action is ModifyTagAction)
                {
                    //Tag actions relates to the pack as a whole so search for actions on pack level
                    if (EditorTreeNode.FindParentPackNode(action.Node) == EditorTreeNode.FindParentPackNode(bankNode))
                    {
                        actions.Add(action);
                    }
                    continue;
                }
                if (EditorTreeNode.FindParentBankNode(action.Node) == bankNode)
                    actions.Add(action);
            }

            return actions;
        }

        /// <summary>
        /// Errors and warnings collect into two builders: change-wave-file actions check
        /// themselves, and the distinct banks found are checked by VoiceWaveValidator. Warnings are
        /// shown before errors, so choosing OK can still end in failure when errors exist.
        /// </summary>
        private bool ValidateActions()
        {
            StringBuilder errorText = new StringBuilder();
            StringBuilder warningText = new StringBuilder();

            var bankNodesToValidate = new List<BankNode>();

            //Find the bank nodes referenced before validating (to keep bank nodes unique)
            foreach (IUserAction action in m_undoLog)
            {
                //Try to find a bank node
                if (!AddBankNode(action.ActionParameters, bankNodesToValidate))
                {
                    //Move operations has two nodes...
                    var moveAction = action as MoveWaveAction;
                    // A move is inspected only when its own parameters yield no bank; each half
                    // can then add a different bank.
                    if (null != moveAction)
                    {
                        AddBankNode(moveAction.AddWaveAction.ActionParameters, bankNodesToValidate);
                        AddBankNode(moveAction.DeleteWaveAction.ActionParameters, bankNodesToValidate);
                    }
                }

                var changeWaveFileAction = action as ChangeWaveFileAction;
                if (null != changeWaveFileAction)
                    changeWaveFileAction.Validate(errorText, warningText);
            }

            var validator = new Validators.VoiceWaveValidator();
            validator.Validate(bankNodesToValidate, errorText, warningText);

            //Print warnings
            if (warningText.Length > 0)
            {
                string msg = string.Format("The following warning(s) occurred:{0}{1}{0}Continue with submit?", Environment.NewLine + Environment.NewLine, warningText);
                // Cancel aborts the commit; OK falls through to the error check.
                if (SWF.MessageBox.Show(RaveInstance.ActiveWindow, msg, @"Continue Submit?", SWF.MessageBoxButtons.OKCancel, SWF.MessageBoxIcon.Warning) == SWF.DialogResult.Cancel)
                    return false;
            }

            //Throw exception if errors
            if (errorText.Length > 0)
            {
                ErrorManager.HandleError(errorText.ToString(), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Try to find the parent bank node from the action parameters and add it to the bank node array, if it's not already there.
        /// </summary>
        private static bool AddBankNode(IActionParams actionParams, IList<BankNode> bankNodes)
        {
            // Returns true whenever a parent bank is found, even if it was already in the list.
            // Returns false for null parameters, a null parent node, or a node with no bank above
            // it.
            if (null == actionParams)
                return false;

            //Find the bank node referenced
            EditorTreeNode node = actionParams.ParentNode;
            if (null != node)
            {
                //Find parent bank node
                BankNode bankNode = EditorTreeNode.FindParentBankNode(node);
                if (null != bankNode)
                {
                    //Insert unique bank node
                    if (!bankNodes.Contains(bankNode))
                        bankNodes.Add(bankNode);
                    return true;
                }
            }

            return false;
        }
    }
}
