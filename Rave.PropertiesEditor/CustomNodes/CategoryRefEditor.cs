/*
 * Provides a combo-box editing control for a DataGridView cell that edits one text field in an
 * object's XML, listing the keys of the CATEGORIES/BASE lookup table. Init binds the control to
 * the object, the parent XML node and the field, fills the sorted list and shows the stored text
 * or the field default. While it loads, m_loading is set so that TextChanged does not write back.
 * After Init, every text change, Return key and drop-down close calls UpdateNode. UpdateNode
 * creates the field element if needed, stores the value, marks the object dirty and recomputes its
 * references.
 */
using System;
using System.Collections.Generic;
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
    class CategoryRefEditor : ComboBox, IDataGridViewEditingControl
    {
        /// <summary>
        /// Element name used to find and create the field's XML node; Init falls back to the field
        /// definition name when no alias is passed.
        /// </summary>
        private string m_alias;
        private IFieldDefinitionInstance m_fieldInstance;
        /// <summary>
        /// Null until the object has an element for this field; UpdateNode creates it on the first
        /// write.
        /// </summary>
        private XmlNode m_fieldNode;
        private IObjectInstance m_object;
        private XmlNode m_parentNode;
        /// <summary>
        /// True only while Init fills the list and sets the first text, so OnTextChanged skips
        /// UpdateNode during loading.
        /// </summary>
        private bool m_loading;

        #region IDataGridViewEditingControl Members
        public object EditingControlFormattedValue
        {
            // The formatted value is always the current text; the setter ignores what the grid
            // passes in.
            get { return Text; }        
            set {}                      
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
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            // Claiming every key keeps arrows, Return and typing inside the combo box instead of
            // letting the grid move between cells.
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        private DataGridView dataGridView;
        public DataGridView EditingControlDataGridView
        {
            get { return dataGridView; }
            set { dataGridView = value; }
        }

        private bool valueChanged = false;
        public bool EditingControlValueChanged
        {
            get { return valueChanged; }
            set { valueChanged = value; }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }
        #endregion

        public void Init(IObjectInstance objectInstance, XmlNode parentNode, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_object = objectInstance;
            m_parentNode = parentNode;
            m_fieldInstance = fieldInstance;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            m_loading = true;
            Sorted = true;

            Items.Clear();
            ObjectLookupId categories = new ObjectLookupId("CATEGORIES", "BASE");            
            // Only the lookup keys are listed; the object instances they map to are not used here.
            foreach(KeyValuePair<string, IObjectInstance> entry in RaveInstance.ObjectLookupTables[categories])
            {
                Items.Add(entry.Key);
            }

            // Clearing the selection lets stored text that is not in the list still show. Loading
            // the text does not write back to the XML.
            SelectedItem = null;
            // A missing element shows the field default, but nothing is written until the user
            // changes the text.
            Text = m_fieldNode != null ? m_fieldNode.InnerText : m_fieldInstance.DefaultValue;
            m_loading = false;
        }

        public void UpdateNode()
        {
            if (m_fieldNode == null)
            {
                // The element is created from the parent's owner document and appended as the
                // parent's last child.
                m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
                m_parentNode.AppendChild(m_fieldNode);
            }

            // A selected item wins when there is text; otherwise the raw text is stored, so typed
            // text that is not in the list (or an empty string) is saved as is. For example,
            // typing a name that matches no key leaves SelectedItem null, and that text becomes
            // the element's InnerText.
            if (SelectedItem != null && Text != string.Empty)
            {
                m_fieldNode.InnerText = SelectedItem.ToString();
            }
            else
            {
                m_fieldNode.InnerText = Text;
            }

            // Every call marks the object dirty, even when the stored text did not change.
            m_object.MarkAsDirty();
            m_object.ComputeReferences(false);
        }

        // Handle keyboard events here for driving the cell value change
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                UpdateNode();
                // Returning false after committing leaves Return unhandled here, so normal key
                // processing still sees it.
                return false;
            }

            // Copies the whole text, not just a selection; the key counts as handled only when
            // there is text to copy.
            if (keyData == (Keys.C | Keys.Control) && !string.IsNullOrEmpty(Text))
            {
                Clipboard.SetText(Text);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Event handler for the combo box when the text has changed.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (!m_loading)
            {
                // Writes only after loading; each keystroke therefore updates the XML immediately.
                UpdateNode();
            }
            base.OnTextChanged(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            // Commits the chosen item, then calls the base TextChanged directly so listeners are
            // notified without running this class's override and writing a second time.
            UpdateNode();
            base.OnTextChanged(e);
        }
    }
}
