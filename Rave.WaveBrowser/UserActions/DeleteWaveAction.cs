/*
 * Deletes a wave from selected platforms as an undoable user action. The constructor derives the
 * asset path, the file path, and the pack, bank and extension-less wave name from the node and its
 * parent bank. doAction refuses if the action log already holds an action on the same asset.
 * Otherwise it locks the bank, drops each platform while saving its display state, and asks the
 * editor tree view to delete the wave node once no platform is left. doUndo reverses both steps.
 * doCommit marks the file for deletion only when the node was removed entirely, then records the
 * delete in each platform's pending list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Rave.AssetManager;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
	public class DeleteWaveAction : UserAction
	{
		private readonly IWaveBrowser m_waveBrowser;
		private readonly EditorTreeNode m_node;
		private readonly string m_pack;
		private readonly string m_bank;
		private readonly string m_waveName;
		private readonly string m_assetPath;
		private readonly string m_filePath;
		private readonly string m_objectName;
		private readonly BankNode m_parent;
		private readonly string m_parentPath;
		private readonly List<string> m_platforms;
		private readonly bool m_skipReferenceCheck;
		/// <summary>
		/// Display state per platform, saved just before that platform is removed and consumed by
		/// doUndo to restore it.
		/// </summary>
		private readonly Dictionary<string, EditorTreeNode.NodeDisplayState> m_previousStates;

		/// <summary>
		/// True only when doAction removed the node from the tree; decides whether undo re-adds it
		/// and whether commit marks the file for deletion.
		/// </summary>
		private bool m_deletedOnAllPlatforms;

		public DeleteWaveAction(IActionParams parameters, bool skipReferenceCheck = false)
		{
			ActionParameters = parameters;
			m_waveBrowser = parameters.WaveBrowser;
			m_node = parameters.Node;
			// No Node property is declared here, so this sets the base Node to the parent bank.
			Node = m_parent = (BankNode) ActionParameters.Node.Parent;
			m_objectName = ActionParameters.Node.GetObjectName();
			m_parentPath = m_parent.GetObjectPath();
			m_previousStates = new Dictionary<string, EditorTreeNode.NodeDisplayState>();
			m_platforms = new List<string>(parameters.Platforms);
			m_skipReferenceCheck = skipReferenceCheck;

			StringBuilder pathBuilder = new StringBuilder();
			pathBuilder.Append(m_parentPath);
			pathBuilder.Append("\\");
			pathBuilder.Append(m_objectName);
			// E.g. parent path "P\\B" and object "w.wav" give "P\\B\\w.wav".
			m_assetPath = pathBuilder.ToString();

			pathBuilder = new StringBuilder();
			pathBuilder.Append(Configuration.PlatformWavePath);
			pathBuilder.Append(m_assetPath);
			// PlatformWavePath is prefixed with no separator added, so any separator must already
			// end it.
			m_filePath = pathBuilder.ToString();


			m_pack = EditorTreeNode.FindParentPackNode(m_node).GetObjectName();
			m_bank = EditorTreeNode.FindParentBankNode(m_node).GetObjectName();
			// Extension stripped: "w.wav" becomes "w", the name passed to DeleteWaveNode.
			m_waveName = Path.GetFileNameWithoutExtension(m_node.GetObjectName());
		}

		public override string GetAssetPath()
		{
			return m_assetPath;
		}

		protected override bool doAction()
		{
			// Deleting is refused while another logged action targets the same asset path, so
			// earlier edits must be committed first.
			if(ActionParameters.ActionLog != null && ActionParameters.ActionLog.SearchForAction(GetAssetPath()) != null)
			{
				ErrorManager.HandleInfo( "There are pending actions on " + GetAssetPath() + " - you must commit your changes before you delete this wave.");
				return false;
			}

			if(!m_parent.TryToLock())
			{
				return false;
			}

			foreach(string platform in m_platforms)
			{
				// Dictionary.Add throws if the same platform key is added twice.
				m_previousStates.Add(platform, m_node.GetNodeDisplayState(platform));
				m_node.RemovePlatform(platform);
			}

			IWaveEditorTreeView editorTreeView = m_waveBrowser.GetEditorTreeView();
			TreeView treeView = m_waveBrowser.GetEditorTreeView().GetTreeView();

			m_deletedOnAllPlatforms = false;
			if(m_node.GetPlatforms().Count == 0)
			{
				if(treeView.InvokeRequired)
				{
					// On the marshalled path the result of DeleteWaveNode is captured and checked
					// after the call returns.
					bool deleted = false;
					treeView.Invoke((MethodInvoker) delegate
					{
						deleted = editorTreeView.DeleteWaveNode(m_parent.FullPath, m_waveName, m_skipReferenceCheck);
					});
					if(!deleted)
					{
						return false;
					}
				}
				else
				{
					// A false result from the tree view ends the action with
					// m_deletedOnAllPlatforms still false.
					if(!editorTreeView.DeleteWaveNode(m_parent.FullPath, m_waveName, m_skipReferenceCheck))
					{
						return false;
					}
				}

				m_deletedOnAllPlatforms = true;
			}

			// BeginUpdate/EndUpdate hold off repainting while the node redraws its state.
			treeView.BeginUpdate();
			m_node.UpdateDisplay();
			treeView.EndUpdate();

			return true;
		}

		protected override bool doCommit()
		{
			if(m_deletedOnAllPlatforms)
			{
				try
				{
					// The changelist is created on first use and kept on the asset manager for
					// later wave changes.
					if(RaveInstance.RaveAssetManager.WaveChangeList == null)
					{
						RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList("[Rave] Wave/Midi Changelist");
					}
					RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForDelete(m_filePath);
				}
				catch(Exception e)
				{
					// A failure reports the error and returns before any pending list is written.
					ErrorManager.HandleError(e, false);
					return false;
				}
			}

			foreach(string platform in m_platforms)
			{
				ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordDeleteWave(m_parentPath + "\\" + m_node.GetObjectName());
			}

			return true;
		}

		protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
		{
			temporaryWaveList.RecordDeleteWave(m_parentPath + "\\" + m_node.GetObjectName());
			return true;
		}

		public override string GetSummary()
		{
			StringBuilder platforms = new StringBuilder();

			for(int i = 0; i < ActionParameters.Platforms.Count; i++)
			{
				platforms.Append(ActionParameters.Platforms[i]);

				if(i != ActionParameters.Platforms.Count - 1)
				{
					platforms.Append(",");
				}
			}

			StringBuilder summary = new StringBuilder();
			summary.Append("delete wave ");
			summary.Append(m_objectName);
			summary.Append(" in ");
			summary.Append(m_parentPath);
			summary.Append(" on ");
			summary.Append(platforms.ToString());

			return summary.ToString();
		}

		protected override bool doUndo()
		{
			TreeView treeView = m_waveBrowser.GetEditorTreeView().GetTreeView();

			if(m_deletedOnAllPlatforms)
			{
				if(treeView.InvokeRequired)
				{
					// The node is re-inserted under the parent's FullPath on the tree view's
					// thread when a marshalled call is required.
					treeView.Invoke(new System.Action<string, EditorTreeNode>(m_waveBrowser.GetEditorTreeView().AddWaveNode), new object[] {m_parent.FullPath, m_node});
				}
				else
				{
					m_waveBrowser.GetEditorTreeView().AddWaveNode(m_parent.FullPath, m_node);
				}
			}

			foreach(string platform in m_platforms)
			{
				// Each saved state is removed as it is restored, so the map is empty again for a
				// later doAction.
				m_node.AddPlatform(platform, m_previousStates[platform]);
				m_previousStates.Remove(platform);
			}

			treeView.BeginUpdate();
			m_node.UpdateDisplay();
			treeView.EndUpdate();

			return true;
		}
	}
}
