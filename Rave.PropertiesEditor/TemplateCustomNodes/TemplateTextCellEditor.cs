/*
 * A text box editor hosted by the grid for one template text field, writing its text into XML as
 * an override of the template's value. Init finds any existing exposure the same way the slider
 * editor does: through the ExposeAs attribute on the template's field element and an alias-named
 * element under the object's parent node. It also caps the input length from the field definition.
 * Typing only flags the cell dirty. The XML is written by UpdateNode, which runs on Return and is
 * also called by ctrlTemplateTextCell when editing ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
	[DesignerCategory("code")]
	class TemplateTextCellEditor : TextBox, IDataGridViewEditingControl
	{
		/// <summary>
		/// The setter ignores assigned values; the formatted value is always the current Text.
		/// </summary>
		public object EditingControlFormattedValue
		{
			get
			{
				return this.Text;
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
			// Set the editing control's font to match the hosting cell's style.
			this.Font = dataGridViewCellStyle.Font;
		}

		public int EditingControlRowIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Returning true keeps all keys in the text box, so arrows move the caret instead of the
		/// grid's current cell.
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

		public DataGridView EditingControlDataGridView
		{
			get;
			set;
		}

		private bool valueChanged = false;

		public bool EditingControlValueChanged
		{
			get
			{
				return this.valueChanged;
			}
			set
			{
				this.valueChanged = value;
			}
		}

		public Cursor EditingPanelCursor
		{
			get
			{
				return base.Cursor;
			}
		}

		#region Custom
		private string m_Alias;
		private ITemplate m_Template;
		private ITypedObjectInstance m_Object;
		private ITypedObjectInstance m_TemplateObject;
		private XmlNode m_ParentNode;
		private XmlNode m_TemplateParentNode;
		private IFieldDefinition m_Field;
		private XmlNode m_FieldNode;
		private XmlNode m_TemplateFieldNode;

		public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent, XmlNode templateParent, IFieldDefinition field)
		{
			m_Template          = template;
			m_Object            = o;
			m_TemplateObject    = templateObject;
			m_ParentNode        = parent;
			m_TemplateParentNode= templateParent;
			m_Field             = field;

			m_Alias             = string.Empty;
			m_FieldNode         = null;

			// The template's node is found by field name and the object's node by alias, so
			// m_FieldNode stays null until the field is exposed and UpdateNode creates it.
			m_TemplateFieldNode	= PropertyEditorUtil.FindXmlNode(field.Name, m_TemplateParentNode);

			//if exposed...
			//
			if(m_TemplateFieldNode!=null && m_TemplateFieldNode.Attributes["ExposeAs"]!=null) 
				m_Alias=m_TemplateFieldNode.Attributes["ExposeAs"].Value;

			if(m_Alias!=String.Empty) m_FieldNode=PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);

			ISimpleFieldDefinition f=m_Field as ISimpleFieldDefinition;
			// A Length of 0 or less, or a field that is not a simple field, leaves the text box's
			// own limit; Length 32 gives MaxLength 31.
			if(f!=null && f.Length>0) this.MaxLength=f.Length-1;
		}

		#region private code functions...

		/// <summary>
		/// Same alias scheme as the slider: the lower-cased name plus the first free number, and
		/// the template gets the field with its default if it lacks it. The template object is
		/// marked dirty when it changes.
		/// </summary>
		public void UpdateNode()
		{
			if(m_FieldNode==null)
			{
				#region Generate an exposed alias and create the property node if needed
				if(m_Alias==String.Empty)
				{
					List<string> exposed=m_Template.GetExposedFieldNames();
					string alias=m_Field.Name.ToLower();
					int i=1;
					while(exposed.Contains(alias))
					{
						alias=m_Field.Name.ToLower()+i;
						++i;
					}
					m_Alias=alias;
				}

				if(m_TemplateFieldNode==null)
				{
					//create the property node
					m_TemplateFieldNode=m_TemplateParentNode.OwnerDocument.CreateElement(m_Field.Name);
					m_TemplateParentNode.AppendChild(m_TemplateFieldNode);

					//set the value too
					m_TemplateFieldNode.InnerText=m_Field.DefaultValue;
				}

				// Mark  current property as exposed
				//
				((XmlElement)m_TemplateFieldNode).SetAttribute("ExposeAs", m_Alias);
				m_TemplateObject.MarkAsDirty();

				// Create new node
				//
				m_FieldNode=m_ParentNode.OwnerDocument.CreateElement(m_Alias);
				m_ParentNode.AppendChild(m_FieldNode);
				#endregion
			}

			// set the exposed value
			//
			m_FieldNode.InnerText=this.Text;

			// Every call rewrites the alias element's text and dirties the object, even when the
			// text is unchanged.
			m_Object.MarkAsDirty();
		}
		#endregion

		#region Overrides for Key handling, etc
		protected override void OnTextChanged(EventArgs e)
		{
			// Notify the DataGridView that the contents of the cell have changed.
			valueChanged = true;
			// Nothing is written to XML here; that waits for UpdateNode on Return or when the cell
			// ends editing.
			this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
			base.OnTextChanged(e);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(keyData == Keys.Return)
			{
				// Return commits the text to XML and is consumed, so the grid does not also act on
				// it.
				UpdateNode();
				return true;
			}
			else if(keyData == (Keys.C | Keys.Control) && !string.IsNullOrEmpty(this.Text))
			{
				// Ctrl+C copies the text only when it is non-empty; otherwise the key goes to the
				// base handling.
				Clipboard.SetText(Text);
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}
		#endregion
		#endregion
	}
}
