/*
 * Implements a grid text cell holding the name of a roll-off curve, read from the field's XML
 * element text or, without an element, from the field's default. When Init is told to draw, Paint
 * shows the value as a combo box: it moves a private ComboBox out of sight, renders it into a
 * per-thread bitmap and copies that into the cell. Otherwise the plain text is painted. Editing is
 * handed to a RollOffCurveEditor initialised with the same object, parent node, field and alias,
 * and DetachEditingControl has the editor write the XML before the cell reloads its value. Init
 * must run before positioning or drawn painting, since the bounds calculation reads the combo
 * box's height and the drawn paint uses the bitmap Init creates.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

using Rave.ObjectBrowser;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure;
using System.ComponentModel;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;
using Rave.Types.Infrastructure.Structs;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure;

namespace Rave.PropertiesEditor.CustomNodes
{
    [System.ComponentModel.DesignerCategory("code")]
    public class ctrlRollOffCurveCell : DataGridViewTextBoxCell, IFieldCell
    {
        private string m_alias = null;
        /// <summary>
        /// Chooses between plain text painting and the combo box rendering in Paint; only Init sets
        /// it.
        /// </summary>
        private bool m_bDraw = false;

        /// <summary>
        /// Hidden combo box used as the picture source for Paint and as the preferred height in
        /// GetAdjustedEditingControlBounds. It is created on each Init and parented to the grid
        /// when first painted.
        /// </summary>
        private ComboBox m_comboBox;

        private RollOffCurveEditor m_editor;

        /// <summary>
        /// One bitmap per thread, shared by every cell painting on that thread. It starts at 200 by
        /// 30 and is replaced by one sized to the cell when a cell needs more width or height.
        /// </summary>
        [ThreadStatic]
        private static Bitmap ms_renderingBitmap;

        private IFieldDefinitionInstance m_fieldInstance = null;

        private XmlNode m_fieldNode = null;

        private IObjectInstance m_objectInstance = null;

        private XmlNode m_parentNode = null;

        public ctrlRollOffCurveCell()
            : base()
        {
        }

        public override Type EditType
        {
            get { return typeof(RollOffCurveEditor); }
        }

        public override Type ValueType
        {
            get { return typeof(string); }
        }

        public override Object DefaultNewRowValue
        {
            get { return ""; }
        }

        /// <summary>
        /// True when no element is cached or its text exactly equals the field default. For
        /// example, a stored name that matches the default string counts as default even though an
        /// element exists.
        /// </summary>
        public Boolean IsDefaultValue
        {
            get { return (m_fieldNode == null || (m_fieldInstance.DefaultValue == m_fieldNode.InnerText)); }
        }


        public CellType Type
        {
            get { return CellType.ROLLOFF; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent,
            IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            m_bDraw = draw;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            // The lookup uses the field name rather than m_alias; GetValue retries with m_alias
            // while this is still null.
            m_fieldNode = PropertyEditorUtil.FindXmlNode(fieldInstance.Name, parent);

            m_comboBox = new ComboBox();


            // Only the first Init on a thread allocates the bitmap; later cells reuse it or
            // replace it in Paint.
            if (ms_renderingBitmap == null)
            {
                ms_renderingBitmap = new Bitmap(200, 30);
            }

            this.Value = GetValue();
        }

        /// <summary>
        /// Returns the element text when an element exists, else the field's default. Once an
        /// element is found it stays cached, so later calls read its current text without searching
        /// again.
        /// </summary>
        private string GetValue()
        {
            if (m_fieldNode == null)
            {
                m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            }

            return m_fieldNode != null ? m_fieldNode.InnerText : m_fieldInstance.DefaultValue;
        }

        public override void InitializeEditingControl(int rowIndex, Object initialFormattedValue,
            DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The grid creates the editing control from EditType, a RollOffCurveEditor, which is
            // then bound to this cell's field.
            m_editor = this.DataGridView.EditingControl as RollOffCurveEditor;

            m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }

        private static Boolean PartPainted(DataGridViewPaintParts paintParts,
            DataGridViewPaintParts paintPart)
        {
            return ((paintParts & paintPart) != 0);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds,
            int rowIndex, DataGridViewElementStates cellState, Object value, Object formattedValue,
            string errorText, DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {

            // With drawing disabled the cell paints like an ordinary text cell.
            if (!m_bDraw)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                    value, formattedValue, errorText,
                    cellStyle, advancedBorderStyle, paintParts);
            }
            else
            {
                // Nothing is painted, not even the background, while the cell is not in a grid.
                if (this.DataGridView == null)
                {
                    return;
                }

                // Paint the background, selection background and border
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                    value, formattedValue, errorText,
                    cellStyle, advancedBorderStyle, paintParts & ~(DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.ContentForeground));

                // The cell counts as edited when the grid's current cell is this column and row
                // and an editing control exists. In that case the editor covers the cell, so no
                // combo box or error icon is drawn.
                Point p = this.DataGridView.CurrentCellAddress;
                Boolean cellCurrent = p.X == this.ColumnIndex && p.Y == rowIndex;
                Boolean cellEdited = cellCurrent && this.DataGridView.EditingControl != null;

                // If the cell is in editing mode, there is nothing else to paint
                if (!cellEdited)
                {
                    if (PartPainted(paintParts, DataGridViewPaintParts.ContentForeground))
                    {
                        // Paint the ComboBox control.

                        // Take the borders into account
                        Rectangle borderWidths = BorderWidths(advancedBorderStyle);
                        // borderWidths.Right and Bottom are X+Width and Y+Height, so both side
                        // widths are subtracted. For example, a 120 by 30 cell at (10,5) with
                        // one-pixel borders all round becomes 118 by 28 at (11,6) before padding.
                        Rectangle valBounds = cellBounds;
                        valBounds.Offset(borderWidths.X, borderWidths.Y);
                        valBounds.Width -= borderWidths.Right;
                        valBounds.Height -= borderWidths.Bottom;

                        // Also take the padding into account
                        if (cellStyle.Padding != Padding.Empty)
                        {
                            // In right-to-left layout the right padding becomes the leading
                            // offset. Horizontal and Vertical then remove both sides of padding
                            // from the size.
                            if (this.DataGridView.RightToLeft == RightToLeft.Yes)
                            {
                                valBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                            }
                            else
                            {
                                valBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                            }
                            valBounds.Width -= cellStyle.Padding.Horizontal;
                            valBounds.Height -= cellStyle.Padding.Vertical;
                        }

                        // Determine the ComboBox location and editing control bounds
                        valBounds = GetAdjustedEditingControlBounds(valBounds, cellStyle);
                        Boolean cellSelected = (cellState & DataGridViewElementStates.Selected) != 0;

                        // Prepare the ComboBox control
                        if (ms_renderingBitmap.Width < valBounds.Width ||
                            ms_renderingBitmap.Height < valBounds.Height)
                        {
                            // The old bitmap is replaced, not widened in one direction only: a 200
                            // by 30 bitmap meeting a 250 by 20 area becomes 250 by 20, with each
                            // side at least 1.
                            ms_renderingBitmap.Dispose();
                            ms_renderingBitmap = new Bitmap(Math.Max(1, valBounds.Width), Math.Max(1, valBounds.Height));
                        }
                        // The combo box is parented to the grid once, then placed above the top
                        // edge at minus its height minus 100, so it stays out of sight while
                        // DrawToBitmap renders it.
                        if (m_comboBox.Parent != DataGridView)
                        {
                            m_comboBox.Parent = DataGridView;
                        }
                        m_comboBox.Width = valBounds.Width;
                        m_comboBox.RightToLeft = this.DataGridView.RightToLeft;
                        m_comboBox.Location = new Point(0, -m_comboBox.Height - 100);
                        // Text reflects the current XML value and Enabled mirrors whether the
                        // object is read-only, so a read-only object renders a disabled combo box.
                        m_comboBox.Text = this.GetValue();
                        m_comboBox.Enabled = !m_objectInstance.IsReadOnly; ;

                        Color cellBackColor;
                        if (PartPainted(paintParts, DataGridViewPaintParts.SelectionBackground) && cellSelected)
                        {
                            cellBackColor = cellStyle.SelectionBackColor;
                        }
                        else
                        {
                            cellBackColor = cellStyle.BackColor;
                        }

                        // The combo box back colour is set to white only when the background part
                        // is being painted.
                        if (PartPainted(paintParts, DataGridViewPaintParts.Background))
                        {
                            m_comboBox.BackColor = Color.White;
                        }

                       
                        // Rendering goes into the bitmap's top-left corner at the cell's size, and
                        // only that region is copied to the cell; an empty area skips both steps.
                        Rectangle bounds = new Rectangle(0, 0, valBounds.Width, valBounds.Height);

                        if (bounds.Width > 0 && bounds.Height > 0)
                        {
                            m_comboBox.DrawToBitmap(ms_renderingBitmap, bounds);
                            graphics.DrawImage(ms_renderingBitmap, new Rectangle(valBounds.Location, valBounds.Size),
                                bounds, GraphicsUnit.Pixel);
                        }
                    }

                    if (PartPainted(paintParts, DataGridViewPaintParts.ErrorIcon))
                    {
                        // Paint the potential error icon on top of the ComboBox content
                        // We pass DataGridViewPaintParts.ErrorIcon as the paintParts argument because all the other calculations have been taken into account in our implementation
                        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                            value, formattedValue, errorText, cellStyle,
                            advancedBorderStyle, DataGridViewPaintParts.ErrorIcon);
                    }
                }




            }
            
        }

        /// <summary>
        /// Uses the same sizing as Paint: the panel area from base, then inset and aligned
        /// vertically against the combo box height.
        /// </summary>
        public override void PositionEditingControl(Boolean setLocation, Boolean setSize,
            Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle,
            Boolean singleVerticalBorderAdded, Boolean singleHorizontalBorderAdded,
            Boolean isFirstDisplayedColumn, Boolean isFirstDisplayedRow)
        {

            Rectangle editingControlBounds = this.PositionEditingPanel(cellBounds, cellClip, cellStyle,
                            singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            editingControlBounds = GetAdjustedEditingControlBounds(editingControlBounds, cellStyle);
            this.DataGridView.EditingControl.Location = new Point(editingControlBounds.X,
                editingControlBounds.Y);
            this.DataGridView.EditingControl.Size = new Size(editingControlBounds.Width,
                editingControlBounds.Height);
        }

        /// <summary>
        /// The hidden combo box's height serves as the preferred height, so m_comboBox from Init
        /// must exist. For example, a 31-pixel-tall area with a 21-pixel combo box gains 5 on Y
        /// when middle aligned and 10 when bottom aligned; X moves 1 right and the width shrinks by
        /// 2, not below zero.
        /// </summary>
        private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
        {
            editingControlBounds.X += 1;
            editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

            int preferredHeight = m_comboBox.Height;
            if (preferredHeight < editingControlBounds.Height)
            {
                switch (cellStyle.Alignment)
                {
                    case DataGridViewContentAlignment.MiddleLeft:
                    case DataGridViewContentAlignment.MiddleCenter:
                    case DataGridViewContentAlignment.MiddleRight:
                        editingControlBounds.Y += ((editingControlBounds.Height - preferredHeight) / 2);
                        break;
                    case DataGridViewContentAlignment.BottomLeft:
                    case DataGridViewContentAlignment.BottomCenter:
                    case DataGridViewContentAlignment.BottomRight:
                        editingControlBounds.Y += (editingControlBounds.Height - preferredHeight);
                        break;
                    default:
                        break;
                }
            }

            return editingControlBounds;
        }

        public override void DetachEditingControl()
        {
            // The editor writes the XML first, possibly creating the element, and GetValue then
            // finds and caches that element if none was cached.
            m_editor.UpdateNode();
            base.DetachEditingControl();
            this.Value = GetValue();
        }

            #region IDisposable Members

        /// <summary>
        /// Drops the references to the XML, object, field and editor whether or not disposing is
        /// true, before base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_objectInstance = null;
            m_parentNode = null;
            m_fieldNode = null;
            m_fieldInstance = null;
            m_editor = null;
            // The hidden combo box painted from is parented to the grid, which would keep it.
            if (disposing && m_comboBox != null)
            {
                m_comboBox.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion //endof IDisposable Members
    }
}
