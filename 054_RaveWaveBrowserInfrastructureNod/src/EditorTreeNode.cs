using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// Base of the wave browser's tree nodes: a node named after the file or folder it stands
    /// for, whose path is built from its ancestors.
    /// </summary>
    public abstract class EditorTreeNode : TreeNode
    {
        protected readonly IActionLog m_actionLog;
        protected readonly IWaveBrowser m_waveBrowser;
        private readonly string m_objectName;

        protected EditorTreeNode(IActionLog actionLog, string objectName, IWaveBrowser waveBrowser)
            : base(objectName)
        {
            m_actionLog = actionLog;
            m_objectName = objectName;
            m_waveBrowser = waveBrowser;
            Name = objectName;
        }

        /// <summary>
        /// The nearest bank node at or above the node, or null.
        /// </summary>
        public static BankNode FindParentBankNode(TreeNode node)
        {
            for (TreeNode current = node; current != null; current = current.Parent)
            {
                var bankNode = current as BankNode;
                if (bankNode != null)
                {
                    return bankNode;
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

        public abstract int GetBaseIconIndex(IWaveBrowser waveBrowser);
        public abstract string GetTypeDescription();
        public abstract bool IsNodeTypeLockable();
        public abstract bool LockForEditing();
        public abstract bool TryToLock();
        public abstract void Unlock();
    }
}
