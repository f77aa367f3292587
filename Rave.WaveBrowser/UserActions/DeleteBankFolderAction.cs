/*
 * Removes a bank folder node from selected platforms in the wave tree, and detaches it from its
 * parent pack node once no platforms remain. doAction takes the parent lock, saves and strips each
 * selected platform's display state, and detaches the node if it has no platforms left. doUndo
 * reverses that using the saved states and the bDeleteAll flag. doCommit marks the folder's lock
 * file for delete on the shared wave changelist and records the folder deletion in each platform's
 * pending wave list. doApply runs the same lock-file step but records the deletion only into the
 * temporary list it is given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Rave.Instance;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.UserActions
{
    public class DeleteBankFolderAction : UserAction
    {
        /// <summary>
        /// Parent path, a backslash, then the folder name; used for logging and as the pending wave
        /// list entry.
        /// </summary>
        private readonly string m_AssetPath;
        /// <summary>
        /// Disk location of the folder: PlatformWavePath joined to the asset path with no separator
        /// added, so the lock file sits at this path plus \.lock.
        /// </summary>
        private readonly string m_FolderPath;
        private readonly string m_ObjectName;
        private readonly PackNode m_Parent;
        private readonly string m_ParentPath;
        private readonly List<string> m_Platforms;
        private readonly Dictionary<string, EditorTreeNode.NodeDisplayState> m_PreviousStates;
        /// <summary>
        /// True once doAction has detached the node from its parent; doUndo reattaches it only
        /// then.
        /// </summary>
        private bool bDeleteAll;

        public DeleteBankFolderAction(IActionParams parameters)
        {
            ActionParameters = parameters;
            // The parent comes from the tree node itself and must be a PackNode, or the cast
            // throws.
            m_Parent = (PackNode) ActionParameters.Node.Parent;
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
            // make sure we can obtain the lock on the parent folder
            if (m_Parent.TryToLock())
            {
                // for each platform that is selected for removal, record the previous state in case
                // we have to undo the action, then remove that platform from the nodes display state
                foreach (string platform in m_Platforms)
                {
                    // Add throws on a repeated platform, so doAction must not run twice without
                    // doUndo in between.
                    m_PreviousStates.Add(platform, ActionParameters.Node.GetNodeDisplayState(platform));
                    ActionParameters.Node.RemovePlatform(platform);
                }

                bDeleteAll = false;
                if (ActionParameters.Node.GetPlatforms().Count == 0)
                {
                    // this means that we have removed this node from all platforms!  Gotta remove it and delete it from perforce entirely
                    if(m_Parent.TreeView.InvokeRequired)
                    {
                        // The removal is marshalled to the TreeView's owning thread when called
                        // from another thread; Invoke waits for it to finish.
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



        /// <summary>
        /// Marks the lock file for delete only when it exists as an asset, creating the shared
        /// changelist first if none exists. A failure there is reported and returns false before
        /// any pending list is touched.
        /// </summary>
        protected override bool doCommit()
        {
            // delete the lock file in the dir
            try
            {
                if (RaveInstance.AssetManager.ExistsAsAsset(m_FolderPath + "\\" + ".lock", false))
                {
                    if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                    {
                        RaveInstance.RaveAssetManager.WaveChangeList = RaveInstance.AssetManager.CreateChangeList(
                            "[Rave] Wave Changelist");
                    }
                    RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForDelete(m_FolderPath + "\\" + ".lock");
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
                return false;
            }

            // for each selected platform... record the bank folder for this platform as deleted
            foreach (string platform in m_Platforms)
            {
                // This loop is outside the try, so a null pending list for a platform throws to
                // the caller instead of being reported.
                ActionParameters.WaveBrowser.GetPendingWaveLists().GetPendingWaveList(platform).RecordDeleteBankFolder(
                    m_ParentPath + "\\" + m_ObjectName);
            }

            return true;
        }

        /// <summary>
        /// Applying also stages the lock file deletion on the shared changelist, not only in the
        /// temporary list, before recording the folder deletion there.
        /// </summary>
        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            try
            {
                // delete the lock file in the dir
                if (RaveInstance.AssetManager.ExistsAsAsset(m_FolderPath + "\\" + ".lock", false))
                {
                    if (RaveInstance.RaveAssetManager.WaveChangeList == null)
                    {
                        RaveInstance.RaveAssetManager.WaveChangeList =
                            RaveInstance.AssetManager.CreateChangeList("[Rave] Wave Changelist");
                    }

                    RaveInstance.RaveAssetManager.WaveChangeList.MarkAssetForDelete(m_FolderPath + "\\" + ".lock");
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
                return false;
            }

            temporaryWaveList.RecordDeleteBankFolder(m_ParentPath + "\\" + m_ObjectName);

            return true;
        }

        /// <summary>
        /// Platforms are joined with commas and no spaces; e.g. folder Hits in SFX\Pack on P1 and
        /// P2 gives "delete bank folder Hits in SFX\Pack on P1,P2".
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
            builder.Append("delete bank folder ");
            builder.Append(m_ObjectName);
            builder.Append(" in ");
            builder.Append(m_ParentPath);
            builder.Append(" on ");
            builder.Append(platforms.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Reattaches the node when doAction detached it, then restores each platform with its
        /// saved state. This relies on doAction having stored every platform.
        /// </summary>
        protected override bool doUndo()
        {
            if(bDeleteAll)
            {
                if (m_Parent.TreeView.InvokeRequired)
                {
                    // Nodes.Add returns an index, so the delegate passed to Invoke is a
                    // Func<TreeNode, int>.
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
        #endregion
    }
}
