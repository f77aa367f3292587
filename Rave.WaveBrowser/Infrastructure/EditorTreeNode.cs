using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// Base of the wave browser's tree nodes: a node named after the file or folder it stands
    /// for, whose path is built from its ancestors. It is on one or more platforms, each with the
    /// state it is shown in.
    /// </summary>
    public abstract class EditorTreeNode : TreeNode
    {
        /// <summary>
        /// Where the node stands on a platform: built, changed in the pending wave list, changed
        /// here and waiting for the commit, or committed.
        /// </summary>
        public enum NodeDisplayState
        {
            Unbuilt,
            UnbuiltAssetReceived,
            PlatformDefault,
            AddedNotBuilt,
            ChangedNotBuilt,
            Created,
            AddedWaitingCommit,
            ChangedWaitingCommit,
            Changed_Locally,
            eModified,
            AddedSubmitted,
            ChangedSubmitted,
            Committed,
            eEdited
        }

        protected readonly IActionLog m_actionLog;
        protected readonly IWaveBrowser m_waveBrowser;
        private readonly string m_objectName;
        private readonly Dictionary<string, NodeDisplayState> m_platformStates = new Dictionary<string, NodeDisplayState>();

        protected EditorTreeNode(IActionLog actionLog, string objectName, IWaveBrowser waveBrowser)
            : base(objectName)
        {
            m_actionLog = actionLog;
            m_objectName = objectName;
            m_waveBrowser = waveBrowser;
            Name = objectName;
        }

        /// <summary>
        /// When set, a node that is not locked is locked without asking the user first.
        /// </summary>
        public static bool AllowAutoLock { get; set; }

        /// <summary>
        /// The nearest bank node at or above the node that is not a wave folder, or null.
        /// </summary>
        public static BankNode FindParentBankNode(TreeNode node)
        {
            for (TreeNode current = node; current != null; current = current.Parent)
            {
                var bankNode = current as BankNode;
                if (bankNode != null && !(bankNode is WaveFolderNode))
                {
                    return bankNode;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest pack node at or above the node, or null.
        /// </summary>
        public static PackNode FindParentPackNode(TreeNode node)
        {
            for (TreeNode current = node; current != null; current = current.Parent)
            {
                var packNode = current as PackNode;
                if (packNode != null)
                {
                    return packNode;
                }
            }
            return null;
        }

        public string GetObjectName()
        {
            return m_objectName;
        }

        /// <summary>
        /// The path below the wave root: the ancestors' names and this node's, joined by "\".
        /// </summary>
        public virtual string GetObjectPath()
        {
            var parent = Parent as EditorTreeNode;
            return parent == null ? m_objectName : parent.GetObjectPath() + "\\" + m_objectName;
        }

        /// <summary>
        /// The path the built data is named by; the same as the object path unless a node type
        /// says otherwise.
        /// </summary>
        public virtual string GetBuiltPath()
        {
            return GetObjectPath();
        }

        /// <summary>
        /// The names from the top of the tree down to the node, joined by "\": the node's path in
        /// the wave lists.
        /// </summary>
        public string GetTreePath()
        {
            var parent = Parent as EditorTreeNode;
            return parent == null ? m_objectName : parent.GetTreePath() + "\\" + m_objectName;
        }

        public List<string> GetPlatforms()
        {
            return m_platformStates.Keys.ToList();
        }

        public void AddPlatform(string platform, NodeDisplayState state)
        {
            m_platformStates[platform] = state;
        }

        public void RemovePlatform(string platform)
        {
            m_platformStates.Remove(platform);
        }

        public NodeDisplayState GetNodeDisplayState(string platform)
        {
            return m_platformStates[platform];
        }

        public void SetPlatformDisplayState(string platform, NodeDisplayState state)
        {
            m_platformStates[platform] = state;
        }

        /// <summary>
        /// Told the element of the platform's wave list the node was made from; nothing reads it
        /// back, so it is not kept.
        /// </summary>
        public void SetPlatformXmlNode(string platform, XElement element)
        {
        }

        public void UpdateDisplayState(NodeDisplayState state, string platform)
        {
            UpdateDisplayState(state, platform, false, false);
        }

        /// <summary>
        /// Sets the state on the platform ("All": on every platform of the node), on the nodes
        /// below too when recurseChildren is set, and redraws the node (and its ancestors when
        /// updateParents is set).
        /// </summary>
        public void UpdateDisplayState(NodeDisplayState state, string platform, bool recurseChildren, bool updateParents)
        {
            foreach (string nodePlatform in platform == "All" ? GetPlatforms() : new List<string> { platform })
            {
                m_platformStates[nodePlatform] = state;
            }
            if (recurseChildren)
            {
                foreach (EditorTreeNode child in Nodes.OfType<EditorTreeNode>())
                {
                    if (platform == "All" || child.m_platformStates.ContainsKey(platform))
                    {
                        child.UpdateDisplayState(state, platform, true, false);
                    }
                }
            }
            UpdateDisplay();
            for (var parent = Parent as EditorTreeNode; updateParents && parent != null; parent = parent.Parent as EditorTreeNode)
            {
                parent.UpdateDisplay();
            }
        }

        /// <summary>
        /// Shows the node's most recent change over its platforms: green while waiting for the
        /// commit, blue when committed or pending and not yet built.
        /// </summary>
        public virtual void UpdateDisplay()
        {
            ImageIndex = SelectedImageIndex = GetBaseIconIndex(m_waveBrowser);
            NodeDisplayState state = m_platformStates.Values.DefaultIfEmpty(NodeDisplayState.Unbuilt).Max();
            if (state >= NodeDisplayState.AddedSubmitted || state == NodeDisplayState.AddedNotBuilt || state == NodeDisplayState.ChangedNotBuilt)
            {
                ForeColor = Color.Blue;
            }
            else if (state >= NodeDisplayState.Created)
            {
                ForeColor = Color.Green;
            }
            else
            {
                ForeColor = Color.Empty;
            }
        }

        /// <summary>
        /// For lockable nodes: true when the node's path is locked here, or the lock is taken now
        /// (after the user agrees, unless AllowAutoLock is set).
        /// </summary>
        protected bool TryToLockPath()
        {
            if (RaveInstance.RaveAssetManager.IsWavePathLocked(GetObjectPath()))
            {
                return true;
            }
            if (!AllowAutoLock &&
                MessageBox.Show(RaveInstance.ActiveWindow, GetObjectPath() + " is not locked. Lock it for editing?", "Lock " + GetTypeDescription(),
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return false;
            }
            return LockForEditing();
        }

        /// <summary>
        /// For nodes locked with the node above them.
        /// </summary>
        protected bool TryToLockParent()
        {
            var parent = Parent as EditorTreeNode;
            return parent != null && parent.TryToLock();
        }

        public abstract int GetBaseIconIndex(IWaveBrowser waveBrowser);
        public abstract string GetTypeDescription();

        /// <summary>
        /// Whether the node is locked on its own; a node that is not (a folder, a tag) is locked
        /// with the node above it, and a node with no lockable node above it is never locked.
        /// </summary>
        public virtual bool IsNodeTypeLockable()
        {
            return false;
        }

        public virtual bool LockForEditing()
        {
            var parent = Parent as EditorTreeNode;
            return parent != null && parent.LockForEditing();
        }

        public virtual bool TryToLock()
        {
            return TryToLockParent();
        }

        public virtual void Unlock()
        {
        }
    }
}
