/*
 * A combo box hosted as a DataGridView editing control that lets the user pick one value of an
 * enum definition and writes the chosen value's name into an XML child node of the edited object.
 * Init must run first: it stores the object, parent node, field and alias, fills the list from the
 * enum definition found by the object's type and the field's enum name, and selects the value from
 * the existing node or else the field's default. Selection changes, text changes, Return and
 * closing the drop-down all go through UpdateNode, which creates the node on demand and marks the
 * object dirty.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.PropertiesEditor.Infrastructure;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;
using Rave.Types.Infrastructure.Interfaces.Objects;
using System.Collections;
using EnumDefinition = Rave.TypeDefinitions.Infrastructure.EnumEntry.EnumDefinition;
using EnumEntry = Rave.TypeDefinitions.Infrastructure.EnumEntry;

namespace Rave.PropertiesEditor.CustomNodes
{
	[DesignerCategory("code")]
	class EnumEditor : ComboBox, IDataGridViewEditingControl
	{
		private string m_alias=null;
        private EnumDefinition m_enumDef;
        private IFieldDefinitionInstance m_fieldInstance;
        private XmlNode m_fieldNode=null;
        private IObjectInstance m_object=null;
        private XmlNode m_parentNode=null;
        
		/// <summary>
		/// Only the getter matters: the setter drops whatever the grid passes, so the shown text
		/// comes from Init and the user's selection.
		/// </summary>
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
			// Only the font follows the grid's cell style; the background is always white.
			BackColor = System.Drawing.Color.White;
		}

	    public int EditingControlRowIndex { get; set; }
	    /// <summary>
	    /// Returning true for every key keeps keys such as the arrows inside the combo box instead
	    /// of letting the grid handle them.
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
		public DataGridView EditingControlDataGridView { get; set; }
	    public bool EditingControlValueChanged { get; set; }
	    public Cursor EditingPanelCursor
	    {
	        get
	        {
	            return Cursor;
	        }
	    }

        private ToolTip m_toolTip;

		public void Init(IObjectInstance objectInstance, XmlNode parentNode,IFieldDefinitionInstance fieldInstance,string fieldAlias)
		{
		    m_object = objectInstance;
		    m_parentNode = parentNode;
		    m_fieldInstance = fieldInstance;
		    m_alias = fieldAlias;
		    // The node may be null when the object has no entry for this alias yet; UpdateNode
		    // creates it on the first write.
		    m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
		    // The tooltip is built once and kept across later Init calls.
		    if (m_toolTip == null)
		    {
		        m_toolTip = new ToolTip
		        {
		            AutoPopDelay = 0,
		            InitialDelay = 0,
		            ReshowDelay = 0,
		            ShowAlways = true
		        };
		        m_toolTip.SetToolTip(this, "");
		    }
			// Clearing first stops repeated Init calls from piling up entries.
			Items.Clear();
			var arr=new ArrayList();
		    ISimpleFieldDefinitionInstance simpleField = m_fieldInstance.AsSimpleField();
		    // A null result leaves the list empty, and both branches below then show a blank box.
		    m_enumDef = RaveInstance.AllTypeDefinitions[m_object.Type].FindEnumDefinition(simpleField.EnumName);
			if (m_enumDef != null)
			{
			    foreach (var val in m_enumDef.Values)
			    {
			        arr.Add(val);
			    }
			    // EnumComparer orders by DisplayName, so entries shown as "Medium", "High", "Low"
			    // appear as High, Low, Medium.
			    arr.Sort(new EnumComparer());
				Items.AddRange(arr.ToArray());
			}
		    // Both branches show no selection when the lookup above found no definition.
		    if (m_fieldNode != null)
		    {
                // node exists, select and use to ensure correct behavior with the data grid
		        SelectedItem = m_enumDef != null ? m_enumDef.FindEnumFromValue(m_fieldNode.InnerText) : null;
		        Text = SelectedItem != null ? SelectedItem.ToString() : "";
			}
			else
			{
			    // With no node, the field's DefaultValue picks the entry and its description
			    // becomes the tooltip; a default that matches no entry leaves the box blank.
			    IEnumValueEntry enumValue = m_enumDef != null ? m_enumDef.FindEnumFromValue(m_fieldInstance.DefaultValue) : null;
			    SelectedItem = enumValue;
                if (enumValue != null)
                {
                    m_toolTip.SetToolTip(this, enumValue.Description);
                    Text = enumValue.DisplayName;
                }
                else
                {
                    Text = "";
                }
			}
		}

		/// <summary>
		/// Does nothing without a selection, so text matching no entry is never written. It stores
		/// ValueName, the same form Init reads back with FindEnumFromValue, and creates the element
		/// named by the alias only on the first write, so later writes update it in place.
		/// </summary>
		public void UpdateNode()
		{
			if (SelectedItem != null)
			{
			    var enumValue = (EnumEntry.EnumValueEntry) SelectedItem;
				if (m_fieldNode == null)
				{
					m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
					m_parentNode.AppendChild(m_fieldNode);
				}
			    m_fieldNode.InnerText = enumValue.ValueName;
			    m_object.MarkAsDirty();
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) 
		{
			// Returning false after writing means the key is not treated as handled and goes on
			// through normal processing.
			if (keyData == Keys.Return) 
			{
				UpdateNode();
				return false;
			} 
			// With empty text, Ctrl+C falls through to the default handling.
			if (keyData == (Keys.Control | Keys.C))
			{
				if (!String.IsNullOrEmpty(Text))
				{
					System.Windows.Forms.Clipboard.SetText(Text);
					return true;
				}
			}			
			return base.ProcessCmdKey(ref msg, keyData);
		}

        /// <summary>
        /// Selection and text changes both write through to the node at once, so an edit takes
        /// effect without leaving the cell.
        /// </summary>
        protected override void OnSelectedItemChanged(EventArgs e)
        {
            var prop = (EnumEntry.EnumValueEntry) SelectedItem;
            if (prop != null)
            {
                UpdateNode();
                m_toolTip.SetToolTip(this, prop.Description);
            }
            base.OnSelectedItemChanged(e);
        }
        
        protected override void OnTextChanged(EventArgs e)
        {
            var prop = (EnumEntry.EnumValueEntry) SelectedItem;
            if (prop != null)
            {
                UpdateNode();
                m_toolTip.SetToolTip(this, prop.Description);
            }
            base.OnTextChanged(e);
        }
        
        protected override void OnDropDownClosed(EventArgs e)
        {
            // The base OnTextChanged is called directly, so TextChanged listeners are notified
            // without this class's override running UpdateNode a second time.
            base.OnDropDownClosed(e);
            this.UpdateNode();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Uses culture-sensitive String.Compare, so a null DisplayName sorts first; every item
        /// must be an EnumValueEntry or the cast throws.
        /// </summary>
        public class EnumComparer : IComparer
        {
            public int Compare(object x,object y)
            {
                return String.Compare(((EnumEntry.EnumValueEntry) x).DisplayName, ((EnumEntry.EnumValueEntry) y).DisplayName);
            }
        }
	}
}
