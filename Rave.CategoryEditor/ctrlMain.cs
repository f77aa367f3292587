/*
 * A PropertiesTree for one category sits under a bold title. A click or focus on either raises
 * OnClickEvent with this control so its owner can select it, and the owner forwards keys to
 * HandleKeyInput. Each move of the current cell raises OnControlDisplay with that row's field
 * definition, when the row holds a field.
 */
using System;
using rage.ToolLib;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.PropertiesEditor.CustomNodes;
using Rave.PropertiesEditor.PropertiesTree;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.UIControls.TreeGridView;

namespace Rave.CategoryEditor
{
    /// <summary>
    /// The category being edited: its name over its fields, edited in the properties grid (its
    /// parent's values beside them). The field of the current row is the one the parents show.
    /// Tab and Shift+Tab move between fields, Enter edits the value, Ctrl+O flips whether the field
    /// overrides the parent's value.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlMain : UserControl, ISelectable
    {
        private readonly PropertiesTree m_fields;

        public ctrlMain(IObjectInstance category, IRemoteControl remoteControl, ObjectNode node)
        {
            Size = new Size(420, 260);
            Padding = new Padding(2);
            m_fields = new PropertiesTree { Dock = DockStyle.Fill };
            m_fields.EditObject(category);
            m_fields.CurrentCellChanged += (sender, e) => DisplayCurrentField();
            m_fields.Enter += (sender, e) => OnClickEvent.Raise(this);
            var title = new Label { Text = category.Name, Dock = DockStyle.Top, Font = new Font(Font, FontStyle.Bold), Height = 20 };
            title.Click += (sender, e) => OnClickEvent.Raise(this);
            // The grid is added before the title. WinForms docks the last-added control first, so
            // the title takes the top and the grid fills the rest.
            Controls.Add(m_fields);
            Controls.Add(title);
        }

        public event Action<IFieldDefinition> OnControlDisplay;
        public event Action<Control> OnClickEvent;

        public void Select()
        {
            BackColor = SystemColors.Highlight;
            m_fields.Focus();
        }

        public void Deselect()
        {
            BackColor = SystemColors.Control;
        }

        internal void HandleKeyInput(Keys keys)
        {
            DataGridViewRow row = m_fields.CurrentRow;
            switch (keys)
            {
                case Keys.Tab:
                case Keys.Tab | Keys.Shift:
                    // Tab steps forward one row and Shift+Tab steps back one.
                    MoveToField(keys == Keys.Tab ? 1 : -1);
                    break;
                case Keys.Enter:
                    if (row != null)
                    {
                        // Cell 1 is the value cell; editing starts there whatever column was
                        // current.
                        m_fields.CurrentCell = row.Cells[1];
                        m_fields.BeginEdit(true);
                    }
                    break;
                case Keys.O | Keys.Control:
                    // This acts only when the third cell is an editable override cell. The cell is
                    // put into edit, its check box flipped, and EndEdit commits the change.
                    if (row != null && row.Cells[2] is ctrlOverrideParentCell && !row.Cells[2].ReadOnly)
                    {
                        m_fields.CurrentCell = row.Cells[2];
                        m_fields.BeginEdit(true);
                        var editor = m_fields.EditingControl as CheckBox;
                        if (editor != null)
                        {
                            editor.Checked = !editor.Checked;
                        }
                        m_fields.EndEdit();
                    }
                    break;
            }
        }

        private void MoveToField(int step)
        {
            // With no current row the index is -1. Tab then starts at row 0, while Shift+Tab
            // starts at -2, so the loop never runs.
            int index = m_fields.CurrentRow == null ? -1 : m_fields.CurrentRow.Index;
            for (int i = index + step; i >= 0 && i < m_fields.Rows.Count; i += step)
            {
                // Hidden rows, and rows whose node holds no field instance, are skipped. At either
                // end the search stops without wrapping.
                if (m_fields.Rows[i].Visible && ((TreeGridNode)m_fields.Rows[i].Tag).Tag is IFieldDefinitionInstance)
                {
                    // Moving the current cell fires CurrentCellChanged, which shows the new field.
                    m_fields.CurrentCell = m_fields.Rows[i].Cells[0];
                    return;
                }
            }
        }

        private void DisplayCurrentField()
        {
            DataGridViewRow row = m_fields.CurrentRow;
            // Each row's Tag is a TreeGridNode whose own Tag may hold a field instance; other rows
            // raise nothing.
            var field = row == null ? null : ((TreeGridNode)row.Tag).Tag as IFieldDefinitionInstance;
            if (field != null)
            {
                OnControlDisplay.Raise(field.FieldDef);
            }
        }
    }
}
