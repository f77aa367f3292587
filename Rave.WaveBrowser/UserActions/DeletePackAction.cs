/*
 * Removes a pack node from selected platforms, and removes it from the tree view's root node
 * collection once it has no platforms left. doAction refuses while the action log has pending
 * actions on the pack's path and needs no lock. Otherwise it saves and strips each platform's
 * display state and detaches the node when none remain. doCommit and doApply both revert any
 * checked-out lock file and mark it for delete on the shared wave changelist. doCommit then
 * records the pack deletion in each platform's pending list, while doApply records it only in the
 * given temporary list. doUndo reattaches the node and restores the saved states.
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
    public class DeletePackAction : UserAction
    {
        /// <summary>
        /// Built by plain concatenation of PlatformWavePath and the object path with no separator
        /// added, so one of the two must supply it.
        /// </summary>
        private readonly string m_FolderPath;
        private readonly string m_AssetPath;
        private readonly List<string> m_Platforms;
        private readonly Dictionary<string, EditorTreeNode.NodeDisplayState> m_PreviousStates;
        /// <summary>
        /// Set when doAction detached the node because it had no platforms left; doUndo reattaches
        /// it only then.
        /// </summary>
        private bool bDeleteAll;
        private readonly TreeView m_TreeView;

        public DeletePackAction(IActionParams parameters)
        {
            ActionParameters = parameters;
            // The pack's full object path serves as the asset path, the pending-list key, and,
            // after the platform wave path, the disk folder.
            m_AssetPath = ActionParameters.Node.GetObjectPath();
            m_TreeView = parameters.TreeView;
            m_PreviousStates = new Dictionary<string, EditorTreeNode.NodeDisplayState>();
            m_Platforms = new List<string>(parameters.Platforms);

            StringBuilder stringBuilder = new StringBuilder();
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
            // Are there pending actions on the pack?
            if (ActionParameters.ActionLog != null && ActionParameters.ActionLog.SearchForAction(GetAssetPath()) != null)
            {
                ErrorManager.HandleInfo(
                    "There are pending actions on " + GetAssetPath() +
                    " - you must commit your changes before you delete this pack.", false);
                return false;
            }

            // for each platform that is selected for removal, record the previous state in case
            // we have to undo the action, then remove that platform from the nodes display state
            foreach (string platform in m_Platforms)
            {
                // Add throws on a repeated platform name, so doAction must not run again before
                // doUndo has cleared the entries.
                m_PreviousStates.Add(platform, ActionParameters.Node.GetNodeDisplayState(platform));
                ActionParameters.Node.RemovePlatform(platform);
            }

            bDeleteAll = false;
            if (ActionParameters.Node.GetPlatforms().Count == 0)
            {
                // this means that we have removed this node from all platforms!  Gotta remove it and delete it from perforce entirely
                if(ActionParameters.TreeView.InvokeRequired)
                {
                    // The node is removed through the tree view's root Nodes collection,
                    // marshalled to the UI thread when InvokeRequired is true.
                    ActionParameters.TreeView.Invoke(new Action<TreeNode>(ActionParameters.TreeView.Nodes.Remove), ActionParameters.Node);
                }
                else
                {
                    ActionParameters.TreeView.Nodes.Remove(ActionParameters.Node);
                }
                bDeleteAll = true;
            }

            // update the appearance of the node
            ActionParameters.Node.UpdateDisplay();

            return true;
        }

        /// <summary>
        /// Lock-file failures are caught, reported and returned as false before any pending list is
        /// updated.
        /// </summary>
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

                    if (RaveInstance.AssetManager.IsCheckedOut(m_FolderPath + "\\" + ".lock", false))
                    {
                        IAsset temporaryAsset = RaveInstance.RaveAssetManager.WaveChangeList.GetAsset(m_FolderPath + "\\" + ".lock");
                        // If the changelist returns no asset for the lock, this call throws and
                        // the catch below reports it and returns false.
                        temporaryAsset.Revert(true);
                    }

                    RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForDelete(m_FolderPath + "\\" + ".lock");
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
                return false;
            }

            // for each selected platform... record the pack for this platform as deleted
            foreach (string platform in m_Platforms)
            {
                // This loop sits outside the try, and every platform records the same m_AssetPath.
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordDeletePack(
                    m_AssetPath);
            }

            return true;
        }

        /// <summary>
        /// Runs the same lock-file revert and delete as doCommit on the shared changelist, then
        /// records the pack deletion only in the temporary list.
        /// </summary>
        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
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

                    if (RaveInstance.AssetManager.IsCheckedOut(m_FolderPath + "\\" + ".lock", false))
                    {
                        IAsset temporaryAsset = RaveInstance.RaveAssetManager.WaveChangeList.GetAsset(m_FolderPath + "\\" + ".lock");
                        temporaryAsset.Revert(true);
                    }

                    RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForDelete(m_FolderPath + "\\" + ".lock");
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
                return false;
            }

            temporaryWaveList.RecordDeletePack(m_AssetPath);

            return true;
        }

        /// <summary>
        /// Platforms are joined with commas and no spaces; e.g. pack SFX\Pack on P1 and P2 gives
        /// "delete pack SFX\Pack on P1,P2".
        /// </summary>
        public override string GetSummary()
        {
            // build a string out of platform names
            StringBuilder platforms = new StringBuilder();

            for(int platformIndex = 0; platformIndex < ActionParameters.Platforms.Count; platformIndex++)
            {
                platforms.Append(ActionParameters.Platforms[platformIndex]);
                if(platformIndex != ActionParameters.Platforms.Count-1)
                    platforms.Append(",");
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("delete pack ");
            builder.Append(m_AssetPath);
            builder.Append(" on ");
            builder.Append(platforms.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Reattaches the node under ActionParameters.ParentNode when doAction detached it,
        /// marshalling to that node's TreeView thread if needed. It then restores each platform's
        /// saved display state.
        /// </summary>
        protected override bool doUndo()
        {
            if(bDeleteAll)
            {
                if (ActionParameters.ParentNode.TreeView.InvokeRequired)
                {
                    ActionParameters.ParentNode.TreeView.Invoke(new Func<TreeNode, int>(ActionParameters.ParentNode.Nodes.Add), ActionParameters.Node);
                }
                else
                {
                    ActionParameters.ParentNode.Nodes.Add(ActionParameters.Node);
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

        #endregion
    }
}
