/*
 * Check box cell editors that write a yes/no field of a template instance straight into the XML.
 * Init looks up the field's element in the template and, through the template element's ExposeAs
 * alias, the instance's element, and shows the state of whichever one exists. Every later state
 * change goes through OnCheckStateChanged to UpdateNode. UpdateNode creates the alias and both
 * elements if needed, then writes the state. ReadState and WriteState decide where the state is
 * stored, so TemplateOverrideParentEditor reuses the whole flow and only changes them to read and
 * write an attribute instead of the element text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Check box editing a yes/no field of a template instance. Like the other template editors,
    /// the value goes to the instance's element named by the field's ExposeAs alias; a field the
    /// template does not expose yet is exposed under a new alias (its lower-case name, numbered when
    /// taken).
    /// </summary>
    [DesignerCategory("code")]
    class TemplateCheckBoxEditor : CheckBox, IDataGridViewEditingControl
    {
        protected IFieldDefinition m_Field;
        private string m_Alias;
        private XmlNode m_FieldNode;
        private ITypedObjectInstance m_Object;
        private XmlNode m_ParentNode;
        private ITemplate m_Template;
        private XmlNode m_TemplateFieldNode;
        private ITypedObjectInstance m_TemplateObject;
        private XmlNode m_TemplateParentNode;
        /// <summary>
        /// True only while Init sets the first state, so that loading a value does not count as an
        /// edit and does not expose the field.
        /// </summary>
        private bool m_settingUp;

        #region IDataGridViewEditingControl Members

        public object EditingControlFormattedValue
        {
            // The setter ignores what the grid passes in; the shown state always comes from Init
            // and from clicks.
            get { return CheckState; }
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
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
        }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            // Returning true keeps every key, arrows included, with the check box instead of
            // letting the grid handle it while editing.
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        #endregion

        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent, XmlNode templateParent, IFieldDefinition field)
        {
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parent;
            m_TemplateParentNode = templateParent;
            m_Field = field;
            m_Alias = string.Empty;
            m_FieldNode = null;

            // The template keeps the field under its own name; the instance keeps it under the
            // alias. Both lookups can fail, so either element may stay null until UpdateNode
            // creates it.
            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(field.Name, templateParent);
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }
            if (m_Alias != string.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, parent);
            }

            m_settingUp = true;
            // The order is: the instance value first, then the template's, then the default, which
            // ReadState(null) supplies.
            CheckState = ReadState(m_FieldNode ?? m_TemplateFieldNode);
            m_settingUp = false;
        }

        public void UpdateNode()
        {
            // An instance element means the field is already exposed and present, so only the
            // state needs writing.
            if (m_FieldNode == null)
            {
                if (m_Alias == string.Empty)
                {
                    List<string> exposed = m_Template.GetExposedFieldNames();
                    string alias = m_Field.Name.ToLower();
                    // Appends 1, 2, … until the name is free. Example: field "Volume" with
                    // "volume" and "volume1" already exposed gives "volume2".
                    for (int i = 1; exposed.Contains(alias); ++i)
                    {
                        alias = m_Field.Name.ToLower() + i;
                    }
                    m_Alias = alias;
                }
                if (m_TemplateFieldNode == null)
                {
                    // A template that never stored the field gets an element holding the field's
                    // default, so the ExposeAs attribute has somewhere to live.
                    m_TemplateFieldNode = m_TemplateParentNode.OwnerDocument.CreateElement(m_Field.Name);
                    m_TemplateFieldNode.InnerText = m_Field.DefaultValue;
                    m_TemplateParentNode.AppendChild(m_TemplateFieldNode);
                }
                ((XmlElement)m_TemplateFieldNode).SetAttribute("ExposeAs", m_Alias);
                m_FieldNode = m_ParentNode.OwnerDocument.CreateElement(m_Alias);
                // Copying the template's text keeps the current value when WriteState sets only an
                // attribute, as TemplateOverrideParentEditor's does.
                m_FieldNode.InnerText = m_TemplateFieldNode.InnerText;
                m_ParentNode.AppendChild(m_FieldNode);
                // The template changed (new alias, maybe a new element), so it needs saving as
                // well as the instance.
                m_TemplateObject.MarkAsDirty();
            }
            WriteState((XmlElement)m_FieldNode, CheckState);
            m_Object.MarkAsDirty();
        }

        /// <summary>
        /// The state a field element holds (null: the field's default).
        /// </summary>
        protected virtual CheckState ReadState(XmlNode node)
        {
            if (node == null)
            {
                // With no element to read, a "tristate" field takes its state from CheckBoxHelper;
                // any other field is checked only when its default is exactly "yes".
                return m_Field.TypeName == "tristate" ? CheckBoxHelper.GetIndeterminateValue(m_Field.DefaultValue) : (m_Field.DefaultValue == "yes" ? CheckState.Checked : CheckState.Unchecked);
            }
            // Any text other than "yes", empty included, reads as unchecked.
            return node.InnerText == "yes" ? CheckState.Checked : CheckState.Unchecked;
        }

        protected virtual void WriteState(XmlElement node, CheckState state)
        {
            // Every state other than Checked, Indeterminate included, is stored as "no".
            node.InnerText = state == CheckState.Checked ? "yes" : "no";
        }

        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);
            if (m_settingUp)
            {
                return;
            }
            EditingControlValueChanged = true;
            // The grid is told first that the cell is dirty, then the XML is updated at once, on
            // every click rather than when editing ends.
            EditingControlDataGridView.NotifyCurrentCellDirty(true);
            UpdateNode();
        }
    }

    /// <summary>
    /// Check box editing whether a template instance's field overrides its parent's value (the
    /// overrideParent attribute of the field's element).
    /// </summary>
    [DesignerCategory("code")]
    class TemplateOverrideParentEditor : TemplateCheckBoxEditor
    {
        protected override CheckState ReadState(XmlNode node)
        {
            // Only an overrideParent attribute equal to "yes" counts as checked; a missing element
            // or attribute reads as unchecked.
            return node != null && node.Attributes["overrideParent"] != null && node.Attributes["overrideParent"].Value == "yes" ? CheckState.Checked : CheckState.Unchecked;
        }

        protected override void WriteState(XmlElement node, CheckState state)
        {
            node.SetAttribute("overrideParent", state == CheckState.Checked ? "yes" : "no");
        }
    }
}
