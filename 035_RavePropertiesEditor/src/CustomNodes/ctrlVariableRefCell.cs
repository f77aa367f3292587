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
    public class ctrlVariableRefCell : DataGridViewTextBoxCell, IFieldCell
    {
        private string m_alias;
        private IFieldDefinitionInstance m_fieldInstance;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;

        public override Type EditType
        {
            get { return typeof(VariableRefEditor); }
        }

        public bool IsDefaultValue
        {
            get
            {
                XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                return node == null || node.InnerText == m_fieldInstance.DefaultValue;
            }
        }

        public CellType Type
        {
            get { return CellType.VARREF; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            Value = GetValue();
        }

        private string GetValue()
        {
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            return node != null ? node.InnerText : m_fieldInstance.DefaultValue;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            var editor = (VariableRefEditor)DataGridView.EditingControl;
            editor.Items.Clear();
            foreach (string variable in m_objectInstance.GetObjectVariables(m_fieldInstance.Name, VariableListType.AllVariables))
            {
                editor.Items.Add(variable);
            }
            editor.Text = GetValue();
        }

        public override void DetachEditingControl()
        {
            Control editor = DataGridView.EditingControl;
            if (editor != null && !m_objectInstance.IsReadOnly && editor.Text != GetValue())
            {
                XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                if (node == null)
                {
                    node = m_parentNode.OwnerDocument.CreateElement(m_alias);
                    m_parentNode.AppendChild(node);
                }
                node.InnerText = editor.Text;
                m_objectInstance.MarkAsDirty();
            }
            base.DetachEditingControl();
            Value = GetValue();
        }

        protected override void Dispose(bool disposing)
        {
            m_objectInstance = null;
            m_parentNode = null;
            m_fieldInstance = null;
            base.Dispose(disposing);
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
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        protected override void OnTextChanged(EventArgs e)
        {
            EditingControlValueChanged = true;
            if (EditingControlDataGridView != null)
            {
                EditingControlDataGridView.NotifyCurrentCellDirty(true);
            }
            base.OnTextChanged(e);
        }
    }
}
