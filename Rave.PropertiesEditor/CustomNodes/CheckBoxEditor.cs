/*
 * Provides a check-box editing control for a DataGridView cell that edits a yes/no or tristate
 * field in an object's XML. Init stores the object, the parent node, the field definition and the
 * alias, then SetCheckboxStateFromXml reads the element. "yes" means checked, any other text means
 * unchecked, and a missing element means the field default. Each CheckState change, whether from a
 * click or from Return/Space in ProcessCmdKey, notifies the grid, runs UpdateNode and relabels the
 * box. UpdateNode writes "yes" or "no", or removes the element for the indeterminate state. It
 * marks the object dirty only when the XML actually changed.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel.Design;
using System.Windows.Markup;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Linq.Expressions;
using ObjectLib = Rave.Types.Infrastructure.Interfaces.Objects;

using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;

using Rave.Utils;

namespace Rave.PropertiesEditor.CustomNodes
{
    [DesignerCategory("code")]
    class CheckBoxEditor : CheckBox, IDataGridViewEditingControl
    {
        /// <summary>
        /// Used exactly as passed to Init, with no fallback; ctrlCheckBoxCell passes an alias that
        /// already falls back to the field name.
        /// </summary>
        private string m_alias;
        private IFieldDefinitionInstance m_fieldInstance;
        /// <summary>
        /// Refreshed from the parent node on every UpdateNode, and cleared when the indeterminate
        /// state removes the element.
        /// </summary>
        private XmlNode m_fieldNode;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;
	
        #region IDataGridViewEditingControl Members

        public object EditingControlFormattedValue
        {
            // The formatted value is the CheckState enum, which matches the cell's ValueType; the
            // setter ignores the grid's value.
            get { return CheckState; }
            set { }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
        }

        private int rowIndex;

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            // Clears the label when editing starts; OnCheckStateChanged sets it again on the next
            // state change.
            Text = "";
        }

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        private DataGridView dataGridView;
        public DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        private bool m_valueChanged;
        public bool EditingControlValueChanged
        {
            get
            {
                return m_valueChanged;
            }
            set
            {
                m_valueChanged = value;
            }
        }

        public Cursor EditingPanelCursor
        {
            get
            {
                return base.Cursor;
            }
        }
        #endregion

        public void Init(IObjectInstance objectInstance, XmlNode parentNode, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parentNode;
            m_fieldInstance = fieldInstance;
            m_alias = fieldAlias;

            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            // Three-state mode is on only for tristate fields whose default resolves to
            // Indeterminate through CheckBoxHelper.
            ThreeState = (m_fieldInstance.TypeName == "tristate" && CheckBoxHelper.GetIndeterminateValue(m_fieldInstance.DefaultValue) == CheckState.Indeterminate);

            // Assigning CheckState raises OnCheckStateChanged when the state differs from the
            // current one, so loading can itself run UpdateNode and write XML.
            SetCheckboxStateFromXml();
        }

        private void SetCheckboxStateFromXml()
        {
            // Looks the node up again instead of using m_fieldNode, so the state comes from
            // whatever element is under the parent now.
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            if (m_fieldInstance.TypeName == "tristate")
            {
                ThreeState = CheckBoxHelper.GetIndeterminateValue(m_fieldInstance.DefaultValue) == CheckState.Indeterminate;

                if (node == null)
                {
                    // Only a missing element can yield Indeterminate, and only when the default
                    // resolves to it.
                    CheckState = CheckBoxHelper.GetIndeterminateValue(m_fieldInstance.DefaultValue);
                }
                else if (node.InnerText == "yes")
                {
                    CheckState = CheckState.Checked;
                }
                else
                {
                    // Any stored text other than "yes", including "no" or an empty string, reads
                    // as unchecked.
                    CheckState = CheckState.Unchecked;
                }
            }
            else
            {
                ThreeState = false;

                if (node == null)
                {
                    // Plain fields compare the default text exactly with "yes"; any other default
                    // means unchecked.
                    CheckState = m_fieldInstance.DefaultValue == "yes" ? CheckState.Checked : CheckState.Unchecked;
                }
                else
                {
                    CheckState = node.InnerText == "yes" ? CheckState.Checked : CheckState.Unchecked;
                }
            }
        }

        public void UpdateNode()
        {
            bool changed = false;

            // Re-found on each call, because this method removes the element for Indeterminate and
            // another call may have added it.
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            switch (CheckState)
            {
                case CheckState.Unchecked:
                case CheckState.Checked:
                {
                    // Checked and Unchecked both need an element, so a missing one is created
                    // first and counts as a change.
                    if (m_fieldNode == null)
                    {
                        m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
                        m_parentNode.AppendChild(m_fieldNode);

                        changed = true;
                    }

                    // For example, if the box is Checked and the element already holds "yes",
                    // nothing is written and changed stays false, so the object is not marked
                    // dirty.
                    string checkString = Checked ? "yes" : "no";
                    if (m_fieldNode.InnerText != checkString)
                    {
                        m_fieldNode.InnerText = checkString;
                        changed = true;
                    }

                    break;
                }
                case CheckState.Indeterminate:
                {
                    // Indeterminate is stored as no element at all, which is why the label below
                    // reads "use parent value".
                    if (m_fieldNode != null)
                    {
                        m_parentNode.RemoveChild(m_fieldNode);
                        m_fieldNode = null;
                        changed = true;
                    }

                    break;
                }
            }

            // The dirty mark is tied to real XML changes, so reloading an unchanged value does not
            // dirty the object.
            if (changed)
            {
                m_objectInstance.MarkAsDirty();
            }
        }

        /// <summary>
        /// Event handler for the check box when its value has changed.
        /// </summary>
        protected override void OnCheckStateChanged(EventArgs e)
        {
            // Inform the DataGridView that the value in the editing control has changed.  
            m_valueChanged = true;
            // The grid is told the cell is dirty before the XML is written, so it treats the edit
            // as pending.
            EditingControlDataGridView.NotifyCurrentCellDirty(true);
            
            // Fire the event up the chain
            base.OnCheckStateChanged(e);

            UpdateNode();

            // The box's own text shows the stored word, or a note for the removed indeterminate
            // value.
            switch (CheckState)
            {
                case CheckState.Checked:
                    Text = "yes";
                    break;
                case CheckState.Unchecked:
                    Text = "no";
                    break;
                default:
                    Text = "use parent value";
                    break;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Return and Space cycle Unchecked → Checked → Indeterminate (three-state only) →
            // Unchecked. Returning true consumes the key so it is not processed further.
            if (keyData == Keys.Return || keyData == Keys.Space)
            {
                switch (CheckState)
                {
                    case CheckState.Checked:
                        CheckState = ThreeState ? CheckState.Indeterminate : CheckState.Unchecked;
                        return true;

                    case CheckState.Unchecked:
                        CheckState = CheckState.Checked;
                        return true;

                    case CheckState.Indeterminate:
                        CheckState = CheckState.Unchecked;
                        return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);            
        }
    }
}
