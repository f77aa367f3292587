using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using Rave.PropertiesEditor.CustomNodes;
using Rave.PropertiesEditor.Infrastructure;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Rave.PropertiesEditor.CustomNodes
{
	[DesignerCategory("code")]
	public class ctrlExposeCell : DataGridViewTextBoxCell, IFieldCell
	{
		[DllImport("User32.dll")]
		public extern static bool PrintWindow(IntPtr hWnd, IntPtr dc, uint reservedFlag);

		/// <summary>
		/// One bitmap per thread, shared by all cells on that thread and grown only when a cell
		/// needs more space.
		/// </summary>
		[System.ThreadStatic]
		static Bitmap ms_renderingBitmap;
		private bool m_bDraw;
		private ExposeEditingControl m_editor;
		private ctrlExpose m_expose;
		private IFieldDefinitionInstance m_fieldInstance;
		private XmlNode m_fieldNode;
		private IObjectInstance m_objectInstance;
		private XmlNode m_parentNode;

		public override Type EditType
		{
			get
			{
				return typeof(ExposeEditingControl);
			}
		}

		public override Type ValueType
		{
			get
			{
				return typeof(string);
			}
		}

		public override object DefaultNewRowValue
		{
			get
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Always reports true, whatever the stored attribute holds.
		/// </summary>
		public bool IsDefaultValue
		{
			get
			{
				return true;
			}
		}

		public CellType Type
		{
			get
			{
				return CellType.EXPOSE;
			}
		}
		
		public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, bool draw)
		{
			m_objectInstance = objectInstance;
			m_parentNode = parent;
			m_fieldInstance = fieldInstance;

			// The field's XML node may not exist yet; GetValue looks it up again later.
			m_fieldNode = PropertyEditorUtil.FindXmlNode(fieldInstance.Name, parent);

			Value = GetValue();

			m_expose = new ctrlExpose();
			if (ms_renderingBitmap == null)
			{
				ms_renderingBitmap = new Bitmap(200, 30);
			}

			m_bDraw = draw;
		}

		/// <summary>
		/// Reads the "ExposeAs" attribute the expose editor writes. A missing node or attribute gives
		/// an empty string.
		/// </summary>
		private string GetValue()
		{
			if (m_fieldNode == null)
			{
				m_fieldNode = PropertyEditorUtil.FindXmlNode(m_fieldInstance.Name, m_parentNode);
			}
			if ( (m_fieldNode != null) && (m_fieldNode.Attributes["ExposeAs"] != null) )
			{
				return (m_fieldNode.Attributes["ExposeAs"].Value);
			}
			return (String.Empty);
		}

	    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			// The grid creates the editing control from EditType, so this cast is expected to
			// succeed.
			m_editor = DataGridView.EditingControl as ExposeEditingControl;
			m_editor.Init(m_objectInstance,m_parentNode,m_fieldInstance);
		}

		private static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
		{
			return( (paintParts & paintPart) != 0);
		}
        
		protected override void Paint(
			Graphics graphics,
			Rectangle clipBounds,
			Rectangle cellBounds,
			int rowIndex,
			DataGridViewElementStates cellState,
			object value,
			object formattedValue,
			string errorText,
			DataGridViewCellStyle cellStyle,
			DataGridViewAdvancedBorderStyle advancedBorderStyle,
			DataGridViewPaintParts paintParts)
		{
			// When drawing is off, the cell paints as a plain text cell showing the attribute
			// value.
			if (!m_bDraw)
			{
				base.Paint(graphics,clipBounds,cellBounds,rowIndex,cellState,value,formattedValue,errorText,cellStyle,advancedBorderStyle,paintParts);
				return;
			}

			if (DataGridView == null)
			{
				return;
			}


			// The DataGridViewCell parts are painted the same way as the DataGridViewTextBoxCell,
			// so let's call the base class OnPaint.
			base.Paint(
				graphics,clipBounds,cellBounds,rowIndex,cellState,value,formattedValue,errorText,
				cellStyle,advancedBorderStyle,
				paintParts & ~(DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.Focus));


			// we have to check to see if this cell currently in edit mode,
			// If this cell in edit mode the editing control will do the painting,
			// so we can't do the painting here.

			Point currentCell = DataGridView.CurrentCellAddress;
			bool cellCurrent = (currentCell.X == ColumnIndex && currentCell.Y == rowIndex);
			bool cellEdited = cellCurrent && DataGridView.EditingControl != null;

			if (!cellEdited)
			{
				// Paint the contents of the cell, see if the cell needs painting at all
				if(PartPainted(paintParts, DataGridViewPaintParts.ContentForeground))
				{
					Rectangle borderWidths = BorderWidths(advancedBorderStyle);
					Rectangle croppedCellBounds = cellBounds;

					croppedCellBounds.Offset(borderWidths.X, borderWidths.Y);
					croppedCellBounds.Width -= borderWidths.Right;
					croppedCellBounds.Height -= borderWidths.Bottom;

					if (cellStyle.Padding != Padding.Empty)
					{
						if (DataGridView.RightToLeft == RightToLeft.Yes)
						{
							croppedCellBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
						}
						else
						{
							croppedCellBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
						}
						croppedCellBounds.Width -= cellStyle.Padding.Horizontal;
						croppedCellBounds.Height -= cellStyle.Padding.Vertical;
					}

					// Applies the same 1 pixel inset and vertical alignment as the editing
					// control, so the painted image and the live editor line up.
					croppedCellBounds = GetAdjustedEditingControlBounds(croppedCellBounds, cellStyle);

					bool cellSelected = ((cellState & DataGridViewElementStates.Selected) != 0);

					// The bitmap only grows. For example, a 250x30 cell replaces the initial
					// 200x30 bitmap, and later smaller cells reuse it.
					if(ms_renderingBitmap.Width < croppedCellBounds.Width ||
						ms_renderingBitmap.Height < croppedCellBounds.Height)
					{
						ms_renderingBitmap.Dispose();
						ms_renderingBitmap = new Bitmap(Math.Max(1, croppedCellBounds.Width), Math.Max(1, croppedCellBounds.Height));
					}

					// parent the drawing window to the DataGridView
					// we need to do this or else there is some rendering problem
					if (m_expose.Parent != DataGridView)
					{
						m_expose.Parent = DataGridView;
					}

					m_expose.Width = croppedCellBounds.Width;                       
					m_expose.RightToLeft = DataGridView.RightToLeft;
 					// Places the control above the grid's visible area, so it stays invisible
 					// while still being parented for rendering.
 					m_expose.Location = new Point(0, -m_expose.Height - 100);

					// refresh the editing control
					m_expose.Setup(m_objectInstance,m_fieldInstance,m_parentNode);
					m_expose.Enabled = !(m_objectInstance.IsReadOnly);

					Color backColor;
					if (PartPainted(paintParts, DataGridViewPaintParts.SelectionBackground)
						&& cellSelected)
					{
						backColor = cellStyle.SelectionBackColor;
					}
					else
					{
						backColor = cellStyle.BackColor;
					}

					if (PartPainted(paintParts, DataGridViewPaintParts.Background))
					{
						// Alpha is forced to 255 because the bitmap copy would otherwise blend the
						// background with stale pixels.
						if (backColor.A < Byte.MaxValue)
						{
							backColor = Color.FromArgb(Byte.MaxValue, backColor);
						}

						m_expose.BackColor = backColor;
					}

					// draw the control to a bitmap
					Rectangle srcRect = new Rectangle(0, 0, croppedCellBounds.Width, croppedCellBounds.Height);
					
					// Zero or negative sizes occur when padding and borders use up the cell;
					// DrawToBitmap is skipped for them.
					if(srcRect.Width > 0 && srcRect.Height > 0)
                    {
                        m_expose.DrawToBitmap(ms_renderingBitmap, srcRect);

                        graphics.DrawImage(ms_renderingBitmap,
                            new Rectangle(croppedCellBounds.Location, croppedCellBounds.Size), //destination rectangle
                            srcRect, 
                            GraphicsUnit.Pixel);
					}
				}
				if (PartPainted(paintParts, DataGridViewPaintParts.ErrorIcon))
				{
					// The error icon is painted last, on top of the rendered image.
					base.Paint(graphics,clipBounds,cellBounds,rowIndex,cellState,value,formattedValue,errorText,cellStyle,advancedBorderStyle,DataGridViewPaintParts.ErrorIcon);
				}
			}
		}
		
		public override void PositionEditingControl(bool setLocation,
			bool setSize,
			Rectangle cellBounds,
			Rectangle cellClip,
			DataGridViewCellStyle cellStyle,
			bool singleVerticalBorderAdded,
			bool singleHorizontalBorderAdded,
			bool isFirstDisplayedColumn,
			bool isFirstDisplayedRow)
		{
			Rectangle editingControlBounds = PositionEditingPanel(cellBounds, cellClip, cellStyle, 
				singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
			editingControlBounds = GetAdjustedEditingControlBounds(editingControlBounds, cellStyle);
			DataGridView.EditingControl.Location = new Point(editingControlBounds.X, editingControlBounds.Y);
			DataGridView.EditingControl.Size = new Size(editingControlBounds.Width, editingControlBounds.Height);
		}

		//Adjust the bounds of the hosted control so that it all the battling components
		//line up. It is best to leave left/right spacing outside of the control since
		//this allows the grid to draw the surounding borders. For this spacing to match up
		//between the other cells and the editing control we have to do a little work.
		private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
		{
			// Add a 1 pixel padding to the left of the control
			editingControlBounds.X += 1;
			// Adjust the width to accomodate the 1 pixel padding
			editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

			// Excess height of the cell over the control
			int heightDif = editingControlBounds.Height - m_expose.Height;

			// If there is excess height remaining, then determine what adjustment need to be made
			// according to the justification.
			if (heightDif > 0)
			{
				switch (cellStyle.Alignment)
				{
					case DataGridViewContentAlignment.TopLeft:
					case DataGridViewContentAlignment.TopCenter:
					case DataGridViewContentAlignment.TopRight:
						break;
					case DataGridViewContentAlignment.MiddleLeft:
					case DataGridViewContentAlignment.MiddleCenter:
					case DataGridViewContentAlignment.MiddleRight:
						editingControlBounds.Y += heightDif/2;
						break;
					case DataGridViewContentAlignment.BottomLeft:
					case DataGridViewContentAlignment.BottomCenter:
					case DataGridViewContentAlignment.BottomRight:
						editingControlBounds.Y += heightDif;
						break;
				}
			}

			return (editingControlBounds);
		}

		public override void DetachEditingControl()
		{
			base.DetachEditingControl();
			// Reloads the value from XML after editing, because the editing control writes to the
			// node directly rather than through the cell value.
			Value = GetValue();
		}

		protected override void Dispose(bool disposing)
		{
			m_objectInstance = null;
			m_parentNode = null;
			m_fieldNode = null;
			m_fieldInstance = null;
			m_editor = null;
			// The hidden control painted from is parented to the grid, which would keep it.
			if (disposing && m_expose != null)
			{
				m_expose.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
