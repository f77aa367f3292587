/*
 * Implements the undoable action that sets a tag, with one value per platform, on a node of the
 * wave tree. doAction locks the owning node, reuses the parent's tag of the same name or creates a
 * new one, and adds the chosen platforms with their values. m_createdNode remembers which of the
 * two happened, so doUndo removes the node only if this action made it. doCommit and doApply
 * record the tag and its values into pending wave lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    /// <summary>
    /// Puts a tag with a value per platform on the parent node: a new tag node, or new platforms
    /// of the parent's tag of that name.
    /// </summary>
    public class AddTagAction : UserAction
    {
        private readonly EditorTreeNode m_parent;
        private readonly string m_assetPath;
        private bool m_createdNode;

        public AddTagAction(IActionParams parameters)
        {
            ActionParameters = parameters;
            m_parent = parameters.ParentNode;
            // For example, a parent at Pack\Bank\Wave and the tag name Volume give
            // Pack\Bank\Wave\Volume.
            m_assetPath = m_parent.GetObjectPath() + "\\" + parameters.Name;
        }

        public override string GetAssetPath()
        {
            return m_assetPath;
        }

        protected override bool doAction()
        {
            // Tags on a wave are locked with the wave's bank, as in tag deletion.
            EditorTreeNode lockableNode = m_parent is WaveNode ? (EditorTreeNode)m_parent.Parent : m_parent;
            if (!lockableNode.TryToLock())
            {
                return false;
            }

            // The lookup compares GetTagName, not node text, so a tag already there gains more
            // platforms instead of being added twice.
            var tagNode = m_parent.Nodes.OfType<TagNode>().FirstOrDefault(node => node.GetTagName() == ActionParameters.Name);
            // This is set again on every run. After an undo that removed the node, a redo
            // therefore builds a fresh one.
            m_createdNode = tagNode == null;
            if (m_createdNode)
            {
                tagNode = new TagNode(ActionParameters.ActionLog, ActionParameters.Name, ActionParameters.WaveBrowser);
                Invoke(() => m_parent.Nodes.Add(tagNode));
            }
            Node = tagNode;

            foreach (string platform in ActionParameters.Platforms)
            {
                tagNode.AddPlatform(platform, EditorTreeNode.NodeDisplayState.Created);
                // Value must hold an entry for every chosen platform, because the indexer throws
                // KeyNotFoundException for a missing one.
                tagNode.SetValue(platform, ActionParameters.Value[platform]);
            }
            m_parent.Expand();
            return true;
        }

        protected override bool doUndo()
        {
            var tagNode = (TagNode)Node;
            foreach (string platform in ActionParameters.Platforms)
            {
                // Undo removes the platforms and values named in this action. A reused tag node
                // stays in the tree with any other platforms it had.
                tagNode.RemovePlatform(platform);
                tagNode.RemoveValue(platform);
            }
            if (m_createdNode)
            {
                Invoke(() => m_parent.Nodes.Remove(tagNode));
            }
            return true;
        }

        protected override bool doCommit()
        {
            foreach (string platform in ActionParameters.Platforms)
            {
                // Commit reads Value through the indexer, so each chosen platform must still have
                // a value.
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordAddTag(m_assetPath, ActionParameters.Value[platform]);
                Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.Committed, platform);
            }
            return true;
        }

        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            string value;
            // doApply uses TryGetValue instead, and records a null value for a platform that has
            // no entry in Value.
            temporaryWaveList.RecordAddTag(m_assetPath, ActionParameters.Value.TryGetValue(platform, out value) ? value : null);
            return true;
        }

        public override string GetSummary()
        {
            return "new tag " + ActionParameters.Name + " in " + m_parent.GetObjectPath() + " added on " + string.Join(",", ActionParameters.Platforms);
        }

        private void Invoke(Action change)
        {
            // A parent that is not in a tree has no TreeView, and the change then runs directly.
            TreeView treeView = m_parent.TreeView;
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
