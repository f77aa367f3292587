/*
 * Gives a variable field a grid cell edited through a combo box. When editing starts, the cell
 * fills the box with the variables the object reports for this field and puts the stored value in
 * its text. When the grid detaches the editor, the text is written back. VariableRefEditor
 * implements the grid's editing-control contract: it reports its text as the value, keeps every
 * key for itself and flags the grid's current cell dirty on each text change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Cell of a variable field: the editor offers the variables the object can use, and any
    /// other name may be typed.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlVariableRefCell : ctrlFieldTextCell
    {
        public override Type EditType
        {
            get { return typeof(VariableRefEditor); }
        }

        public override CellType Type
        {
            get { return CellType.VARREF; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            Bind(objectInstance, parent, fieldInstance, fieldAlias);
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            var editor = (VariableRefEditor)DataGridView.EditingControl;
            // The box may still hold the list of the last cell it edited, so it is emptied before
            // this object's variables are added.
            editor.Items.Clear();
            // Every variable the object reports for this field is listed, not just some of them.
            foreach (string variable in m_objectInstance.GetObjectVariables(m_fieldInstance.Name, VariableListType.AllVariables))
            {
                editor.Items.Add(variable);
            }
            // The stored value is set after the list is filled; as a free-text combo box it shows
            // the value even when it names no listed variable.
            editor.Text = GetValue();
        }

        public override void DetachEditingControl()
        {
            // Writes the combo's text into the field before the base call detaches the editor.
            WriteEditorText();
            base.DetachEditingControl();
        }
    }

    /// <summary>
    /// The editing control of a variable cell.
    /// </summary>
    [DesignerCategory("code")]
    class VariableRefEditor : ComboBox, IDataGridViewEditingControl
    {
        public object EditingControlFormattedValue
        {
            // The grid reads the value as the box's text; assigned values are dropped because the
            // cell sets the text itself in InitializeEditingControl.
            get { return Text; }
            set { }
        }

        public int EditingControlRowIndex { get; set; }
        public DataGridView EditingControlDataGridView { get; set; }
        public bool EditingControlValueChanged { get; set; }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursor; }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return Text;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
        }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            // Returning true keeps every key in the combo box, so arrow keys move through its list
            // instead of moving the grid's current cell.
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Any text change, typed or chosen from the list, marks the edit as changed; the null
            // check covers text set before the grid has attached the control.
            EditingControlValueChanged = true;
            if (EditingControlDataGridView != null)
            {
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
            base.OnTextChanged(e);
        }
    }
}
