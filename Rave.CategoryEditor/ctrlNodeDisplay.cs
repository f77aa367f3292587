/*
 * Lays out a tree node and its surroundings as a grid. Ancestors are stacked in the node's column,
 * previous siblings sit to its left, next siblings to its right, and the node's own cell is in the
 * bottom row. One cell is active at a time: a blue frame is drawn behind it, clicks or Ctrl+arrow
 * keys move it, and Tab, Enter, Ctrl+O and Space are forwarded to the cell that handles them. Init
 * must run before DisplayNode, because the main cell is built with the stored remote control.
 * Field display requests from the main cell are passed on to every parent cell.
 */
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.PropertiesEditor.Infrastructure.Structs;
using Rave.RemoteControl.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.CategoryEditor
{
    public class ctrlNodeDisplay : TableLayoutPanel
    {
        /// <summary>
        /// The highlighted cell, used by key routing and OnPaint.
        /// </summary>
        Control m_ActiveControl;
        Dictionary<String, CategorySettings> m_CategorySettings;
        /// <summary>
        /// Grid position of m_ActiveControl, cached by SetActiveControl so that key navigation can
        /// find neighbouring cells.
        /// </summary>
        TableLayoutPanelCellPosition m_CellPos;
        ctrlMain m_CurrentNode;
        IRemoteControl m_RemoteControl;
        Timer m_Timer;
        System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Starts with one auto-sized row and column style. DisplayNode sets the real row and
        /// column counts.
        /// </summary>
        public ctrlNodeDisplay()
        {
            InitializeComponent();
            DoubleBuffered = true;

            this.AutoSize = true;
            this.RowStyles.Clear();
            this.ColumnStyles.Clear();
            this.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        }

        /// <summary>
        /// Rebuilds the whole grid for the node, hiding the panel and suspending layout meanwhile
        /// so it does not redraw cell by cell.
        /// </summary>
        public void DisplayNode(ObjectNode shn)
        {
            this.Hide();
            SuspendLayout();
            this.Controls.Clear();

            List<ObjectNode> parents = new List<ObjectNode>();
            List<ObjectNode> siblings = new List<ObjectNode>();
            List<ObjectNode> nextSiblings = new List<ObjectNode>();

            ObjectNode parent = shn.Parent as ObjectNode;
            while (null != parent)
            {
                // Inserting at the front puts the root in row 0 and the immediate parent in the
                // last row above the node.
                parents.Insert(0, parent);
                parent = parent.Parent as ObjectNode;
            }
            // Previous siblings are collected nearest first, so the nearest one lands in column 0.
            // With earlier siblings A then B, the list is [B, A]: B goes to column 0, A to column
            // 1, and the node to column 2.
            ObjectNode prevSibling = shn.PrevNode as ObjectNode;
            while (null != prevSibling)
            {
                siblings.Add(prevSibling);
                prevSibling = prevSibling.PrevNode as ObjectNode;
            }
            ObjectNode nextSibling = shn.NextNode as ObjectNode;
            while (null != nextSibling)
            {
                nextSiblings.Add(nextSibling);
                nextSibling = nextSibling.NextNode as ObjectNode;
            }
            // Example: two ancestors, one previous and three next siblings give 3 rows and 5
            // columns, with the node at column 1, row 2.
            this.RowCount = parents.Count + 1;
            this.ColumnCount = nextSiblings.Count + siblings.Count + 1;
            for (int i = 0; i < parents.Count; ++i)
            {
                if (null == parents[i])
                    continue;
                ctrlParent node = new ctrlParent(parents[i].ObjectInstance, parents[i]);
                node.OnClickEvent += Node_OnClick;
                // Ancestors all share the node's column, so the cells above siblings stay empty.
                this.Controls.Add(node, siblings.Count, i);
            }
            for (int i = 0; i < siblings.Count; ++i)
            {
                if (null == siblings[i])
                    continue;
                ctrlSibling node = new ctrlSibling(siblings[i].ObjectInstance);
                node.OnClickEvent += Node_OnClick;
                this.Controls.Add(node, i, parents.Count);
            }
            // The main cell needs m_RemoteControl, which is why Init has to be called first.
            m_CurrentNode = new ctrlMain(shn.ObjectInstance, m_RemoteControl, shn);
            m_CurrentNode.OnControlDisplay += m_CurrentNode_OnControlDisplay;
            m_CurrentNode.OnClickEvent += Node_OnClick;
            this.Dock = DockStyle.Fill;
            this.Controls.Add(m_CurrentNode, siblings.Count, parents.Count);
            // The old active control was removed by Controls.Clear, so it differs from the new
            // cell and the highlight moves here.
            SetActiveControl(m_CurrentNode);
            for (int i = 0; i < nextSiblings.Count; ++i)
            {
                ctrlSibling node = new ctrlSibling(nextSiblings[i].ObjectInstance);
                node.OnClickEvent += Node_OnClick;
                this.Controls.Add(node, siblings.Count + i + 1, parents.Count);
            }
            ResumeLayout();
            this.Show();
            m_CurrentNode.Focus();
        }

        public void Init(IRemoteControl remoteControl)
        {
            m_RemoteControl = remoteControl;
            m_CategorySettings = new Dictionary<string, CategorySettings>();
            m_Timer.Interval = 100;
            m_Timer.Tick += m_Timer_Tick;
            m_Timer.Start();
        }

        /// <summary>
        /// Routes keys from the editor. Tab, Enter and Ctrl+O go to the main cell or a parent cell,
        /// Space expands a non-main cell, and Ctrl+arrows move the active cell.
        /// </summary>
        internal void HandleKeyInput(Keys keys)
        {
            Control ctrlToSelect = null;
            switch (keys)
            {
                case Keys.Tab:
                case Keys.Tab | Keys.Shift:
                    // Tab always brings the highlight back to the main cell before it handles the
                    // key.
                    SetActiveControl(m_CurrentNode);
                    m_CurrentNode.HandleKeyInput(keys);
                    break;
                case Keys.Space:
                    if (m_ActiveControl != m_CurrentNode)
                    {
                        // The cell is looked up by its cached position. It is expanded only if it
                        // implements IExpandable.
                        IExpandable expandable = GetControlFromPosition(m_CellPos.Column, m_CellPos.Row) as IExpandable;
                        if (expandable != null)
                            expandable.Expand();
                    }
                    break;
                case Keys.Enter:
                    // Enter reaches only the main cell or a parent cell. Sibling cells ignore it.
                    if (m_ActiveControl == m_CurrentNode)
                        m_CurrentNode.HandleKeyInput(keys);
                    else
                    {
                        ctrlParent parent = m_ActiveControl as ctrlParent;
                        if (parent != null)
                            parent.HandleKeyInput(keys);
                    }
                    break;
                case Keys.Up | Keys.Control:
                    // A move that hits an empty cell returns null and leaves the selection
                    // unchanged. For example, Ctrl+Up from a sibling at column 0, row 2 finds
                    // nothing at row 1.
                    if (m_CellPos.Row != 0)
                        ctrlToSelect = GetControlFromPosition(m_CellPos.Column, m_CellPos.Row - 1);
                    break;
                case Keys.Down | Keys.Control:
                    if (m_CellPos.Row != (RowCount - 1))
                        ctrlToSelect = GetControlFromPosition(m_CellPos.Column, m_CellPos.Row + 1);
                    break;
                case Keys.Right | Keys.Control:
                    if (m_CellPos.Column != (ColumnCount - 1))
                        ctrlToSelect = GetControlFromPosition(m_CellPos.Column + 1, m_CellPos.Row);
                    break;
                case Keys.Left | Keys.Control:
                    if (m_CellPos.Column != 0)
                        ctrlToSelect = GetControlFromPosition(m_CellPos.Column - 1, m_CellPos.Row);
                    break;
                case Keys.O | Keys.Control:
                    if (m_ActiveControl == m_CurrentNode)
                        m_CurrentNode.HandleKeyInput(keys);
                    else
                    {
                        ctrlParent parent = m_ActiveControl as ctrlParent;
                        if (parent != null)
                            parent.HandleKeyInput(keys);
                    }
                    break;
            }
            
            if (ctrlToSelect != null)
                SetActiveControl(ctrlToSelect);
        }

        void Node_OnClick(Control ctrl)
        {
            SetActiveControl(ctrl);
        }

        /// <summary>
        /// Inflate(2, 2) grows the rectangle by 2 pixels on each side. Filling it behind the child
        /// control leaves a blue border visible around the active cell.
        /// </summary>
        void OnPaint(object sender, PaintEventArgs e)
        {
            if (null != m_ActiveControl)
            {
                Graphics gfx = e.Graphics;
                Rectangle bounds = m_ActiveControl.Bounds;
                bounds.Inflate(2, 2);
                gfx.FillRectangle(Brushes.Blue, bounds);
            }
        }

        /// <summary>
        /// Does nothing when the cell is already active. Otherwise it deselects the old cell,
        /// selects the new one, updates m_CellPos for navigation, and refreshes so that OnPaint
        /// redraws the frame.
        /// </summary>
        void SetActiveControl(Control ctrl)
        {
            if (m_ActiveControl != ctrl)
            {
                ISelectable selectable = m_ActiveControl as ISelectable;
                if (selectable != null)
                    selectable.Deselect();

                m_ActiveControl = ctrl;

                selectable = m_ActiveControl as ISelectable;
                if (selectable != null)
                    selectable.Select();

                m_CellPos = GetPositionFromControl(ctrl);
                ctrl.Focus();

                this.Refresh();
            }
        }

        /// <summary>
        /// Shows the field chosen in the main cell on every ancestor cell in the grid.
        /// </summary>
        void m_CurrentNode_OnControlDisplay(IFieldDefinition field)
        {
            foreach (var control in Controls)
            {
                if (control as ctrlParent != null)
                    ((ctrlParent)control).DisplayField(field);
            }
        }

        void m_Timer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposing components also disposes the timer created inside that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the timer inside components so that Dispose releases it, and hooks Paint up to
        /// draw the highlight.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_Timer = new Timer(this.components);
            this.SuspendLayout();
            this.m_Timer.Tick += new EventHandler(this.m_Timer_Tick);
            this.AutoSize = true;
            this.Paint += new PaintEventHandler(this.OnPaint);
            this.ResumeLayout(false);
        }
    }
}
