/*
 * Deletes a tag from a chosen set of platforms as an undoable user action. The constructor
 * snapshots the tag's per-platform values and remembers its parent and path. doAction locks the
 * owning node, drops the listed platforms and detaches the tag from the tree once none remain.
 * doUndo writes the snapshot back and reattaches the node if it was detached. doApply and doCommit
 * record the deletion by path in pending wave lists.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Rave.AssetManager;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
	public class DeleteTagAction : UserAction
	{
		private readonly TagNode m_node;
		private readonly string m_nodePath;
		private readonly EditorTreeNode m_parent;
		private readonly Dictionary<string, string> m_tagPlatformValues;
		/// <summary>
		/// Set by doAction when the tag left the tree, so doUndo knows to add it back; cleared
		/// again on undo.
		/// </summary>
		private bool m_removedNode;

		public DeleteTagAction(IActionParams parameters)
		{
			ActionParameters = parameters;
			// The base Node is the tag's parent, while the Node property below hides it and
			// returns the tag itself.
			base.Node = m_parent = (EditorTreeNode) ActionParameters.Node.Parent;
			m_nodePath = ActionParameters.Node.GetObjectPath();
			m_node = ActionParameters.Node as TagNode;
			// Copied now, before any platform is removed, so doUndo can restore the values; Values
			// is read directly, so the node is expected to be a TagNode.
			m_tagPlatformValues = new Dictionary<string, string>(m_node.Values);
		}

		public EditorTreeNode Node
		{
			get { return m_node; }
		}

		public override string GetAssetPath()
		{
			return m_nodePath;
		}

		protected override bool doAction()
		{
			EditorTreeNode parent = m_parent;
			// A tag under a wave is locked through the wave's parent rather than the wave.
			if(parent.GetType() == typeof(WaveNode))
			{
				parent = (EditorTreeNode) parent.Parent;
			}

			if(!parent.TryToLock())
			{
				return false;
			}

			foreach(string platform in ActionParameters.Platforms)
			{
				ActionParameters.Node.RemovePlatform(platform);
			}

			// Only when every platform is gone is the node taken out of the tree; Invoke keeps the
			// collection change on the tree view's thread.
			if(ActionParameters.Node.GetPlatforms().Count == 0)
			{
				if(ActionParameters.ParentNode.TreeView.InvokeRequired)
				{
					ActionParameters.ParentNode.TreeView.Invoke(new System.Action<TreeNode>(ActionParameters.ParentNode.Nodes.Remove), new object[] {ActionParameters.Node});
				}
				else
				{
					ActionParameters.ParentNode.Nodes.Remove(ActionParameters.Node);
				}

				m_removedNode = true;
			}

			return true;
		}

		protected override bool doUndo()
		{
			foreach(string platform in ActionParameters.Platforms)
			{
				m_node.SetValue(platform, m_tagPlatformValues[platform]);
			}

			if(m_removedNode)
			{
				if(ActionParameters.ParentNode.TreeView.InvokeRequired)
				{
					ActionParameters.ParentNode.TreeView.Invoke(new System.Func<TreeNode, int>(ActionParameters.ParentNode.Nodes.Add), new object[] {ActionParameters.Node});
				}
				else
				{
					ActionParameters.ParentNode.Nodes.Add(ActionParameters.Node);
				}

				m_removedNode = false;
			}

			return true;
		}

		protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
		{
			temporaryWaveList.RecordDeleteTag(m_nodePath);
			return true;
		}

		protected override bool doCommit()
		{
			foreach(string platform in ActionParameters.Platforms)
			{
				m_node.RemoveValue(platform);
				ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordDeleteTag(m_nodePath);
			}

			ActionParameters.Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.eEdited, "All");
			return true;
		}

		public override string GetSummary()
		{
			StringBuilder platforms = new StringBuilder();

			// Joins the platform names with commas and no trailing one, e.g. [A, B] gives "A,B".
			for(int i = 0; i < ActionParameters.Platforms.Count; i++)
			{
				platforms.Append(ActionParameters.Platforms[i]);

				if(i != ActionParameters.Platforms.Count - 1)
				{
					platforms.Append(",");
				}
			}

			StringBuilder summary = new StringBuilder();
			summary.Append("delete bank ");
			summary.Append(m_node.GetTagName());
			summary.Append(" from ");
			summary.Append(m_nodePath);
			summary.Append(" on ");
			summary.Append(platforms.ToString());

			return summary.ToString();
		}
	}
}
