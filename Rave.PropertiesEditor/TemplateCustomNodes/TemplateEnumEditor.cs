/*
 * Implements a combo box that edits an enum-valued template field inside a DataGridView. Init
 * reads the template's node for the field and its ExposeAs alias, then finds the object's own node
 * under that alias. It fills the list with the enum's entries sorted by display name and selects
 * one from the object's node, else the template's node, else the field default. UpdateNode, run
 * when Return is pressed, writes the chosen entry into the object's alias node. It creates the
 * alias, the template node and the object node first if they are missing, then marks both objects
 * dirty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;
using Rave.TypeDefinitions.Infrastructure.EnumEntry;
using Xceed.Wpf.AvalonDock.Layout;
using System.ComponentModel;
using Rave.Instance;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Makes the Visual Studio designer open this class as code rather than as a design surface.
    /// </summary>
    [DesignerCategory("code")]
    internal class TemplateEnumEditor : ComboBox, IDataGridViewEditingControl
    {
        /// <summary>
        /// Name taken from the template node's ExposeAs attribute; an empty string means the field
        /// is not exposed, so the object has no node of its own yet.
        /// </summary>
        string m_Alias;
        /// <summary>
        /// Looked up again on each Init; when it is null the list stays empty and nothing is
        /// selected.
        /// </summary>
        EnumDefinition m_EnumDef;

        IFieldDefinition m_Field;
        /// <summary>
        /// The object's own node, named by m_Alias; when it is null the displayed value comes from
        /// the template or the default.
        /// </summary>
        XmlNode m_FieldNode;
        ITypedObjectInstance m_Object;
        XmlNode m_ParentNode;
        ITemplate m_Template;
        XmlNode m_TemplateFieldNode;
        ITypedObjectInstance m_TemplateObject;
        XmlNode m_TemplateParentNode;
        ToolTip m_ToolTip;

        #region IDataGridViewEditingControl Members

        public object EditingControlFormattedValue 
        { 
            get
            {
                return Text;
            }
            set
            {
                
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            BackColor = Color.White;
        }

        private int m_rowIndex;
        public int EditingControlRowIndex
        {
            get
            {
                return m_rowIndex;
            }
            set
            {
                m_rowIndex = value;
            }
        }

        /// <summary>
        /// Returning true for every key keeps the grid from acting on keys such as arrows, so the
        /// combo box handles all of them.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            return true;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {            
        }

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                return false;
            }
        }

        DataGridView m_dataGridView;
        public DataGridView EditingControlDataGridView 
        {
            get
            {
                return m_dataGridView;
            }
            set
            {
                m_dataGridView = value;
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
            get { return Cursor; }
        }
        #endregion

        /// <summary>
        /// Must run before UpdateNode, since UpdateNode relies on the nodes, the alias and the
        /// field stored here.
        /// </summary>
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

            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(field.Name, m_TemplateParentNode);
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }

            // The object can only have its own node when the template exposes the field under an
            // alias.
            if (m_Alias != string.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);
            }

            // The tooltip is created once and reused by later Init calls; the zero delays make it
            // appear at once.
            if (m_ToolTip == null)
            {
                m_ToolTip = new ToolTip();
                m_ToolTip.AutoPopDelay = 0;
                m_ToolTip.InitialDelay = 0;
                m_ToolTip.ReshowDelay = 0;
                m_ToolTip.ShowAlways = true;
                m_ToolTip.SetToolTip(this, "");
            }

            Items.Clear();
            ArrayList list = new ArrayList();
            ISimpleFieldDefinition f = m_Field as ISimpleFieldDefinition;
            // The enum is resolved from the type definitions of the template object's type, using
            // the enum name on the field definition.
            m_EnumDef = RaveInstance.AllTypeDefinitions[m_TemplateObject.Type].FindEnumDefinition(f.EnumName);

            if (m_EnumDef != null)
            {
                foreach (IEnumValueEntry entry in m_EnumDef.Values)
                {
                    list.Add(entry);
                }

                // Sorts by DisplayName with a culture-sensitive string comparison.
                list.Sort(new EnumComparer());
                Items.AddRange(list.ToArray());
            }
                
            // Precedence for the selection is the object's node, then the template's node, then
            // the field default.
            if (m_FieldNode != null)
            {
                // The stored text is matched with FindEnumFromValue; if no entry matches, the
                // selection and the text are both empty.
                SelectedItem = m_EnumDef == null ? null : m_EnumDef.FindEnumFromValue(m_FieldNode.InnerText);
                this.Text = SelectedItem == null ? "" : SelectedItem.ToString();
            }
            else if (m_TemplateFieldNode != null)
            {
                SelectedItem = m_EnumDef == null ? null : m_EnumDef.FindEnumFromValue(m_TemplateFieldNode.InnerText);
                this.Text = SelectedItem == null ? "" : SelectedItem.ToString();
            }
            else // Use the Default Value in the props.xml
            {
                IEnumValueEntry enumEntry = m_EnumDef == null ? null : m_EnumDef.FindEnumFromValue(m_Field.DefaultValue);
                SelectedItem = enumEntry;
                if (enumEntry != null)
                {
                    m_ToolTip.SetToolTip(this, enumEntry.Description);

                    this.Text = enumEntry.DisplayName;
                }
                else
                {
                    this.Text = "";
                }             
            }          
        }

        // Put the value from the dropdown into the props.xml file as a new node
        public void UpdateNode()
        {
            // With nothing selected, nothing is written and neither object is marked dirty.
            if (SelectedItem != null)
            {
                EnumValueEntry enumEntry = (EnumValueEntry)SelectedItem;

                if (m_FieldNode == null) // Create an expose as field
                {
                    // Builds a lower-case alias that the template has not exposed yet: field
                    // "Volume" with "volume" and "volume1" taken tries "volume", then "volume1"
                    // (count becomes 2), then "volume2", which is used.
                    if (m_Alias == string.Empty) // Create unique name
                    {
                        List<string> fieldNames = m_Template.GetExposedFieldNames();

                        string tempName = m_Field.Name.ToLower();
                        int count = 1;
                        while (fieldNames.Contains(tempName))
                        {
                            tempName = (m_Field.Name.ToLower()) + count;
                            count++;
                        }

                        m_Alias = tempName;
                    }

                    // The ExposeAs attribute needs an element to sit on, so a template node is
                    // created and given the field default when it is missing.
                    if (m_TemplateFieldNode == null)
                    {
                        m_TemplateFieldNode = m_TemplateParentNode.OwnerDocument.CreateElement(m_Field.Name);
                        m_TemplateParentNode.AppendChild(m_TemplateFieldNode);
                        m_TemplateFieldNode.InnerText = m_Field.DefaultValue;
                    }

                    ((XmlElement)m_TemplateFieldNode).SetAttribute("ExposeAs", m_Alias);

                    // The object's element is named after the alias, which is the name Init
                    // searches for under the parent node.
                    m_FieldNode = m_ParentNode.OwnerDocument.CreateElement(m_Alias); // Create new element based on exposed field name

                    m_ParentNode.AppendChild(m_FieldNode); // Add it to the groups xml
                }

                // Stores ValueName, which is the text FindEnumFromValue maps back to an entry on
                // the next Init.
                m_FieldNode.InnerText = enumEntry.ValueName;

                // Both objects are marked dirty on every write, even when only the object's node
                // text changed.
                m_Object.MarkAsDirty();

                m_TemplateObject.MarkAsDirty();
            }
        }

        /// <summary>
        /// Return commits the selection and consumes the key. Ctrl+C copies the shown text and is
        /// consumed only when that text is non-empty. Every other key goes to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                UpdateNode();
                return true;
            }
            else if (keyData == (Keys.C | Keys.Control))
            {
                if (!String.IsNullOrEmpty(Text))
                {
                    Clipboard.SetText(Text);
                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnSelectedItemChanged(EventArgs e)
        {
            base.OnSelectedItemChanged(e);

            // When the selection is cleared, the previous tooltip text stays.
            EnumValueEntry enumEntry = (EnumValueEntry)SelectedItem;
            if (enumEntry != null)
            {
                m_ToolTip.SetToolTip(this, enumEntry.Description);
            }
        }
        
        /// <summary>
        /// Orders the entries by DisplayName for ArrayList.Sort in Init.
        /// </summary>
        public class EnumComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return String.Compare(((EnumValueEntry)x).DisplayName, ((EnumValueEntry)y).DisplayName);
            }
        }
 
    }
}
