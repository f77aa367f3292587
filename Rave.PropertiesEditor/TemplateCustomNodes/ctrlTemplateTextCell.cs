/*
 * A DataGridView text cell that shows and edits one field of a template-based object, where the
 * object may override the template's value through an alias element. GetValue decides what is
 * shown: the object's alias element if present, else the template's field element, else the
 * field's default. It also refreshes the cached nodes, and Init, Paint, Reset and
 * DetachEditingControl all call it so the cell follows the XML. Editing goes through a
 * TemplateTextCellEditor that InitializeEditingControl binds to this cell's nodes, and
 * DetachEditingControl writes its text back before reloading. A context menu offers Reset, which
 * deletes the override.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
	[DesignerCategory("code")]
	public class ctrlTemplateTextCell : DataGridViewTextBoxCell, ITemplateFieldCell
	{
		private string m_Alias;
		private TemplateTextCellEditor m_Editor;
        private IFieldDefinition m_Field;
		private XmlNode m_FieldNode;
		private ContextMenuStrip m_Menu;
        private ITypedObjectInstance m_Object;
		private XmlNode m_ParentNode;
		private ITemplate m_Template;
        private XmlNode m_TemplateFieldNode;
        private ITypedObjectInstance m_TemplateObject;
		private XmlNode m_TemplateParentNode;

		/// <summary>
		/// Return the type of the editing control that CustomDataGridViewCell uses.
		/// </summary>
		public override Type EditType
		{
			get
			{
				// Return the type of the editing contol that CustomDataGridViewCell uses.
				return typeof(TemplateTextCellEditor);
			}
		}

		/// <summary>
		/// Return the type of the value that CustomDataGridViewCell contains.
		/// </summary>
		public override Type ValueType
		{
			get
			{
				// Return the type of the value that CustomDataGridViewCell contains.
				return typeof(string);
			}
		}

		/// <summary>
		/// Re-implementation of default new row value from ancestor class. New rows start with an empty string.
		/// </summary>
		public override object DefaultNewRowValue
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// True only when the object has its own alias element whose text differs from the
		/// template's; an override equal to the template's value counts as not overriding.
		/// </summary>
		public bool OverridesTemplate
		{
			get
			{
				return m_FieldNode!=null && m_FieldNode.InnerText!=m_TemplateFieldNode.InnerText;
			}
		}

		public bool IsDefaultValue
		{
			get
			{
                // Default when neither node exists, when only the template has the field and it
                // holds the default, or when the object's override holds the default; an override
                // equal to the default counts even if the template's value differs.
                return (m_FieldNode==null && m_TemplateFieldNode==null) || 
                (m_FieldNode==null && m_TemplateFieldNode.InnerText==m_Field.DefaultValue) ||
                (m_FieldNode!=null && m_FieldNode.InnerText==m_Field.DefaultValue);
			}
		}

	    public TemplateCellType Type
	    {
		    get { return TemplateCellType.TEXT; }
	    }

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

            // GetValue runs after the fields are reset, so the alias and both nodes are resolved
            // afresh for this binding.
            this.Value = GetValue();

			// Built once per cell, so later Init calls do not add a second Reset item or Opening
			// handler.
			if(m_Menu==null)
			{
				m_Menu=new ContextMenuStrip();
				m_Menu.Items.Add(new ToolStripMenuItem("Reset", null, new EventHandler(On_Reset)));
				this.ContextMenuStrip=m_Menu;
				this.ContextMenuStrip.Opening += new CancelEventHandler(ContextMenuStrip_Opening);
				this.ContextMenuStrip=m_Menu;
			}

        }

		private void On_Reset(object sender, EventArgs e)
		{
			if(m_FieldNode!=null) 
			{
				//reset the value to that of the template
				m_Object.Node.RemoveChild(m_FieldNode);
				m_Object.MarkAsDirty();
				this.Value=GetValue();
				RaiseCellValueChanged(new DataGridViewCellEventArgs(ColumnIndex, RowIndex));
			}
		}

		private void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			if(m_FieldNode==null)
			{
				// Cancelling suppresses the menu when the object has no override, since there is
				// nothing to reset.
				e.Cancel=true;
			}
		}

		private string GetValue()
		{
			string tmp="";
			// Also updates m_TemplateFieldNode, m_Alias and m_FieldNode as a side effect; m_Alias
			// keeps its previous value when the template element has no ExposeAs attribute.
			m_TemplateFieldNode	= PropertyEditorUtil.FindXmlNode(m_Field.Name, m_TemplateParentNode);

			//if exposed...
			//
			if(m_TemplateFieldNode!=null && m_TemplateFieldNode.Attributes["ExposeAs"]!=null) 
				m_Alias=m_TemplateFieldNode.Attributes["ExposeAs"].Value;

			if(m_Alias!=String.Empty) m_FieldNode=PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);


			if(m_FieldNode!=null)
			{
				tmp=m_FieldNode.InnerText;
			}
			else if(m_TemplateFieldNode!=null)
			{
				tmp=m_TemplateFieldNode.InnerText;
			}
			else
			{
				tmp=m_Field.DefaultValue;
			}

			return tmp;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			// Set the value of the editing control to the current cell value.
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			// The grid shares one editing control among cells with the same EditType, so it is
			// rebound to this cell's template, object and nodes each time editing starts.
			m_Editor = this.DataGridView.EditingControl as TemplateTextCellEditor;
            m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
		}

	protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
	{
		// Reloading before each paint makes the cell show XML changes made elsewhere, such as by a
		// reset or another editor.
		this.Value=GetValue();
		base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
	}
        
        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
		{
			Rectangle editingControlBounds=this.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
			editingControlBounds=GetAdjustedEditingControlBounds(editingControlBounds, cellStyle);

			this.DataGridView.EditingControl.Location=new Point(editingControlBounds.X, editingControlBounds.Y);
			this.DataGridView.EditingControl.Size = new Size(editingControlBounds.Width, editingControlBounds.Height);
		}

		private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
		{
			// Adjust the vertical location of the editing control:
			editingControlBounds.X += 1; 
			// The control is inset one pixel on each side horizontally; the width is clamped so a
			// cell narrower than 2 pixels gives width 0 rather than a negative one.
			editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

			int preferredHeight = this.Size.Height;
			// When the cell's height is below the available height, middle alignments centre the
			// control and bottom ones push it down: with height 30 and preferred 20, Y moves by 5
			// or 10. Top and other alignments leave Y as is.
			if (preferredHeight < editingControlBounds.Height) 
			{
				switch (cellStyle.Alignment) 
				{
					case DataGridViewContentAlignment.MiddleLeft: 
					case DataGridViewContentAlignment.MiddleCenter: 
					case DataGridViewContentAlignment.MiddleRight:
						editingControlBounds.Y += (editingControlBounds.Height - preferredHeight) / 2;
						break;
					case DataGridViewContentAlignment.BottomLeft: 
					case DataGridViewContentAlignment.BottomCenter: 
					case DataGridViewContentAlignment.BottomRight:
						editingControlBounds.Y += editingControlBounds.Height - preferredHeight;
						break;
				}
			}
			return editingControlBounds;
		}

        public override void DetachEditingControl()
		{
			// The editor's text is written to XML before the base detaches the control, then Value
			// is reloaded from XML so the cell shows what was stored.
			m_Editor.UpdateNode();
			base.DetachEditingControl();
			this.Value=GetValue();
		}

		protected override void Dispose(bool disposing)
		{
			// Drops references to the object, nodes, field and editor; the template references and
			// the menu are not cleared here.
			m_Object     = null;
			m_ParentNode = null;
			m_FieldNode  = null;
			m_Field      = null;
			m_Editor     = null;
			base.Dispose(disposing);
		}

	}
}
