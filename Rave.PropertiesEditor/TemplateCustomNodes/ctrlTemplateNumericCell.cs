/*
 * Implements a DataGridView text cell for a numeric template field. Its value comes from the
 * object's aliased node, else the template's node, else the field default, else "0". With draw off
 * it paints as plain text. With draw on it copies a hidden NumericUpDown into a bitmap shared by
 * the thread, so each idle cell looks like a spinner and only the edited cell holds a real
 * TemplateNumericEditingControl. That editor gets the same context as the cell. On detach it
 * writes the value through UpdateNode, and the cell reads the value again. A Reset menu item
 * removes the object's own node and is offered only when such a node exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Xceed.Wpf.AvalonDock.Layout;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    [DesignerCategory("code")]
    public class ctrlTemplateNumericCell : DataGridViewTextBoxCell, ITemplateFieldCell
    {
        /// <summary>
        /// Masks joining the top, middle and bottom variants, so TranslateAlignment can test the
        /// horizontal part with a single AND.
        /// </summary>
        private static readonly DataGridViewContentAlignment anyRight = DataGridViewContentAlignment.TopRight | DataGridViewContentAlignment.MiddleRight | DataGridViewContentAlignment.BottomRight;
        private static readonly DataGridViewContentAlignment anyCenter = DataGridViewContentAlignment.TopCenter | DataGridViewContentAlignment.MiddleCenter | DataGridViewContentAlignment.BottomCenter;
        /// <summary>
        /// One bitmap per UI thread is shared by all cells on it; it is created at 200x30 in Init
        /// and only ever enlarged in Paint.
        /// </summary>
        [ThreadStatic] private static Bitmap sm_RenderingBitmap;

        /// <summary>
        /// Chooses the painting mode: false paints plain text, true paints the spinner image.
        /// </summary>
        bool    bDraw;

        string m_Alias;
        TemplateNumericEditingControl m_Editor;
        ISimpleFieldDefinition m_Field;
        XmlNode m_FieldNode;

        ContextMenuStrip m_Menu;

        ITypedObjectInstance m_Object;

        /// <summary>
        /// Never shown; it is only a source to draw from, and its Height is the preferred height
        /// used to align the editor.
        /// </summary>
        NumericUpDown m_PaintingNumericUpDown;
        XmlNode m_ParentNode;
        ITemplate m_Template;
        XmlNode m_TemplateFieldNode;
        ITypedObjectInstance m_TemplateObject;
        XmlNode m_TemplateParentNode;

        /// <summary>
        /// The grid creates an instance of this type as the editing control when the cell enters
        /// edit mode.
        /// </summary>
        public override Type EditType
        {
            get
            {
                return typeof(TemplateNumericEditingControl);
            }
        }

        public override Type ValueType
        {
            get
            {
                return typeof (decimal);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                return "0";
            }
        }

        /// <summary>
        /// True only when the object has its own node whose text differs from the template node's
        /// text.
        /// </summary>
        public bool OverridesTemplate
        {
            get
            {
                return (m_FieldNode != null && m_FieldNode.InnerText != m_TemplateFieldNode.InnerText);
            }
        }

        /// <summary>
        /// Three cases count as default: neither node exists; only the template node exists and
        /// holds the field default; or the object's node holds the field default, whatever the
        /// template holds.
        /// </summary>
        public bool IsDefaultValue
        {
            get
            {
                return ((m_FieldNode == null && m_TemplateFieldNode == null) || (m_FieldNode == null && m_TemplateFieldNode.InnerText == m_Field.DefaultValue)) ||
                    (m_FieldNode != null && m_FieldNode.InnerText == m_Field.DefaultValue);
            }
        }

        public TemplateCellType Type
        {
            get
            {
                return TemplateCellType.NUMERIC;
            }
        }

        /// <summary>
        /// Each call makes a new painting NumericUpDown, while the menu and the thread's bitmap are
        /// created only once.
        /// </summary>
        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent, XmlNode templateParent, IFieldDefinition field, bool  draw)
        {
            if (sm_RenderingBitmap == null)
            {
                sm_RenderingBitmap = new Bitmap(200, 30);
            }
            
            m_PaintingNumericUpDown = new NumericUpDown();
            
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parent;
            m_TemplateParentNode = templateParent;
            m_Field = field as ISimpleFieldDefinition;
            m_Alias = string.Empty;
            m_FieldNode = null;

            // Set media widget min/max
            if (m_Field.Min != m_Field.Max)
            {
                // Equal Min and Max mean no range, so the limits become the full decimal range;
                // for example Min = Max = 0 allows any value.
                m_PaintingNumericUpDown.Maximum = (decimal)m_Field.Max;
                m_PaintingNumericUpDown.Minimum = (decimal)m_Field.Min;
            }
            else
            {
                m_PaintingNumericUpDown.Maximum = decimal.MaxValue;
                m_PaintingNumericUpDown.Minimum = decimal.MinValue;
            }

            // GetValue also resolves the alias and both nodes, so this sets up the state used by
            // Paint, Reset and editing.
            Value = GetValue();

            // The menu and its Opening handler are attached once, so repeated Init calls add no
            // duplicate handlers.
            if (m_Menu == null)
            {
                m_Menu = new ContextMenuStrip();
                m_Menu.Items.Add(new ToolStripMenuItem("Reset", null, On_Reset));

                ContextMenuStrip = m_Menu;
                ContextMenuStrip.Opening += ContextMenuStrip_Opening;
                ContextMenuStrip = m_Menu;
            }

            bDraw = draw;
        }

        /// <summary>
        /// Removes the object's own node, recomputes the value by looking up the nodes again, and
        /// raises CellValueChanged so the grid picks up the new value.
        /// </summary>
        void On_Reset(object sender, EventArgs e)
        {
            if (m_FieldNode != null)
            {
                m_Object.Node.RemoveChild(m_FieldNode);

                m_Object.MarkAsDirty();

                Value = GetValue();

                RaiseCellValueChanged(new DataGridViewCellEventArgs(ColumnIndex, RowIndex));
            }
        }

        void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // With no node of the object's own there is nothing to reset, so the menu does not
            // open.
            if (m_FieldNode == null)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs from Init, Paint, Reset and DetachEditingControl so the nodes are looked up fresh
        /// each time. Note that m_Alias is only ever overwritten here, never cleared, and
        /// m_FieldNode is only replaced when an alias is known.
        /// </summary>
        string GetValue()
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

            if (m_FieldNode != null)
            {
                return m_FieldNode.InnerText;
            }
            else if(m_TemplateFieldNode != null)
            {
                return m_TemplateFieldNode.InnerText;
            }
            else
            {
                if(m_Field.DefaultValue != null)
                {
                    return m_Field.DefaultValue;
                }
                else
                {
                    return "0";
                }
            }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            // After the base call, the grid's EditingControl is the instance of EditType; it gets
            // the same context so its UpdateNode writes to the same nodes.
            m_Editor = DataGridView.EditingControl as TemplateNumericEditingControl;
            m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
        }

        /// <summary>
        /// Deterimines whether the specified <c>DataGridViewPaintParts</c> are present in the specified
        /// <c>DataFridViewPaintParts</c>.
        /// </summary>
        private static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
        {
            return ((paintParts & paintPart) != 0);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Plain mode refreshes Value from the XML before each paint, so outside changes show
            // up.
            if (!bDraw)
            {
                Value = GetValue();

                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            }
            else
            {
                if (DataGridView == null)
                {
                    return;
                }
                // The base paints the background, borders, selection and error icon but not the
                // text, which the spinner image replaces.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~(DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ContentBackground));

                // Determine whether the cell is the big edited cell
                Point currentCell = DataGridView.CurrentCellAddress;
                // The cell being edited already shows the live editing control, so no image is
                // drawn over it.
                bool cellEdited = (currentCell.X == ColumnIndex && currentCell.Y == rowIndex &&
                                   DataGridView.EditingControl != null);

                if (!cellEdited)
                {
                    if (PartPainted(paintParts, DataGridViewPaintParts.ContentForeground))
                    {
                        // Calculate the area in the cell that needs to be painted
                        Rectangle borderWidths = BorderWidths(advancedBorderStyle);
                        // Removes the borders: cellBounds (0,0,100,22) with 1-pixel borders gives
                        // an area at (1,1) that is 99 wide and 21 high.
                        Rectangle valBounds = cellBounds;
                        valBounds.Offset(borderWidths.X, borderWidths.Y);
                        valBounds.Width -= borderWidths.Right;
                        valBounds.Height -= borderWidths.Bottom;

                        // Also factor in the padding area       
                        if (cellStyle.Padding != Padding.Empty)
                        {
                            // In right-to-left layout the leading edge is the right one, so right
                            // padding is used for the offset.
                            if (DataGridView.RightToLeft == RightToLeft.Yes)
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

                        // Align the editing control
                        valBounds = GetAdjustedEditingControlBounds(valBounds, cellStyle);

                        bool selected = ((cellState & DataGridViewElementStates.Selected) != 0);

                        // The bitmap only grows, so it always fits the largest cell drawn so far
                        // on this thread.
                        if (sm_RenderingBitmap.Width < valBounds.Width ||
                            sm_RenderingBitmap.Height < valBounds.Height)
                        {
                            // Update the bitmap size
                            sm_RenderingBitmap.Dispose();
                            // Max(1, …) avoids a zero or negative size, which Bitmap does not
                            // accept.
                            sm_RenderingBitmap = new Bitmap(Math.Max(1, valBounds.Width), Math.Max(1, valBounds.Height));
                        }
                        
                        // Update the NumericUpDown rendering control 
                        if (m_PaintingNumericUpDown.Parent != DataGridView)
                        {
                            // Parented to the grid but placed above its top edge at -(Height +
                            // 100), so it can be drawn from without being seen.
                            m_PaintingNumericUpDown.Parent = DataGridView;
                        }
                        m_PaintingNumericUpDown.DecimalPlaces = 8;
                        m_PaintingNumericUpDown.Width = valBounds.Width;
                        m_PaintingNumericUpDown.RightToLeft = DataGridView.RightToLeft;                        
                        m_PaintingNumericUpDown.Location = new Point(0, -m_PaintingNumericUpDown.Height - 100);

                        // Set media widget min/max
                        if (m_Field.Min != m_Field.Max)
                        {
                            m_PaintingNumericUpDown.Maximum = (decimal)m_Field.Max;
                            m_PaintingNumericUpDown.Minimum = (decimal)m_Field.Min;
                        }
                        else
                        {
                            m_PaintingNumericUpDown.Maximum = decimal.MaxValue;
                            m_PaintingNumericUpDown.Minimum = decimal.MinValue;
                        }

                        // The value text is parsed with the current culture's number format.
                        m_PaintingNumericUpDown.Value = decimal.Parse(GetValue());
                        
                        // Read-only objects get a disabled-looking spinner.
                        m_PaintingNumericUpDown.Enabled = !m_Object.IsReadOnly;
                        
                        Color backBrush;

                        if (PartPainted(paintParts, DataGridViewPaintParts.SelectionBackground) && selected)
                            backBrush = cellStyle.SelectionBackColor;
                        else
                            backBrush = cellStyle.BackColor;
                        
                        if (PartPainted(paintParts, DataGridViewPaintParts.Background))
                        {
                            m_PaintingNumericUpDown.BackColor = Color.White;
                        }

                        // Draw the NumericUpDown in the cell
                        Rectangle srcRectangle = new Rectangle(0, 0, valBounds.Width, valBounds.Height);
                        // Draws the spinner into the bitmap's top-left area, then copies that area
                        // into the cell; an empty area is skipped.
                        if (srcRectangle.Width > 0 && srcRectangle.Height > 0)
                        {
                            m_PaintingNumericUpDown.DrawToBitmap(sm_RenderingBitmap, srcRectangle);
                            graphics.DrawImage(sm_RenderingBitmap, new Rectangle(valBounds.Location, valBounds.Size), srcRectangle, GraphicsUnit.Pixel);
                        }
                    }

                    // Paints the error icon again on top of the copied spinner image.
                    if (PartPainted(paintParts, DataGridViewPaintParts.ErrorIcon))
                    {
                        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText,
                                   cellStyle, advancedBorderStyle, DataGridViewPaintParts.ErrorIcon);
                    }
                }
            }
        }

        /// <summary>
        /// For example, MiddleRight maps to Right, TopCenter to Center, and any Left alignment to
        /// Left.
        /// </summary>
        internal static HorizontalAlignment TranslateAlignment(DataGridViewContentAlignment align)
        {
            if ((align & anyRight) != 0)
            {
                return HorizontalAlignment.Right;
            }
            else if ((align & anyCenter) != 0)
            {
                return HorizontalAlignment.Center;
            }
            return HorizontalAlignment.Left;
        }

        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            // Uses the same adjustment as Paint, so the live editor sits exactly where the spinner
            // image was drawn.
            Rectangle editingControlBounds = PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            editingControlBounds = GetAdjustedEditingControlBounds(editingControlBounds, cellStyle);
            DataGridView.EditingControl.Location = new Point(editingControlBounds.X, editingControlBounds.Y);
            DataGridView.EditingControl.Size = new Size(editingControlBounds.Width, editingControlBounds.Height);
        }

        private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
        {
            // Insets one pixel on the left and takes two off the width, never going below zero.
            editingControlBounds.X += 1;
            editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

            int preferredHeight = m_PaintingNumericUpDown.Height;
            // Aligns vertically only when the cell is taller than the spinner: with height 30 and
            // preferred height 20, Middle moves Y down by 5, Bottom by 10, and Top leaves it
            // alone.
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
            // The editor's selection is written before the base detaches the control, and Value is
            // read afterwards so it reflects the written XML.
            m_Editor.UpdateNode();
            
            base.DetachEditingControl();
            
            Value = GetValue();
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the references to the object, the XML nodes, the editor and the field.
            m_Object = null;
            m_ParentNode = null;
            m_FieldNode = null;
            m_Editor = null;
            m_Field = null;
            // The hidden control painted from is parented to the grid, which would keep it.
            if (disposing && m_PaintingNumericUpDown != null)
            {
                m_PaintingNumericUpDown.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
