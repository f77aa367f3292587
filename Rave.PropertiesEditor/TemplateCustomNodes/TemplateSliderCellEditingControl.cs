/*
 * Hosts a slider as a DataGridView cell editor for one template field and writes each change
 * straight into XML. Init binds it to the template, the edited object, the template object and
 * their parent XML nodes. It also picks up any existing exposure: an ExposeAs attribute on the
 * template's field element names an alias, and the object's parent holds an element of that name
 * with the override. Each slider move and the Return key run UpdateNode, which creates the alias
 * and both elements on first use, then stores the value and marks both objects dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
	[DesignerCategory("code")]
	class TemplateSliderCellEditingControl : TSliderEditor, IDataGridViewEditingControl
	{
		/// <summary>
		/// The setter ignores what it is given, so the formatted value is always the slider's
		/// current Value.
		/// </summary>
		public object EditingControlFormattedValue
		{
			get
			{
				return this.Value;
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
		}

		public int EditingControlRowIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Returning true keeps every key, including arrows and Return, in the slider instead of
		/// letting the grid use it to move between cells.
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
				return Cursor.Current;
			}
		}

		private string m_Alias;
		private ITemplate m_Template;
		private IObjectInstance m_Object;
		private IObjectInstance m_TemplateObject;
		private XmlNode m_ParentNode;
		private XmlNode m_TemplateParentNode;
		private IFieldDefinition m_Field;
		private XmlNode m_FieldNode;
		private XmlNode m_TemplateFieldNode;

		public void Init(ITemplate template, IObjectInstance obj, IObjectInstance templateObject, XmlNode parentNode, XmlNode templateParent, IFieldDefinition field)
		{
			m_Template          = template;
			m_Object            = obj;
			m_TemplateObject    = templateObject;
			m_ParentNode        = parentNode;
			m_TemplateParentNode= templateParent;
			m_Field             = field;

			m_Alias             = string.Empty;
			m_FieldNode         = null;

			// The template's element is looked up by the field's own name, while the object's
			// element below is looked up by the alias, so an unexposed field leaves m_FieldNode
			// null until UpdateNode creates it.
			m_TemplateFieldNode	= PropertyEditorUtil.FindXmlNode(field.Name, m_TemplateParentNode);

			//if exposed...
			//
			if(m_TemplateFieldNode!=null && m_TemplateFieldNode.Attributes["ExposeAs"]!=null) 
				m_Alias=m_TemplateFieldNode.Attributes["ExposeAs"].Value;

			if(m_Alias!=String.Empty) m_FieldNode=PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);

			Setup(m_ParentNode, m_TemplateParentNode, m_Field);

		}

		#region TrackBar event handlers

		protected override void m_TrackBar_OnValueChanged(System.Object sender, EventArgs e)
		{
			base.m_TrackBar_OnValueChanged(sender, e);
			// Flagging the cell dirty lets the grid commit the edit, and UpdateNode writes the
			// value to XML at once rather than waiting for editing to end.
			this.valueChanged = true;
			this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
			UpdateNode();
		}
		#endregion

		#region private code functions...

		public void UpdateNode()
		{
			if(m_FieldNode==null)
			{
				#region Generate an exposed alias and create the property node if needed
				// The alias is the lower-cased field name, then numbered from 1 until it is unused
				// among the template's exposed names; for field Gain with gain and gain1 taken,
				// the loop yields gain2.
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

				// The ExposeAs attribute needs an element to sit on, so a template lacking the
				// field gets one holding the field's default value.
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

				// Create new node
				//
				m_FieldNode=m_ParentNode.OwnerDocument.CreateElement(m_Alias);
				m_ParentNode.AppendChild(m_FieldNode);
				#endregion
			}

			// set the exposed value
			//
			m_FieldNode.InnerText=Value;

			// Both objects are marked dirty on every call, whether or not the template changed.
			m_Object.MarkAsDirty();
			m_TemplateObject.MarkAsDirty();
		}
		#endregion

		#region Overrides for Key handling
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if(keyData == Keys.Return) 
			{
				// Return runs the base UpDateValue before writing Value to XML; returning true
				// stops further handling of the key.
				UpDateValue();
				UpdateNode();
				return true;
			}
			else if(keyData == (Keys.C | Keys.Control) && !String.IsNullOrEmpty(this.Value))
			{
				// Ctrl+C copies the slider's value text only when it is non-empty; otherwise the
				// key falls through to the base.
				Clipboard.SetText(this.Value);
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}
		#endregion
	}
}
