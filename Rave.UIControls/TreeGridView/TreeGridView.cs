using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.UIControls.TreeGridView
{
    /// <summary>
    /// A grid whose rows form a tree: the first column shows each node indented by its level, with
    /// a box to expand or collapse it; the rows of collapsed nodes' descendants are hidden. Nodes
    /// are added in tree order (a node after its parent and the parent's earlier children).
    /// </summary>
    [DesignerCategory("code")]
    public class TreeGridView : DataGridView
    {
        internal const int Indent = 16;

        public TreeGridView()
        {
            Nodes = new List<TreeGridNode>();
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            MultiSelect = false;
        }

        /// <summary>
        /// The nodes at the top of the tree.
        /// </summary>
        public List<TreeGridNode> Nodes { get; private set; }

        /// <summary>
        /// Adds a node (at the top when parent is null) as a new last row: its text in the first
        /// column, then the given cells.
        /// </summary>
        public TreeGridNode AddNode(TreeGridNode parent, string text, params DataGridViewCell[] cells)
        {
            var row = new DataGridViewRow();
            var treeCell = new TreeGridCell { Value = text };
            row.Cells.Add(treeCell);
            foreach (DataGridViewCell cell in cells)
            {
                row.Cells.Add(cell ?? new DataGridViewTextBoxCell());
            }
            var node = new TreeGridNode(this, parent, row);
            treeCell.Node = node;
            (parent == null ? Nodes : parent.Nodes).Add(node);
            row.Tag = node;
            Rows.Add(row);
            row.Cells[0].ReadOnly = true;
            row.Visible = parent == null || (parent.Row.Visible && parent.IsExpanded);
            return node;
        }

        /// <summary>
        /// Removes every node.
        /// </summary>
        public void ClearNodes()
        {
            Nodes.Clear();
            Rows.Clear();
        }

        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            if (e.ColumnIndex != 0 || e.RowIndex < 0)
            {
                return;
            }
            var node = Rows[e.RowIndex].Tag as TreeGridNode;
            if (node != null && node.Nodes.Count > 0 && e.X < (node.Level + 1) * Indent)
            {
                node.Toggle();
            }
        }

        protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
        {
            base.OnCellDoubleClick(e);
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                var node = Rows[e.RowIndex].Tag as TreeGridNode;
                if (node != null)
                {
                    node.Toggle();
                }
            }
        }
    }

    /// <summary>
    /// One row of a TreeGridView and its place in the tree.
    /// </summary>
    public class TreeGridNode
    {
        private bool m_isExpanded = true;

        internal TreeGridNode(TreeGridView grid, TreeGridNode parent, DataGridViewRow row)
        {
            Grid = grid;
            Parent = parent;
            Row = row;
            Nodes = new List<TreeGridNode>();
            Level = parent == null ? 0 : parent.Level + 1;
        }

        public TreeGridView Grid { get; private set; }
        public TreeGridNode Parent { get; private set; }
        public DataGridViewRow Row { get; private set; }
        public List<TreeGridNode> Nodes { get; private set; }
        public int Level { get; private set; }
        public object Tag { get; set; }

        public bool IsExpanded
        {
            get { return m_isExpanded; }
        }

        public void Expand()
        {
            m_isExpanded = true;
            ShowChildren(Row.Visible);
        }

        public void Collapse()
        {
            m_isExpanded = false;
            ShowChildren(false);
        }

        internal void Toggle()
        {
            if (m_isExpanded)
            {
                Collapse();
            }
            else
            {
                Expand();
            }
            Grid.InvalidateRow(Row.Index);
        }

        private void ShowChildren(bool visible)
        {
            foreach (TreeGridNode child in Nodes)
            {
                if (!visible && Grid.CurrentCell != null && Grid.CurrentCell.OwningRow == child.Row)
                {
                    Grid.CurrentCell = Row.Cells[0];
                }
                child.Row.Visible = visible;
                child.ShowChildren(visible && child.IsExpanded);
            }
        }
    }

    /// <summary>
    /// The first cell of a tree row: its text indented by the node's level, after an expand box
    /// when the node has children.
    /// </summary>
    [DesignerCategory("code")]
    public class TreeGridCell : DataGridViewTextBoxCell
    {
        internal TreeGridNode Node { get; set; }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            int level = Node == null ? 0 : Node.Level;
            cellStyle.Padding = new Padding((level + 1) * TreeGridView.Indent, 0, 0, 0);
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            if (Node == null || Node.Nodes.Count == 0)
            {
                return;
            }
            var box = new Rectangle(cellBounds.X + level * TreeGridView.Indent + 4, cellBounds.Y + (cellBounds.Height - 9) / 2, 8, 8);
            graphics.FillRectangle(Brushes.White, box);
            graphics.DrawRectangle(Pens.Gray, box);
            graphics.DrawLine(Pens.Black, box.Left + 2, box.Top + 4, box.Right - 2, box.Top + 4);
            if (!Node.IsExpanded)
            {
                graphics.DrawLine(Pens.Black, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
            }
        }
    }
}
