/*
 * Implements the undoable action that adds a bank folder. The constructor checks the name and
 * fixes both the asset path and the on-disk folder path. doAction locks the parent and adds the
 * node and the directory, and doUndo removes them. doCommit and doApply record the addition in
 * pending wave lists, one per platform. The node is built once and kept, so a redo after an undo
 * re-adds the same node.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    /// <summary>
    /// Adds a folder of banks under a pack (or bank folder) and makes its directory at once.
    /// </summary>
    public class AddBankFolderAction : UserAction
    {
        private readonly string m_assetPath;
        private readonly string m_folderPath;

        public AddBankFolderAction(IActionParams parameters)
        {
            // The check runs before any state is set, so an invalid name throws from the
            // constructor and no action object is made.
            if (!RaveUtils.StringIsValidObjectName(parameters.Name))
            {
                throw new Exception("Bank folder name " + parameters.Name + " in " + parameters.ParentNode.GetObjectPath() + " contains invalid characters");
            }
            ActionParameters = parameters;
            // For example, a parent at Pack\Folder and the name Sfx give Pack\Folder\Sfx; the
            // folder path puts the platform wave root in front of it.
            m_assetPath = parameters.ParentNode.GetObjectPath() + "\\" + parameters.Name;
            m_folderPath = Configuration.PlatformWavePath + m_assetPath;
        }

        public override string GetAssetPath()
        {
            return m_assetPath;
        }

        protected override bool doAction()
        {
            EditorTreeNode parent = ActionParameters.ParentNode;
            // A sibling with the same text, compared case-sensitively, stops the action before the
            // lock is tried. A failed lock also returns false with nothing changed.
            if (parent.Nodes.Cast<TreeNode>().Any(node => node.Text == ActionParameters.Name) || !parent.TryToLock())
            {
                return false;
            }
            // Node survives undo and redo, so only the first run builds it and marks it as added
            // and waiting for commit on every chosen platform.
            if (Node == null)
            {
                Node = new BankFolderNode(ActionParameters.ActionLog, ActionParameters.Name, ActionParameters.WaveBrowser);
                foreach (string platform in ActionParameters.Platforms)
                {
                    Node.AddPlatform(platform, EditorTreeNode.NodeDisplayState.AddedWaitingCommit);
                }
            }
            // The tree is changed through Invoke, so a call from a worker thread reaches the
            // TreeView's UI thread.
            Invoke(() => parent.Nodes.Add(Node));
            Node.UpdateDisplay();
            parent.Expand();
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(m_folderPath);
            return true;
        }

        protected override bool doUndo()
        {
            // The folder is removed only if it still exists and is empty, so files put in it since
            // then are never deleted with it.
            if (Directory.Exists(m_folderPath) && !Directory.EnumerateFileSystemEntries(m_folderPath).Any())
            {
                Directory.Delete(m_folderPath);
            }
            Invoke(() => ActionParameters.ParentNode.Nodes.Remove(Node));
            return true;
        }

        protected override bool doCommit()
        {
            foreach (string platform in ActionParameters.Platforms)
            {
                // Each platform's pending list records the path, and then the node is marked as
                // submitted on that platform.
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordAddBankFolder(m_assetPath);
                Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.AddedSubmitted, platform, true, true);
            }
            return true;
        }

        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            // doApply records into the temporary list it is given and leaves the node's display
            // untouched.
            temporaryWaveList.RecordAddBankFolder(m_assetPath);
            return true;
        }

        public override string GetSummary()
        {
            return "new bank folder " + ActionParameters.Name + " in " + ActionParameters.ParentNode.GetObjectPath() + " added on " + string.Join(",", ActionParameters.Platforms);
        }

        private void Invoke(Action change)
        {
            // A parent that is not in a tree has no TreeView, and the change then runs directly.
            TreeView treeView = ActionParameters.ParentNode.TreeView;
            if (treeView != null && treeView.InvokeRequired)
            {
                treeView.Invoke(change);
            }
            else
            {
                change();
            }
        }
    }
}
