/*
 * Implements the undoable action that adds a top-level pack. The constructor checks the name and
 * fixes the pack folder under the platform wave root. doAction refuses duplicate names and names
 * with pending work, then adds the node and the folder; doUndo takes them away again. doCommit and
 * doApply write the addition into pending wave lists. The node is built once and kept, so undo
 * followed by redo reuses it. The asset path is the bare pack name.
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
    /// Adds a pack at the top of the tree and makes its folder under the wave root.
    /// </summary>
    public class AddPackAction : UserAction
    {
        private readonly string m_folderPath;

        public AddPackAction(IActionParams parameters)
        {
            if (!RaveUtils.StringIsValidObjectName(parameters.Name))
            {
                throw new Exception("Pack name " + parameters.Name + " contains invalid characters");
            }
            ActionParameters = parameters;
            // The name is appended to the wave root as it stands, with no separator added.
            m_folderPath = Configuration.PlatformWavePath + parameters.Name;
        }

        private TreeView TreeView
        {
            // A tree view passed in the parameters wins. Without one, the wave browser's editor
            // tree view is used, read afresh on each access.
            get { return ActionParameters.TreeView ?? ActionParameters.WaveBrowser.GetEditorTreeView().GetTreeView(); }
        }

        public override string GetAssetPath()
        {
            return ActionParameters.Name;
        }

        protected override bool doAction()
        {
            // Any pending action found under the pack's name blocks adding it again until changes
            // are committed. Without an action log this check is skipped.
            if (ActionParameters.ActionLog != null && ActionParameters.ActionLog.SearchForAction(ActionParameters.Name) != null)
            {
                ErrorManager.HandleInfo("There are pending actions for " + ActionParameters.Name + " - you must commit your changes before you add this pack again");
                return false;
            }
            // Names are compared ignoring case, among top-level nodes only, so Music and MUSIC
            // count as the same pack.
            if (TreeView.Nodes.Cast<TreeNode>().Any(node => node.Text.Equals(ActionParameters.Name, StringComparison.OrdinalIgnoreCase)))
            {
                ErrorManager.HandleInfo("There is already a pack named " + ActionParameters.Name);
                return false;
            }

            if (Node == null)
            {
                // IsLoaded is set at once, because a new pack has no content to load.
                Node = new PackNode(ActionParameters.ActionLog, ActionParameters.Name, ActionParameters.WaveBrowser, ActionParameters.Name) { IsLoaded = true };
                foreach (string platform in ActionParameters.Platforms)
                {
                    Node.AddPlatform(platform, EditorTreeNode.NodeDisplayState.Created);
                }
            }
            // The directory is made before the node enters the tree, so if creating it throws, the
            // tree is left unchanged.
            Directory.CreateDirectory(m_folderPath);
            Invoke(() => TreeView.Nodes.Add(Node));
            Node.UpdateDisplay();
            TreeView.SelectedNode = Node;
            return true;
        }

        protected override bool doUndo()
        {
            // Only an empty folder is deleted on undo. A folder that has gained files stays on
            // disk, while the node is still removed.
            if (Directory.Exists(m_folderPath) && !Directory.EnumerateFileSystemEntries(m_folderPath).Any())
            {
                Directory.Delete(m_folderPath);
            }
            Invoke(() => TreeView.Nodes.Remove(Node));
            return true;
        }

        protected override bool doCommit()
        {
            foreach (string platform in ActionParameters.Platforms)
            {
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordAddPack(ActionParameters.Name);
                // On commit the node goes straight to Committed on each platform.
                Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.Committed, platform);
            }
            return true;
        }

        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            temporaryWaveList.RecordAddPack(ActionParameters.Name);
            return true;
        }

        public override string GetSummary()
        {
            return "new pack " + ActionParameters.Name + " added on " + string.Join(",", ActionParameters.Platforms);
        }

        /// <summary>
        /// Tree changes are marshalled onto the tree view's UI thread when called from another
        /// thread.
        /// </summary>
        private void Invoke(Action change)
        {
            if (TreeView.InvokeRequired)
            {
                TreeView.Invoke(change);
            }
            else
            {
                change();
            }
        }
    }
}
