/*
 * Checkbox cell that shows whether a templated field has overrideParent set to "yes". It reads the
 * instance node named by the template's ExposeAs alias first and the template node second.
 * GetValue looks up both nodes again on Init, on every Paint and after editing, so the checkbox
 * follows XML changes made elsewhere. Editing is handed to a TemplateOverrideParentEditor control:
 * InitializeEditingControl passes it the same context, and DetachEditingControl has it write its
 * state back through UpdateNode before the cell reads the XML again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rave.PropertiesEditor.CustomNodes;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using System.Xml;
using System.Drawing.Imaging;
namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    [DesignerCategory("code")]
    public class ctrlTemplateOverrideParentCell : DataGridViewCheckBoxCell, ITemplateFieldCell
	{
		#region Fields

		private string m_Alias;
		/// <summary>
		/// Editor control for the current edit; set in InitializeEditingControl and used in
		/// DetachEditingControl, so editing must begin before it can end.
		/// </summary>
		private TemplateOverrideParentEditor m_Editor;
		private IFieldDefinition m_Field;
		private XmlNode m_FieldNode;
		private ITypedObjectInstance m_Object;
		private XmlNode m_ParentNode;
		private ITemplate m_Template;
		private XmlNode m_TemplateFieldNode;
		private ITypedObjectInstance m_TemplateObject;
		private XmlNode m_TemplateParentNode;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Tells the grid to create a TemplateOverrideParentEditor when this cell enters edit mode.
		/// </summary>
		public override Type EditType
		{
			get { return typeof (TemplateOverrideParentEditor); }
		}

		public override Type ValueType
		{
			get { return typeof (CheckState); }
		}

		public override object DefaultNewRowValue
		{
			get { return false; }
		}

		/// <summary>
		/// True when the instance node exists and its overrideParent attribute differs from the
		/// template's, including present on one side only. The raw text is compared, and a template
		/// node is expected whenever the instance node exists.
		/// </summary>
		public bool OverridesTemplate
		{
			get
			{
				if (m_FieldNode == null)
				{
					return false;
				}
				if (m_FieldNode.Attributes["overrideParent"] == null)
				{
					if (m_TemplateFieldNode.Attributes["overrideParent"] != null)
					{
						return true;
					}
					return false;
				}
				if (m_TemplateFieldNode.Attributes["overrideParent"] == null)
				{
					return true;
				}
				if (m_FieldNode.Attributes["overrideParent"].Value != m_TemplateFieldNode.Attributes["overrideParent"].Value)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Only an exact "yes" counts as non-default: a missing attribute or a value such as "no"
		/// is default. The instance node is checked when present, otherwise the template node.
		/// </summary>
		public bool IsDefaultValue
		{
			get
			{
				if (m_TemplateFieldNode == null)
				{
					return true;
				}
				if (m_FieldNode == null)
				{
					if (m_TemplateFieldNode.Attributes["overrideParent"] == null)
					{
						return true;
					}
					if (m_TemplateFieldNode.Attributes["overrideParent"].Value == "yes")
					{
						return false;
					}
					return true;
				}
				if (m_FieldNode.Attributes["overrideParent"] == null)
				{	
					return true;
				}
				if (m_FieldNode.Attributes["overrideParent"].Value == "yes")
				{
					return false;
				}
				return true;
			}
		}

        public TemplateCellType Type
        {
            get { return TemplateCellType.OVERRIDE; }
        }


        #endregion Properties
        #region Public methods

        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent,
			XmlNode templateParent, IFieldDefinition field)
		{
			m_Template = template;
			m_Object = o;
			m_TemplateObject = templateObject;
			m_ParentNode = parent;
			m_TemplateParentNode = templateParent;
			m_Field = field;
			m_FieldNode = null;
			m_Alias = string.Empty;
			Value = GetValue();
		}

		/// <summary>
		/// Besides returning the state, this refreshes m_TemplateFieldNode, m_Alias and
		/// m_FieldNode; an alias found earlier is kept even if the template loses its ExposeAs
		/// attribute.
		/// </summary>
		private CheckState GetValue()
		{
			m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(m_Field.Name, m_TemplateParentNode);
			if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
			{
				m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
			}
			if (m_Alias != string.Empty)
			{
				m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);
			}
			XmlNode node = null;
			if (m_FieldNode != null)
			{
				node = m_FieldNode;
			}
			if (node == null && m_TemplateFieldNode != null)
			{
				node = m_TemplateFieldNode;
			}
			if (node == null)
			{
				return CheckState.Unchecked;
			}
			// The comparison is case-sensitive, so "Yes" or "true" shows as unchecked.
			if (node.Attributes["overrideParent"] != null && node.Attributes["overrideParent"].Value == "yes")
			{
				return CheckState.Checked;
			}
			return CheckState.Unchecked;
		}

		public override void InitializeEditingControl(Int32 rowIndex, Object initialFormattedValue,
			DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

			// The grid's editing control is cast to the type EditType names, and the editor gets
			// the same context this cell received in Init.
			m_Editor = DataGridView.EditingControl as TemplateOverrideParentEditor;
			m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
		}

		/// <summary>
		/// True when paintPart's bit is set in paintParts.
		/// </summary>
		private static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
		{
			return ((paintParts & paintPart) != 0);
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, Int32 rowIndex,
			DataGridViewElementStates cellState, Object value, Object formattedValue, string errorText,
			DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
			DataGridViewPaintParts paintParts)
		{
			// Re-reading the XML before each paint keeps the checkbox in step with edits made by
			// other cells.
			Value = GetValue();
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle,
				advancedBorderStyle, paintParts);
		}

		public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip,
			DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded,
			bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
		{
			// The base class places the editing panel; the returned rectangle is then adjusted for
			// the control inside it.
			var editingControlBounds = PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded,
				singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);

			editingControlBounds = GetAdjustedEditingControlBounds(editingControlBounds, cellStyle);

			DataGridView.EditingControl.Location = new Point(editingControlBounds.X, editingControlBounds.Y);
			DataGridView.EditingControl.Size = new Size(editingControlBounds.Width, editingControlBounds.Height);
		}

		/// <summary>
		/// Insets one pixel on each side and aligns the control vertically by the cell style: width
		/// 10 becomes X+1 with width 8; height 20 with preferred height 14 moves Y down 3 for
		/// Middle, 6 for Bottom, and 0 for Top.
		/// </summary>
		private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
		{
			// Increase the accuracy of the editing control's width and position.
			editingControlBounds.X += 1;
			editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

			// The preferred height is the cell's own Size.Height; the control is shifted only when
			// the bounds are taller than that.
			var preferredHeight = Size.Height;
			if (preferredHeight < editingControlBounds.Height)
			{
				switch (cellStyle.Alignment)
				{
					case DataGridViewContentAlignment.MiddleLeft:
					case DataGridViewContentAlignment.MiddleCenter:
					case DataGridViewContentAlignment.MiddleRight:
						editingControlBounds.Y += (editingControlBounds.Height - preferredHeight)/2;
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
	        // The editor writes its state to the XML before the base detach, and the value read
	        // afterwards reflects that write.
	        m_Editor.UpdateNode();
	        base.DetachEditingControl();
	        Value = GetValue();
	    }

	    #endregion Public methods
	}
}
