namespace Rave.PropertiesEditor.CustomNodes
{
	using Rave.PropertiesEditor.Infrastructure.Interfaces;
	using Rave.TypeDefinitions.Infrastructure.Interfaces;
	using Rave.Types.Infrastructure.Interfaces.Objects;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml;
	using Padding = System.Windows.Forms.Padding;

	[DesignerCategory("code")]
	public class ctrlSliderCell : DataGridViewTextBoxCell, IFieldCell
	{
		#region Fields

		/// <summary>
		/// Shared by every slider cell on the same thread as an offscreen surface. Each thread
		/// starts with null, so Init creates one per thread. Paint only ever grows it and never
		/// shrinks it.
		/// </summary>
		[ThreadStatic]
		private static Bitmap ms_renderingBitmap;

		private bool m_bDraw;
		private String m_alias;
		private SliderCellEditingControl m_editor;
		private IFieldDefinitionInstance m_fieldInstance;
		private XmlNode m_fieldNode;
		private IObjectInstance m_objectInstance;
		private XmlNode m_parentNode;
		private SliderEditor m_slider;

		#endregion Fields

		#region Properties

		public override Type EditType
		{
			get
			{
				return typeof(SliderCellEditingControl); // return the type of the editing control that ctrlSliderCell uses
			}
		}

		[DllImport("User32.dll")]
		public static extern Boolean PrintWindow(IntPtr hWnd, IntPtr dc, UInt32 reservedFlag);

		public override Type ValueType
		{
			get
			{
				return typeof(String);
			}
		}

		public override Object DefaultNewRowValue
		{
			get
			{
				return String.Empty;
			}
		}

		public bool IsDefaultValue
		{
			get
			{
				// With no node the field counts as default. Otherwise the raw texts must match
				// exactly, so "0" and "0.0" are treated as different.
				return m_fieldNode == null || m_fieldInstance.DefaultValue == m_fieldNode.InnerText;
			}
		}

		public CellType Type
		{
			get
			{
				return CellType.SLIDER;
			}
		}

		
		#endregion Properties

		#region Methods

		public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, String fieldAlias, bool draw)
		{
			m_objectInstance = objectInstance;
			m_parentNode = parent;
			m_fieldInstance = fieldInstance;
			// An empty or null alias falls back to the field name, which is also the element name
			// used when the editor creates the node.
			m_alias = String.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
			m_fieldNode = PropertyEditorUtil.FindXmlNode(fieldInstance.Name, parent);

			this.Value = GetValue();

			m_slider = new SliderEditor();

			if (ms_renderingBitmap == null)
			{
				// If this is the first cell to be rendered, create a rendering surface to reuse
				ms_renderingBitmap = new Bitmap(200, 30);
			}

			m_bDraw = draw;
		}

		private String GetValue()
		{
			// Falls back to looking the node up by alias when the lookup by field name found
			// nothing.
			if (m_fieldNode == null)
				m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

			String defValue = null;
			if (m_fieldNode != null)
			{
				defValue = m_fieldNode.InnerText;
			}
			else if (null != m_fieldInstance)
				defValue = m_fieldInstance.DefaultValue;

			// Null text gives 0. Non-numeric or empty text makes Decimal.Parse throw, and parsing
			// follows the current culture.
			decimal val = defValue != null ? Decimal.Parse(defValue) : 0M;

			// No matter what, in the editor when we have a mB type setting such as a level setting, we want it to be shown in dB 
			switch (m_fieldInstance.Units)
			{
				case "mB":
				case "0.01units":
				case "cents":
					// Hundredth-based units are shown scaled down. For example, "-600" mB shows as
					// "-6" and "150" cents as "1.5".
					return (val / 100M).ToString();
				default:
					return val.ToString();
			}
		}

		public override void InitializeEditingControl(Int32 rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			
			// Set the value of the editing control to the current cell value.
			m_editor = DataGridView.EditingControl as SliderCellEditingControl;
			m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias, m_bDraw);
		}

		/// <summary>Determines if the specified set of flags includes the specified part.
		/// </summary>
		/// <param name="paintParts">The set of flags to evaluate.</param>
		/// <param name="paintPart">The part to determine whether or not it is set.</param>
		/// <returns>true if the set of flags does not equal 0 as the result of the AND operation.</returns>
		private static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
		{
			return (paintParts & paintPart) != 0;
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, Int32 rowIndex, DataGridViewElementStates cellState, Object value, Object formattedValue, String errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			// Without drawing enabled, the cell renders as a plain text cell showing the formatted
			// value.
			if (!m_bDraw)
				base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
			else
				// Replace the base behavior of the rendering by additionally rendering a custom control.

				// This function is called for each visible cell in the DataGridView when the cell needs to be painted.
			{
				if (this.DataGridView == null)
				{
					// Cell is not attached to a DataGridView, nothing to paint.
					return;
				}

				// First paint the borders and background of the cell
				// except for the content area and the error icon.
				base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
					formattedValue, errorText, cellStyle, advancedBorderStyle,
					paintParts & ~(DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon));

				Point p = this.DataGridView.CurrentCellAddress;
				// Determine whether the cell is in editing mode.
				bool cellCurrent = p.X == this.ColumnIndex && p.Y == rowIndex && this.DataGridView.EditingControl != null;

				// If the cell is currently in edit mode there is nothing to paint
				// besides the cell borders.
				if (!(cellCurrent))
				{
					// Paint the ContentForeground.
					if (PartPainted(paintParts, DataGridViewPaintParts.ContentForeground))
					{
						// Calculate the bounds of the content area by 
						// adjusting the borders and padding from the cell bounds.

						Rectangle borderWidths = this.BorderWidths(advancedBorderStyle);
						Rectangle boundsAfterCellBorders = cellBounds;

						boundsAfterCellBorders.Offset(borderWidths.X, borderWidths.Y);
						boundsAfterCellBorders.Width -= borderWidths.Right;
						boundsAfterCellBorders.Height -= borderWidths.Bottom;

						if (cellStyle.Padding != Padding.Empty)
						{
							// In right-to-left layout, the right padding is the leading edge.
							if (this.DataGridView.RightToLeft == RightToLeft.Yes)
							{
								boundsAfterCellBorders.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
							}
							else
							{
								boundsAfterCellBorders.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
							}

						}

						Rectangle bounds = boundsAfterCellBorders;
						// Padding is removed from the size after the offset so both sides are
						// accounted for.
						bounds.Width -= cellStyle.Padding.Horizontal;
						bounds.Height -= cellStyle.Padding.Vertical;

						bounds = this.GetAdjustedEditingControlBounds(bounds, cellStyle);

						bool cellSelected = (cellState & DataGridViewElementStates.Selected) != 0;

						// set up the slider to be drawn

						if (ms_renderingBitmap.Width < bounds.Width || ms_renderingBitmap.Height < bounds.Height) 
						{
							// Resize the bitmap to fit the cell
							ms_renderingBitmap.Dispose();
							ms_renderingBitmap = new Bitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height));
						}

						// Reassigned only when it differs, so repainting does not re-parent the
						// slider each time.
						if (m_slider.Parent != this.DataGridView)
							m_slider.Parent = this.DataGridView;

						m_slider.Width = bounds.Width;
						m_slider.RightToLeft = this.DataGridView.RightToLeft;
						// Places the slider entirely above the grid's client area. It is parented
						// to the grid but never visible there, and is only captured through
						// DrawToBitmap.
						m_slider.Location = new Point(0, -m_slider.Height - 100);
						// Called on every paint so the drawn slider reflects the current XML and
						// field definition.
						m_slider.Setup(m_parentNode, m_fieldInstance, m_alias, m_bDraw);
						// Read-only objects render a disabled slider.
						m_slider.Enabled = !m_objectInstance.IsReadOnly;


						Color backColor;

						if (PartPainted(paintParts, DataGridViewPaintParts.SelectionBackground) && cellSelected)
						{
							backColor = cellStyle.SelectionBackColor;
						}
						else
						{
							backColor = cellStyle.BackColor;
						}

						if (PartPainted(paintParts, DataGridViewPaintParts.Background))
						{
							// Forces full opacity. DrawToBitmap has no opaque layer beneath, so a
							// translucent colour would not match the grid's own painting.
							if (backColor.A < 255)
							{
								// The DataGridView control paints the background correctly in this case becasue it always draws on top of an opaque color.
								// Colors with alpha must be pre-blended with an opaque color for the non-painting based rendering path (DrawToBitmap).
								backColor = Color.FromArgb(255, backColor);
							}
							m_slider.BackColor = backColor;
						}

						Rectangle source = new Rectangle(0, 0, bounds.Width, bounds.Height);

						// A collapsed cell can give zero or negative size, and nothing is drawn
						// for it.
						if (source.Width > 0 && source.Height > 0)
						{
							m_slider.DrawToBitmap(ms_renderingBitmap, source);
							// Copies only the source region, because the shared bitmap can be
							// larger than this cell after another cell grew it.
							graphics.DrawImage(ms_renderingBitmap, new Rectangle(bounds.Location, bounds.Size), source, GraphicsUnit.Pixel);
						}
					}

					// Paint the potential error icon.
					if (PartPainted(paintParts, DataGridViewPaintParts.ErrorIcon))
					{
						base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
								   formattedValue, errorText, cellStyle, advancedBorderStyle,
								   DataGridViewPaintParts.ErrorIcon);
					}
				}// If the cell is in edit mode, do nothing because everything was already painted
				// by the base DataGridViewTextBoxCell.
			}
		}

		public override void PositionEditingControl(Boolean setLocation, Boolean setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, Boolean singleVerticalBorderAdded, Boolean singleHorizontalBorderAdded, Boolean isFirstDisplayedColumn, Boolean isFirstDisplayedRow)
		{
			Rectangle newCellBounds = this.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);

			newCellBounds = GetAdjustedEditingControlBounds(newCellBounds, cellStyle);

			this.DataGridView.EditingControl.Location = new Point(newCellBounds.X, newCellBounds.Y);
			this.DataGridView.EditingControl.Size = new Size(newCellBounds.Width, newCellBounds.Height);
		}

		private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
		{
			// Insets by 1 px on each side. Math.Max keeps the width at 0 for cells narrower than 2
			// px.
			editingControlBounds.X += 1;
			editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

			int rowHeight = m_slider.Height;
			if (rowHeight < editingControlBounds.Height)
			{
				switch (cellStyle.Alignment)
				{
					case DataGridViewContentAlignment.MiddleLeft:
					case DataGridViewContentAlignment.MiddleCenter:
					case DataGridViewContentAlignment.MiddleRight:
						// Centres the slider vertically. A 30 px area with a 20 px slider moves Y
						// down by 5. Top and unset alignments leave Y unchanged.
						editingControlBounds.Y += (editingControlBounds.Height - rowHeight) / 2;
						break;
					case DataGridViewContentAlignment.BottomLeft:
					case DataGridViewContentAlignment.BottomCenter:
					case DataGridViewContentAlignment.BottomRight:
						editingControlBounds.Y += editingControlBounds.Height - rowHeight;
						break;
				}
			}

			return editingControlBounds;
		}

		public override void DetachEditingControl()
		{
			// Writes the editor's value to XML before the grid detaches it. The cell is then
			// re-read from XML, so it shows the stored value in display units.
			if (null != m_editor)
				m_editor.UpdateNode();

			base.DetachEditingControl();
			Value = GetValue();
		}

		#endregion Methods

		#region IDispose
		protected override void Dispose(Boolean disposing)
		{
			// Drops references to the object and XML so a disposed cell does not keep them alive.
			m_objectInstance = null;
			m_parentNode = null;
			m_fieldNode = null;
			m_fieldInstance = null;

			if (m_editor != null)
				m_editor.Dispose();
			// The hidden slider painted from is parented to the grid, which would keep it.
			if (disposing && m_slider != null)
				m_slider.Dispose();

			base.Dispose(disposing);
		}

		#endregion  IDispose
	}

	[DesignerCategory("code")]
	internal class SliderCellEditingControl : SliderEditor, IDataGridViewEditingControl
	{
		#region Members
		private String m_alias;
		private DataGridView m_dataGridView = null;
		private XmlNode m_fieldNode;
		private IObjectInstance m_objectInstance;
		private XmlNode m_parentNode;
		private Int32 m_rowIndex;
		private Boolean m_valueChanged;
		#endregion Members

		#region Properties
		// Implements the IDataGridViewEditingControl.EditingControlFormattedValue 
		// property.
		public Object EditingControlFormattedValue
		{
			get
			{
				// Ignored, because the displayed value always comes from the slider itself.
				return Value;
			}
			set
			{
			}
		}

		// Implements the 
		// IDataGridViewEditingControl.GetEditingControlFormattedValue method.
		public Object GetEditingControlFormattedValue(
			DataGridViewDataErrorContexts context)
		{
			return EditingControlFormattedValue;
		}

		// Implements the 
		// IDataGridViewEditingControl.ApplyCellStyleToEditingControl method.
		public void ApplyCellStyleToEditingControl(
			DataGridViewCellStyle dataGridViewCellStyle)
		{
		}

		// Implements the IDataGridViewEditingControl.EditingControlRowIndex 
		// property.
		public Int32 EditingControlRowIndex
		{
			get { return m_rowIndex; }
			set { m_rowIndex = value; }
		}

		// Implements the IDataGridViewEditingControl.EditingControlWantsInputKey 
		// method.
		public Boolean EditingControlWantsInputKey(
			Keys key, Boolean dataGridViewWantsInputKey)
		{
			// Claims every key, so the grid does not consume arrows or other navigation keys while
			// the slider is being edited.
			return true;
		}

		// Implements the IDataGridViewEditingControl.PrepareEditingControlForEdit 
		// method.
		public void PrepareEditingControlForEdit(Boolean selectAll)
		{
		}

		// Implements the IDataGridViewEditingControl
		// .RepositionEditingControlOnValueChange property.
		public Boolean RepositionEditingControlOnValueChange
		{
			get
			{
				return false;
			}
		}

		// Implements the IDataGridViewEditingControl
		// .EditingControlDataGridView property.
		public DataGridView EditingControlDataGridView
		{
			get { return m_dataGridView; }
			set { m_dataGridView = value; }
		}

		// Implements the IDataGridViewEditingControl
		// .EditingControlValueChanged property.
		public Boolean EditingControlValueChanged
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

		// Implements the IDataGridViewEditingControl
		// .EditingPanelCursor property.
		public Cursor EditingPanelCursor
		{
			get
			{
				return Cursor.Current;
			}
		}
		#endregion Properties

		#region Methods

		public void Init(IObjectInstance obj, XmlNode parentNode, IFieldDefinitionInstance fieldInstance, String fieldAlias, bool draw)
		{
			m_objectInstance = obj;
			m_parentNode = parentNode;
			m_alias = fieldAlias;
			m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

			this.Setup(parentNode, fieldInstance, m_alias, draw);

			// Gives keyboard focus to the numeric box when editing starts.
			m_Numeric.Select();
		}

		protected override void m_TrackBar_OnValueChanged(Object sender, EventArgs e)
		{
			base.m_TrackBar_OnValueChanged(sender, e);
			m_valueChanged = true;
			// Every slider movement marks the cell dirty and writes the XML immediately, not just
			// when editing ends.
			EditingControlDataGridView.NotifyCurrentCellDirty(true);
			UpdateNode();
		}

		public void UpdateNode()
		{
			if (m_fieldNode == null)
			{
				// A missing field is created as an element named after the alias and appended
				// under the parent node.
				m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
				m_parentNode.AppendChild(m_fieldNode);
			}

			m_fieldNode.InnerText = Value; 

			m_objectInstance.MarkAsDirty();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Return)
			{
				UpDateValue();
				UpdateNode();
				// Returning false leaves Return unhandled, so the grid's normal Enter handling
				// still runs after the value is committed.
				return false;
			}
			else if (keyData == (Keys.C | Keys.Control))
			{
				if (!String.IsNullOrEmpty(this.Value))
				{
					// If value is empty, the clipboard selection is left alone and the base class handles the copying.
					// If value is not empty, we copy the numerical value, not the value with the physical unit.
					// This is so that we can copy/paste between the text box and the slider with both yielding sensical results.
					Clipboard.SetText(m_Numeric.Value.ToString());
					// Returning true stops the base class from also copying the text.
					return true;
				}
				else
					return base.ProcessCmdKey(ref msg, keyData);
			}
			else
				return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion Methods
	}
}
