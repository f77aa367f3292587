using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms
{
    /// <summary>
    /// A tree view whose nodes can be selected together (Ctrl+click adds or removes a node,
    /// Shift+click selects the visible nodes between the last selected one and the clicked one),
    /// and which scrolls while something is dragged near its top or bottom edge.
    /// </summary>
    public class ScrollableTreeView : TreeView
    {
        private const int ScrollMargin = 12;
        private readonly ArrayList m_selectedItems = new ArrayList();
        private readonly Hashtable m_foreColors = new Hashtable();
        private TreeNode m_lastSelectedNode;

        public ScrollableTreeView()
        {
            HideSelection = false;
        }

        /// <summary>
        /// The selected nodes, in the order they were selected.
        /// </summary>
        public ArrayList SelectedItems
        {
            get { return m_selectedItems; }
        }

        /// <summary>
        /// The node selected last; setting it makes it the only selected node.
        /// </summary>
        public TreeNode LastSelectedNode
        {
            get { return m_lastSelectedNode; }
            set
            {
                ClearSelection();
                if (value != null)
                {
                    AddToSelection(value);
                }
                m_lastSelectedNode = value;
                SelectedNode = value;
            }
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            if (e.Node == null)
            {
                return;
            }
            if ((ModifierKeys & Keys.Control) == Keys.Control)
            {
                if (m_selectedItems.Contains(e.Node))
                {
                    RemoveFromSelection(e.Node);
                    e.Cancel = true;
                    return;
                }
                AddToSelection(e.Node);
            }
            else if ((ModifierKeys & Keys.Shift) == Keys.Shift && m_lastSelectedNode != null && m_lastSelectedNode.TreeView == this)
            {
                SelectRange(m_lastSelectedNode, e.Node);
            }
            else
            {
                ClearSelection();
                AddToSelection(e.Node);
            }
            m_lastSelectedNode = e.Node;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A right click selects the node under the pointer, so a context menu acts on it,
            // unless it is already part of the selection.
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = GetNodeAt(e.X, e.Y);
                if (node != null && !m_selectedItems.Contains(node))
                {
                    LastSelectedNode = node;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            Point point = PointToClient(new Point(e.X, e.Y));
            TreeNode node = GetNodeAt(point);
            if (node == null)
            {
                return;
            }
            if (point.Y < ScrollMargin && node.PrevVisibleNode != null)
            {
                node.PrevVisibleNode.EnsureVisible();
            }
            else if (point.Y > ClientSize.Height - ScrollMargin && node.NextVisibleNode != null)
            {
                node.NextVisibleNode.EnsureVisible();
            }
        }

        private void SelectRange(TreeNode from, TreeNode to)
        {
            ClearSelection();
            bool forward = from.Bounds.Y <= to.Bounds.Y;
            for (TreeNode node = from; node != null; node = forward ? node.NextVisibleNode : node.PrevVisibleNode)
            {
                AddToSelection(node);
                if (node == to)
                {
                    break;
                }
            }
        }

        private void AddToSelection(TreeNode node)
        {
            if (!m_selectedItems.Contains(node))
            {
                m_selectedItems.Add(node);
                m_foreColors[node] = node.ForeColor;
                node.BackColor = SystemColors.Highlight;
                node.ForeColor = SystemColors.HighlightText;
            }
        }

        private void RemoveFromSelection(TreeNode node)
        {
            m_selectedItems.Remove(node);
            node.BackColor = Color.Empty;
            node.ForeColor = m_foreColors.ContainsKey(node) ? (Color)m_foreColors[node] : Color.Empty;
            m_foreColors.Remove(node);
        }

        private void ClearSelection()
        {
            foreach (TreeNode node in m_selectedItems.ToArray())
            {
                RemoveFromSelection(node);
            }
        }
    }
}
