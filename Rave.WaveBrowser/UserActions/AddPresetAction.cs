/*
 * Creates a preset node under a parent tree node as a pending user action, then writes the
 * addition into each platform's pending wave list on commit. The constructor fixes the parent, its
 * path, the asset path and any node passed in. doAction locks a suitable ancestor, builds or
 * reuses the node and marks it Created per platform. doUndo takes out only a node this action
 * built. doCommit and doApply record the preset against pending wave lists.
 */
using System.Text;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    using System;

    /// <summary>
    /// Action event that triggers the creation of a new preset.
    /// </summary>
    public class AddPresetAction : UserAction
    {
        /// <summary>
        /// Parent path, a backslash, then the name: parent "SFX\\Weapons" and name "Loud" give
        /// "SFX\\Weapons\\Loud", the key used in pending wave list records.
        /// </summary>
        readonly string m_AssetPath;
        readonly EditorTreeNode m_Parent = null;
        readonly string m_ParentPath;
        /// <summary>
        /// Holds the passed-in node when it is a PresetNode, otherwise stays null until doAction
        /// builds one; doUndo sets it back to null.
        /// </summary>
        PresetNode m_Node = null;


        public AddPresetAction(ActionParams parameters)
        {

            ActionParameters = parameters;
            m_Parent = ActionParameters.ParentNode;
            m_ParentPath = m_Parent.GetObjectPath();
            // The "as" cast yields null both for a missing node and for a node of another type,
            // and either case makes doAction build a fresh PresetNode.
            m_Node = ActionParameters.Node as PresetNode;

            var assetPath = new StringBuilder();
            assetPath.Append(m_ParentPath);
            assetPath.Append("\\");
            assetPath.Append(ActionParameters.Name);
            m_AssetPath = assetPath.ToString();
        }

        /// <summary>
        /// A separate property that hides UserAction.Node; it returns m_Node only when the action
        /// is referenced as AddPresetAction.
        /// </summary>
        public EditorTreeNode Node
        {
            get
            {
                return m_Node;
            }
        }
        /// <summary>
        /// Gets the asset path - this only really makes sense if it is a pending asset
        /// </summary>
        /// <returns>The path of the asset</returns>
        public override string GetAssetPath()
        {
            return m_AssetPath;
        }

        protected override bool  doAction()
        {
	        // only parent nodes and the wave slots are lockable
            EditorTreeNode lockableNode = m_Parent;
            // Exact type comparison: a parent that is precisely a WaveNode is not locked itself,
            // so its own tree parent is locked instead, while subclasses of WaveNode are locked
            // directly.
            if (lockableNode.GetType() == typeof(WaveNode))
            {
                lockableNode = (EditorTreeNode)(m_Parent).Parent;
            }


            if (lockableNode.TryToLock())
            {
                // A passed-in node is not added here; only a node built by this action is added to
                // the parent.
                if (m_Node == null)
                {
                    if (ActionParameters.Name == null)
                    {
                        return false;
                    }

                    
                    m_Node = new PresetNode(ActionParameters.ActionLog, ActionParameters.Name, ActionParameters.WaveBrowser);

                    // The Nodes collection must be changed on the tree view's UI thread, so Add is
                    // marshalled through Invoke when the call comes from another thread.
                    if (m_Parent.TreeView.InvokeRequired)
                    {
                        m_Parent.TreeView.Invoke((Func<TreeNode, int>)m_Parent.Nodes.Add, m_Node);
                    }
                    else
                    {
                        m_Parent.Nodes.Add(m_Node);
                    }
                }

                // Runs for passed-in and newly built nodes alike, flagging each platform as
                // pending creation before the display refresh.
                foreach (string platform in ActionParameters.Platforms)
                {
                    m_Node.AddPlatform(platform, EditorTreeNode.NodeDisplayState.Created);
                }

                m_Node.UpdateDisplay();
                
                return true;
            }

            return false;
        }

        protected override bool doUndo()
        {
            // Only a node this action built is taken out of the tree, and a passed-in node stays.
            // Returning true either way lets UserAction.Undo clear its executed flag.
            if (ActionParameters.Node == null)
            {
                if (m_Parent.TreeView.InvokeRequired)
                {
                    m_Parent.TreeView.Invoke((Action<TreeNode>)m_Parent.Nodes.Remove, m_Node);
                }
                else
                {
                    m_Parent.Nodes.Remove(m_Node);
                }
                m_Node = null;
            }
            return true;
        }

        protected override bool doCommit()
        {
            foreach (string platform in ActionParameters.Platforms)
            {
                // Value is indexed by platform name, so it needs an entry for every platform in
                // Platforms; the node is then shown as committed on that platform.
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordAddPreset(m_AssetPath, ActionParameters.Value[platform]);

                m_Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.Committed, platform, true, true);
            }

            return true;
        }

        protected override bool doApply(IPendingWaveList waveList, string platform)
        {
            waveList.RecordAddPreset(m_AssetPath, platform);

            return true;
        }

        public override string GetSummary()
        {
            // Joins platforms with commas, so PC and PS3 give "PC,PS3" and a summary such as "new
            // tag Loud in SFX\\Weapons added on PC,PS3".
            var platformList = new StringBuilder();
            for (int i = 0; i < ActionParameters.Platforms.Count; i++)
            {
                platformList.Append(ActionParameters.Platforms[i]);
                if(i != ActionParameters.Platforms.Count-1)
                {
                    platformList.Append(",");
                }
            }

            var msg = new StringBuilder();
            msg.Append("new tag ");
            msg.Append(ActionParameters.Name);
            msg.Append(" in ");
            msg.Append(m_ParentPath);
            msg.Append(" added on ");
            msg.Append(platformList.ToString());

            return msg.ToString();
        }
    }
}
