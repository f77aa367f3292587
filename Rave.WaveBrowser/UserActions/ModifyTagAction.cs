/*
 * Sets new per-platform values on a tag as an undoable user action. The constructor snapshots the
 * tag's current values. doAction locks the owning node, marks each listed platform modified and
 * writes the value from ActionParameters.Value. doUndo writes the snapshot back. doCommit records
 * each change in that platform's pending wave list and marks it edited.
 */
using System.Collections.Generic;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
	public class ModifyTagAction : UserAction
	{
		private readonly Dictionary<string, string> m_OriginalValues;
		private readonly TagNode m_TagNode;
		private readonly string m_objectPath;

		public ModifyTagAction(IActionParams parameters)
		{
			ActionParameters = parameters;
			m_objectPath = ActionParameters.Node.GetObjectPath();
			m_TagNode = ActionParameters.Node as TagNode;
			base.Node = m_TagNode;
			// Snapshot used by doUndo; a platform missing from it makes the indexer there throw.
			m_OriginalValues = new Dictionary<string, string>(m_TagNode.Values);
		}

		public EditorTreeNode Node
		{
			get { return m_TagNode; }
		}

		public override string GetAssetPath()
		{
			return m_objectPath;
		}

		protected override bool doAction()
		{
			EditorTreeNode parent = (EditorTreeNode) ActionParameters.Node.Parent;
			// A tag under a wave is locked via the wave's parent rather than the wave itself.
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
				ActionParameters.Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.eModified, platform);

				if(m_TagNode != null)
				{
					// ActionParameters.Value is read per platform, so it needs an entry for every
					// listed platform; doApply and doCommit read it the same way.
					m_TagNode.SetValue(platform, ActionParameters.Value[platform]);
				}
			}

			return true;
		}

		protected override bool doUndo()
		{
			foreach(string platform in ActionParameters.Platforms)
			{
				if(m_TagNode != null)
				{
					m_TagNode.SetValue(platform, m_OriginalValues[platform]);
				}
			}
			return true;
		}

		protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
		{
			temporaryWaveList.RecordModifyTag(m_objectPath, ActionParameters.Value[platform]);

			return true;
		}

		protected override bool doCommit()
		{
			foreach(string platform in ActionParameters.Platforms)
			{
				ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordModifyTag(m_objectPath, ActionParameters.Value[platform]);
				ActionParameters.Node.UpdateDisplayState(EditorTreeNode.NodeDisplayState.eEdited, platform);
			}

			return true;
		}

		public override string GetSummary()
		{
			return "modify tag (" + ActionParameters.Platforms + ") " + m_objectPath + " new value: \"" + ActionParameters.Value + "\"";
		}
	}
}
