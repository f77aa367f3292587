/*
 * Implements a DataGridView text cell that shows one enum-typed field of an object's XML by its
 * display name and edits it through EnumEditor. Init finds the enum definition in the object
 * type's definitions by the field's enum name, then sets Value from GetValue. GetValue maps the
 * stored value, or the default, to an enum entry's display name and description tooltip. On a
 * writable object it replaces an unknown stored value with the default. Paint either paints plain
 * text or, when m_bDraw is true, draws a hidden combo box into a per-thread bitmap so the cell
 * looks like a combo box when not editing. InitializeEditingControl binds the editor, and
 * DetachEditingControl writes the value back and rereads it.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel.Design;
using System.Windows.Markup;

using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Linq.Expressions;
using ObjectLib = Rave.Types.Infrastructure.Interfaces.Objects;

using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;
using Rave.Utils;

namespace Rave.PropertiesEditor.CustomNodes
{
    [DesignerCategory("code")]
    public class ctrlEnumCell : DataGridViewTextBoxCell, IFieldCell
    {
        /// <summary>
        /// Chooses the combo-box painting branch in Paint; Init sets it to false.
        /// </summary>
        private bool m_bDraw;
        private string m_alias;
        /// <summary>
        /// ThreadStatic gives each UI thread its own bitmap shared by all enum cells on it. Because
        /// a field initializer would run only once, Init creates it lazily on the first null.
        /// </summary>
        [ThreadStatic]
        private static Bitmap ms_renderingBitmap;
        /// <summary>
        /// Each cell's own combo box, used only as a drawing source: Paint parks it above the
        /// visible area and copies its image.
        /// </summary>
        private ComboBox m_comboBox;
        private EnumEditor m_editor;
        private IEnumDefinition m_enumDef;
        private IFieldDefinitionInstance m_fieldInstance;
        private XmlNode m_fieldNode;

        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;

        public override Type EditType
        {
            get
            {
                return typeof(EnumEditor);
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
                return string.Empty;
            }
        }

        #region IFieldCell Members
        public bool IsDefaultValue
        {
            get
            {
                // Uses the cached node from Init or GetValue, so it is true when no element has
                // been found yet or the text equals the default exactly.
                return (m_fieldNode == null || m_fieldInstance.DefaultValue == m_fieldNode.InnerText);
            }
        }

        public CellType Type
        {
            get { return CellType.ENUM; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            m_bDraw = false;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;

            ISimpleFieldDefinitionInstance simpleFieldDef = fieldInstance.AsSimpleField();

            // Stays null when the type has no enum of that name; GetValue then returns the raw
            // default text.
            m_enumDef = Rave.Instance.RaveInstance.AllTypeDefinitions[m_objectInstance.Type].FindEnumDefinition(simpleFieldDef.EnumName);

            if (ms_renderingBitmap == null)
            {
                // Starts at 200×30; Paint replaces it with a larger one when a cell's content area
                // does not fit.
                ms_renderingBitmap = new Bitmap(200, 30);
            }

            m_comboBox = new ComboBox();
            // Looked up by the field name here, while GetValue and Paint look it up by alias when
            // this stays null.
            m_fieldNode = PropertyEditorUtil.FindXmlNode(fieldInstance.Name, parent);

            Value = GetValue();
        }

        #endregion

        /// <summary>
        /// For example, with default "A" and stored text "OLD" that matches no entry on a writable
        /// object, an info message is logged, the element is rewritten to "A", the object is marked
        /// dirty and the entry for "A" supplies the display name.
        /// </summary>
        public string GetValue()
        {
            if (m_enumDef != null)
            {
                if (null == m_fieldNode)
                {
                    m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                }

                string enumValue = m_fieldNode != null ? m_fieldNode.InnerText : m_fieldInstance.DefaultValue;
                var enumEntry = m_enumDef.FindEnumFromValue(enumValue);
                if (enumEntry == null)
                {
                    // Object may be already merged or readonly, so skip missed fields
                    if (!m_objectInstance.IsReadOnly && m_fieldNode != null)
                    {
                        ErrorManager.HandleInfo(string.Format("Unknown enum value: \"{0}\", will be replaced with default value: \"{1}\"", enumValue, m_fieldInstance.DefaultValue), false);

                        // The repair is written to the XML, so it persists and later calls find a
                        // valid value.
                        m_fieldNode.InnerText = m_fieldInstance.DefaultValue;
                        m_objectInstance.MarkAsDirty();
                        enumEntry = m_enumDef.FindEnumFromValue(m_fieldInstance.DefaultValue);
                    }
                }

                if (enumEntry != null)
                {
                    // Sets the cell tooltip as a side effect, so every GetValue call, including
                    // the ones made while painting, refreshes it.
                    this.ToolTipText = enumEntry.Description;
                    return enumEntry.DisplayName;
                }
            }

            // Reached when there is no enum definition or no entry matches, even after the repair;
            // the raw default text is shown.
            return m_fieldInstance.DefaultValue;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // EditType makes the grid create an EnumEditor, which receives the same binding as
            // this cell.
            m_editor = DataGridView.EditingControl as EnumEditor;
            m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }

        /// <summary>
        /// Determines whether the specified paint part should be painted.
        /// </summary>
        /// <param name="paintParts">A combination of <see cref="System.Windows.Forms.DataGridViewPaintParts"/> values specifying the parts of the cell that need to be painted.</param>
        /// <param name="paintPart"> The specific paint part to check whether or not it should be painted.</param>
        private static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
        {
            // True when any bit of paintPart is set in paintParts.
            return ((paintParts & paintPart) != 0);
        }
        
        protected override void Paint(Graphics graphics, 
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
            if (false == m_bDraw)
            {
                // Plain text painting of the formatted value, with no combo-box image.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
                    formattedValue, errorText, cellStyle,
                    advancedBorderStyle, paintParts);
            }
            else
            {
                if (DataGridView == null)
                {
                    return;
                }

                // Paint everything except content foreground and error icon
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
                    formattedValue, errorText, cellStyle,
                    advancedBorderStyle, paintParts & ~(DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon));

                Point currentCell = DataGridView.CurrentCellAddress;
                // The cell being edited already shows the real EnumEditor, so the combo image and
                // error icon are skipped for it.
                bool cellCurrent = (currentCell.X == ColumnIndex && currentCell.Y == rowIndex && DataGridView.EditingControl != null);

                if (false == cellCurrent)
                {
                    if (PartPainted(paintParts, DataGridViewPaintParts.ContentForeground))
                    {
                        // Removes the borders from the cell rectangle: for a 100×22 cell with
                        // Right=1 and Bottom=1 border widths, the content area is 99×21.
                        Rectangle borderWidths = BorderWidths(advancedBorderStyle);
                        Rectangle contentBounds = cellBounds;
                        contentBounds.Offset(borderWidths.X, borderWidths.Y);
                        contentBounds.Width -= borderWidths.Right;
                        contentBounds.Height -= borderWidths.Bottom;

                        if (cellStyle.Padding != Padding.Empty)
                        {
                            // In right-to-left layout the right padding supplies the horizontal
                            // offset.
                            if (DataGridView.RightToLeft == RightToLeft.Yes)
                            {
                                contentBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                            }
                            else
                            {
                                contentBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                            }
                            contentBounds.Width = (contentBounds.Width - cellStyle.Padding.Horizontal);
                            contentBounds.Height = (contentBounds.Height - cellStyle.Padding.Vertical);
                        }

                        // Aligns against m_comboBox.Height, so the image sits where the real
                        // editor would.
                        contentBounds = GetAdjustedEditingControlBounds(contentBounds, cellStyle);

                        bool cellSelected = ((cellState & DataGridViewElementStates.Selected) != 0);
                        // The bitmap only grows. Math.Max keeps both sides at least 1, because a
                        // zero-sized Bitmap cannot be created.
                        if (ms_renderingBitmap.Width < contentBounds.Width || ms_renderingBitmap.Height < contentBounds.Height)
                        {
                            ms_renderingBitmap.Dispose();
                            ms_renderingBitmap = new Bitmap(Math.Max(1, contentBounds.Width), Math.Max(1, contentBounds.Height));
                        }

                        // Reparented only when needed; the combo then stays a child of the grid,
                        // which is why Dispose disposes it.
                        if (m_comboBox.Parent != DataGridView)
                        {
                            m_comboBox.Parent = DataGridView;
                        }

                        m_comboBox.Width = contentBounds.Width;
                        m_comboBox.RightToLeft = DataGridView.RightToLeft;
                        // Parked above the top edge by its own height plus 100 pixels, so it is
                        // never seen inside the grid.
                        m_comboBox.Location = new Point(0, -m_comboBox.Height - 100);
                        
                        if (m_fieldNode == null)
                        {
                            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                        }

                        // GetValue can rewrite an unknown value in the XML and mark the object
                        // dirty, even from this paint path.
                        m_comboBox.Text = GetValue();
                        // Read-only objects get a disabled-looking image.
                        m_comboBox.Enabled = !m_objectInstance.IsReadOnly;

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
                            m_comboBox.BackColor = Color.White;
                        }

                        // The combo draws at the bitmap's top-left corner, and that region is
                        // copied into the content bounds.
                        Rectangle srcRect = new Rectangle(0, 0, contentBounds.Width, contentBounds.Height);

                        // Skipped when padding or borders leave no positive size.
                        if (srcRect.Width > 0 && srcRect.Height > 0)
                        {
                            m_comboBox.DrawToBitmap(ms_renderingBitmap, srcRect);
                            graphics.DrawImage(ms_renderingBitmap, new Rectangle(contentBounds.Location, contentBounds.Size), srcRect, GraphicsUnit.Pixel);
                        }
                    }

                    // Paint the error icon if needed.
                    if (PartPainted(paintParts, DataGridViewPaintParts.ErrorIcon))
                    {
                        // Painted separately after the image, because the first base.Paint left
                        // out the error icon.
                        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, DataGridViewPaintParts.ErrorIcon);
                    }
                }
            }
        }

        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            // Same placement as the check-box cell; only the height used for alignment differs.
            Rectangle positionEditingControlBounds = this.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            positionEditingControlBounds = GetAdjustedEditingControlBounds(positionEditingControlBounds, cellStyle);
            DataGridView.EditingControl.Location = new Point(positionEditingControlBounds.X, positionEditingControlBounds.Y);
            DataGridView.EditingControl.Size = new Size(positionEditingControlBounds.Width, positionEditingControlBounds.Height);
        }

        private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
        {
            editingControlBounds.X += 1;
            editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);
            // Aligns against the combo box height instead of the cell height, so the editor
            // matches the painted image.
            int height = m_comboBox.Height;
            if (height < editingControlBounds.Height)
            {
                switch (cellStyle.Alignment)
                {
                    case DataGridViewContentAlignment.MiddleLeft:
                    case DataGridViewContentAlignment.MiddleCenter:
                    case DataGridViewContentAlignment.MiddleRight:
                        editingControlBounds.Y += (editingControlBounds.Height - height) / 2;
                        break;
                    case DataGridViewContentAlignment.BottomLeft:
                    case DataGridViewContentAlignment.BottomCenter:
                    case DataGridViewContentAlignment.BottomRight:
                        editingControlBounds.Y += editingControlBounds.Height - height;
                        break;
                }
            }
            return editingControlBounds;
        }

        public override void DetachEditingControl()
        {
            // The editor stores its choice before the base detaches it, and the cell then rereads
            // the display name.
            m_editor.UpdateNode();

            base.DetachEditingControl();

            Value = GetValue();
        }

        protected override void Dispose( bool disposing )
        {	
	        // Drops the references to the object, the XML and the editor so the disposed cell does
	        // not hold them.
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
	
	        base.Dispose( disposing );
        }
    }
}
