using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Rave.Metadata;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    /// <summary>
    ///     Action event that triggers the creation of a new bank.
    /// </summary>
    public class AddBankAction : UserAction
    {
        readonly string m_AssetPath;
        readonly string m_FolderPath;
        readonly string m_parentPath;

        public AddBankAction(IActionParams parameters)
        {
            // Invalid names are rejected here, before any path is built or any folder touched.
            if (!RaveUtils.StringIsValidObjectName(parameters.Name))
            {
                throw new Exception("Bank name " + parameters.Name + " in " + parameters.ParentNode.GetObjectPath() +
                                    " contains invalid characters");
            }

            ActionParameters = parameters;

            // Work out where things will be
            m_parentPath = ActionParameters.ParentNode.GetObjectPath();
            // For example, parent path "Sfx" and name "Door" give the asset path "Sfx\Door".
            var assetPath = new StringBuilder();
            assetPath.Append(m_parentPath);
            assetPath.Append("\\");
            assetPath.Append(ActionParameters.Name);
            m_AssetPath = assetPath.ToString();

            // The folder path is PlatformWavePath followed directly by the asset path, with no
            // separator inserted.
            var folderPath = new StringBuilder();
            folderPath.Append(Configuration.PlatformWavePath);
            folderPath.Append(m_AssetPath);
            m_FolderPath = folderPath.ToString();
        }

        public override string GetAssetPath()
        {
            return m_AssetPath;
        }

        protected override bool doAction()
        {
            // check in the action log that there are no pending changes that might be conflicting. This 
            // will only be the case if someone tries to add a bank with the same name, and then deletes it
            // without committing. It will also handle any attempts to assign the same name to the same bank

            if (ActionParameters.ActionLog != null &&
                ActionParameters.ActionLog.SearchForAction(m_AssetPath) != null)
            {
                StringBuilder msg = new StringBuilder();
                msg.Append("There are pending actions for ");
                msg.Append(m_AssetPath);
                msg.Append(" - you must commit your changes before you add this bank again");
                ErrorManager.HandleInfo(msg.ToString());
                return false;
            }

            // double check again that we're not going to create a duplicate bank
            foreach (EditorTreeNode node in ActionParameters.ParentNode.Nodes)
            {
                if (node.GetObjectName() == ActionParameters.Name)
                {
                    return false;
                }
            }

            // If we weren't passed in a node to act on
            if (Node == null)
            {
                Node = new BankNode(ActionParameters.ActionLog, ActionParameters.Name, ActionParameters.WaveBrowser);

                // push a display state on to the node to indicate that it is pending
                foreach (string platform in ActionParameters.Platforms)
                {
                    Node.AddPlatform(platform, EditorTreeNode.NodeDisplayState.Created);
                }
            }

            // lock the parent node and create the folder
            if (ActionParameters.ParentNode.TryToLock())
            {
                try
                {
                    Directory.CreateDirectory(m_FolderPath);
                }
                catch (Exception)
                {
                    Debug.WriteLine("Failed to created directory - " + m_FolderPath);
                    // The node is not yet in the tree here, so this only undoes a node built
                    // above.
                    Node.Remove();
                    return false;
                }

                // Add back into the project structure
                if (ActionParameters.TreeView.InvokeRequired)
                {
                    ActionParameters.TreeView.Invoke((Func<TreeNode, int>)ActionParameters.ParentNode.Nodes.Add, Node);
                }
                else
                {
                    ActionParameters.ParentNode.Nodes.Add(Node);
                }

                Node.UpdateDisplay();
                ActionParameters.ParentNode.Expand();

                // The node has no TreeView until it is attached, so selection is skipped in that
                // case.
                if (Node.TreeView != null)
                {
                    Node.TreeView.SelectedNode = Node;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        protected override bool doUndo()
        {
            if (Node == null)
            {
                return false;
            }

            // A failed delete is only reported; the node is still removed from the tree and the
            // undo counts as successful.
            try
            {
                Directory.Delete(m_FolderPath, true);

            }
            catch
            {
                ErrorManager.HandleInfo("Unable to delete file: " + ActionParameters.Name);
            }

            ActionParameters.ParentNode.Nodes.Remove(Node);
            return true;
        }

        protected override bool doCommit()
        {
            // Each selected platform gets its own pending wave list entry and committed display
            // state.
            foreach (string platform in ActionParameters.Platforms)
            {
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordAddBank(m_parentPath + "\\" + ActionParameters.Name);

                Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.Committed, platform, true, true);
            }

            return true;
        }

        protected override bool doApply(IPendingWaveList waveList, string platform)
        {
            // Records the same path as doCommit, but only in the given list, and leaves the node
            // display unchanged.
            waveList.RecordAddBank(m_parentPath + "\\" + ActionParameters.Name);

            return true;
        }

        public override string GetSummary()
        {
            var platformList = new StringBuilder();
            // Platforms are joined with commas and no spaces, for example "PS4,XBOXONE".
            for (int i = 0; i < ActionParameters.Platforms.Count; i++)
            {
                platformList.Append(ActionParameters.Platforms[i]);
                if (i != ActionParameters.Platforms.Count - 1)
                {
                    platformList.Append(",");
                }
            }

            var msg = new StringBuilder();
            msg.Append("new bank ");
            msg.Append(ActionParameters.Name);
            msg.Append(" in ");
            msg.Append(m_parentPath);
            msg.Append(" added on ");
            msg.Append(platformList.ToString());

            return msg.ToString();
        }
    }
}
