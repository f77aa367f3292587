/*
 * Removes a bank node from one or more platforms in the wave tree, and detaches it from its parent
 * pack node once no platforms remain. doAction refuses while the action log holds any pending
 * action on the bank's asset path. Otherwise it takes the parent lock, saves each platform's
 * display state and strips those platforms; doUndo puts the node and states back. doCommit retires
 * the folder's lock file through the shared wave changelist and records the bank deletion in each
 * platform's pending wave list. doApply records the deletion only in a given temporary list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Solvitra.AssetManager.Interfaces;

namespace Rave.WaveBrowser.UserActions
{
    public class DeleteBankAction : UserAction
    {
        /// <summary>
        /// Parent path, a backslash, then the bank name; e.g. parent SFX\Pack and bank Hits give
        /// SFX\Pack\Hits.
        /// </summary>
        private readonly string m_AssetPath;
        /// <summary>
        /// PlatformWavePath joined directly to the asset path with no separator added; the lock
        /// file is looked for at this path plus \.lock.
        /// </summary>
        private readonly string m_FolderPath;
        private readonly string m_ObjectName;
        private readonly PackNode m_Parent;
        private readonly string m_ParentPath;
        /// <summary>
        /// Copy of the selected platforms taken at construction, so doAction and doUndo walk the
        /// same set.
        /// </summary>
        private readonly List<string> m_Platforms;
        private readonly Dictionary<string, EditorTreeNode.NodeDisplayState> m_PreviousStates;
        /// <summary>
        /// Set by doAction when the node lost its last platform and was detached from the parent;
        /// tells doUndo to reattach it.
        /// </summary>
        private bool bDeleteAll;

        public DeleteBankAction(IActionParams parameters)
        {
            ActionParameters = parameters;
            // The direct cast throws unless the parent node is a PackNode.
            m_Parent = (PackNode) ActionParameters.ParentNode;
            m_ObjectName = ActionParameters.Node.GetObjectName();
            m_ParentPath = m_Parent.GetObjectPath();
            m_PreviousStates = new Dictionary<string, EditorTreeNode.NodeDisplayState>();
            m_Platforms = new List<string>(parameters.Platforms);

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(m_ParentPath);
            stringBuilder.Append("\\");
            stringBuilder.Append(m_ObjectName);
            m_AssetPath = stringBuilder.ToString();

            stringBuilder = new StringBuilder();
            stringBuilder.Append(Configuration.PlatformWavePath);
            stringBuilder.Append(m_AssetPath);
            m_FolderPath = stringBuilder.ToString();
        }
        public EditorTreeNode Node
        {
            get { return ActionParameters.Node; }
        }

        #region LoggableAction Members

        public override string GetAssetPath()
        {
            return m_AssetPath;
        }

        #endregion

        #region UserAction Members

        protected override bool doAction()
        {
            // A null action log skips the pending-action check entirely.
            if (ActionParameters.ActionLog != null &&
                ActionParameters.ActionLog.SearchForAction(m_AssetPath) != null)
            {
                ErrorManager.HandleInfo("There are pending actions on " + m_AssetPath +
                                        " - you must commit your changes before you delete this bank.", false);
                return false;
            }
            // make sure we can obtain the lock on the parent folder
            else if (ActionParameters.ParentNode.TryToLock())
            {
                // for each platform that is selected for removal, record the previous state in case
                // we have to undo the action, then remove that platform from the nodes display state
                foreach (string platform in m_Platforms)
                {
                    // Add throws on a duplicate key, so the platform list must not repeat a name
                    // and doAction must not rerun before doUndo.
                    m_PreviousStates.Add(platform, ActionParameters.Node.GetNodeDisplayState(platform));
                    ActionParameters.Node.RemovePlatform(platform);
                }

                bDeleteAll = false;
                if (ActionParameters.Node.GetPlatforms().Count == 0)
                {
                    // this means that we have removed this node from all platforms!  Gotta remove it and delete it from perforce entirely
                    if (m_Parent.TreeView.InvokeRequired)
                    {
                        // Node collections must be changed on the thread that owns the TreeView;
                        // Invoke runs the removal there and waits for it.
                        m_Parent.TreeView.Invoke(new Action<TreeNode>(m_Parent.Nodes.Remove), ActionParameters.Node);
                    }
                    else
                    {
                        m_Parent.Nodes.Remove(ActionParameters.Node);
                    }
                    bDeleteAll = true;
                }

                // update the appearance of the node
                ActionParameters.Node.UpdateDisplay();

                return true;
            }

            return false;
        }

        protected override bool doCommit()
        {
            // revert and delete the lock file in the dir
            try
            {
                if (RaveInstance.AssetManager.ExistsAsAsset(m_FolderPath + "\\" + ".lock", false))
                {
                    if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                    {
                        RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList(
                            "[Rave] Wave Changelist");
                    }

                    // A checked-out lock is reverted first, so it is no longer open for edit when
                    // it is marked for delete.
                    if (RaveInstance.AssetManager.IsCheckedOut(m_FolderPath + "\\" + ".lock", false))
                    {
                        IAsset asset = RaveInstance.RaveAssetManager.WaveChangeList.GetAsset(m_FolderPath + "\\" +
                                                                                             ".lock");
                        // If the changelist returns no asset, the revert is skipped and the lock
                        // is still marked for delete.
                        if (asset != null)
                        {
                            asset.Revert(true);
                        }
                    }

                    RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForDelete(m_FolderPath + "\\" + ".lock");
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
                return false;
            }

            // This loop is outside the try, so a missing pending list throws to the caller; it
            // iterates ActionParameters.Platforms rather than the m_Platforms copy.
            foreach (string platform in ActionParameters.Platforms)
            {
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordDeleteBank(
                    m_ParentPath + "\\" + m_ObjectName);
                ActionParameters.Node.RemovePlatform(platform);
            }

            return true;
        }

        /// <summary>
        /// Reattaches the node first when doAction detached it, then restores each platform with
        /// its saved state. A platform with no saved state makes the lookup throw.
        /// </summary>
        protected override bool doUndo()
        {
            if (bDeleteAll)
            {
                if (m_Parent.TreeView.InvokeRequired)
                {
                    // Nodes.Add returns the new node's index, hence the Func<TreeNode, int>
                    // delegate for Invoke.
                    m_Parent.TreeView.Invoke(new Func<TreeNode, int>(m_Parent.Nodes.Add), ActionParameters.Node);
                }
                else
                {
                    m_Parent.Nodes.Add(ActionParameters.Node);
                }
            }


            // for any platforms we had selected, put that node back in its original state
            foreach (string platform in m_Platforms)
            {
                ActionParameters.Node.AddPlatform(platform, m_PreviousStates[platform]);
                m_PreviousStates.Remove(platform);
            }

            ActionParameters.Node.UpdateDisplay();

            return true;
        }

        /// <summary>
        /// Records the deletion only in the temporary list; the lock file and changelist are left
        /// alone.
        /// </summary>
        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            temporaryWaveList.RecordDeleteBank(
                m_ParentPath + "\\" + m_ObjectName);

            return true;
        }

        /// <summary>
        /// Platforms are joined with commas and no spaces; e.g. bank Hits in SFX\Pack on P1 and P2
        /// gives "delete bank Hits from SFX\Pack on P1,P2".
        /// </summary>
        public override string GetSummary()
        {
            // build a string out of platform names
            StringBuilder platforms = new StringBuilder();

            for (int platformIndex = 0; platformIndex < ActionParameters.Platforms.Count; platformIndex++)
            {
                platforms.Append(ActionParameters.Platforms[platformIndex]);
                if (platformIndex != ActionParameters.Platforms.Count - 1)
                    platforms.Append(",");
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("delete bank ");
            builder.Append(m_ObjectName);
            builder.Append(" from ");
            builder.Append(m_ParentPath);
            builder.Append(" on ");
            builder.Append(platforms.ToString());
            return builder.ToString();
        }

        #endregion
    }
}
