/*
 * A DataGridView cell and its combo-box editing control let a user show and edit one template
 * field on a typed object, where the object may override the template's value through an aliased
 * XML element. The cell resolves its text from the template's field node. It reads that node's
 * ExposeAs alias, looks for an element with that alias under the object's parent node, and falls
 * back to the template text and then the field default. When drawing is on, the cell paints an
 * off-screen combo box into a per-thread bitmap. Editing goes through TemplateCategoryRefEditor,
 * which the cell initializes with the same state; on detach the editor writes its text into the
 * XML and the cell re-reads its value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;


namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Grid cell that stores its value as a string and delegates editing to
    /// TemplateCategoryRefEditor, which the grid creates because EditType returns that type.
    /// </summary>
    public class ctrlTemplateCategoryRefCell : DataGridViewTextBoxCell, ITemplateFieldCell
    {
        /// <summary>
        /// One bitmap per thread, shared by every cell of this type on that thread; Paint replaces
        /// it whenever the target area outgrows it.
        /// </summary>
        [ThreadStatic] static Bitmap sm_RenderingBitmap;
        /// <summary>
        /// When false, Paint falls back entirely to ordinary text-box painting and the hidden combo
        /// box is never used.
        /// </summary>
        bool bDraw;
        /// <summary>
        /// Name of the object's element that overrides the template field, taken from the template
        /// node's ExposeAs attribute; empty means no override has been exposed yet.
        /// </summary>
        string m_Alias;
        ComboBox m_ComboBox;
        TemplateCategoryRefEditor m_Editor;
        IFieldDefinition m_Field;
        /// <summary>
        /// The object's own override element, or null when the value is inherited from the template
        /// or the field default.
        /// </summary>
        XmlNode m_FieldNode;
        ContextMenuStrip m_Menu;
        ITypedObjectInstance m_Object;
        XmlNode m_ParentNode;
        ITemplate m_Template;
        XmlNode m_TemplateFieldNode;
        ITypedObjectInstance m_TemplateObject;
        XmlNode m_TemplateParentNode;

        public override Type EditType
        {
            get { return typeof(TemplateCategoryRefEditor); }
        }

        public override Type ValueType
        {
            get { return typeof(string); }
        }

        public override object DefaultNewRowValue
        {
            get { return ""; }
        }

        #region ITemplateFieldCell Members

        public bool OverridesTemplate
        {
            get
            {
                // An override whose text equals the template's text does not count as overriding.
                return m_FieldNode != null && m_FieldNode.InnerText != m_TemplateFieldNode.InnerText;
            }
        }

        public bool IsDefaultValue
        {
            // True in three cases: neither node exists; there is no override and the template text
            // equals the default; or the override text equals the default. For example, with
            // default "A", template text "B" and no override, the result is false.
            get { return (m_FieldNode == null && m_TemplateFieldNode == null || m_FieldNode == null && m_TemplateFieldNode.InnerText == m_Field.DefaultValue || m_FieldNode != null && m_FieldNode.InnerText == m_Field.DefaultValue); }
        }


        public TemplateCellType Type
        {
            get { return TemplateCellType.CATEGORYREF; }
        }

        /// <summary>
        /// Stores the context and computes Value immediately; the context menu is built only once
        /// per cell instance, so calling Init again does not attach the Opening handler twice.
        /// </summary>
        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject,
                         XmlNode parent, XmlNode templateParent, IFieldDefinition field, bool draw)
        {
            m_ComboBox = new ComboBox();
            if (sm_RenderingBitmap == null)
            {
                sm_RenderingBitmap = new Bitmap(200, 30);
            }
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parent;
            m_TemplateParentNode = templateParent;
            m_Field = field;
            m_FieldNode = null;
            m_Alias = string.Empty;
            bDraw = draw;
            // GetValue fills m_TemplateFieldNode and m_FieldNode as a side effect, so it must run
            // after every field above has been assigned.
            Value = GetValue();

            if (m_Menu == null)
            {
                m_Menu = new ContextMenuStrip();

                m_Menu.Items.Add(new ToolStripMenuItem("Reset", null, On_Reset));

                ContextMenuStrip = m_Menu;
                ContextMenuStrip.Opening += ContextMenuStrip_Opening;
                ContextMenuStrip = m_Menu;

            }

        }

        /// <summary>
        /// Deletes the object's override element from the object's Node, marks the object dirty,
        /// re-reads the value and raises CellValueChanged so the grid picks up the new text.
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


        /// <summary>
        /// Cancelling the menu when there is no override means Reset is only offered when there is
        /// an element to remove.
        /// </summary>
        void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (m_FieldNode == null)
            {
                e.Cancel = true;
            }
        }


        #endregion ITemplateFieldCell Members

        /// <summary>
        /// Precedence is override text, then template text, then field default. For example, a
        /// template node with ExposeAs="cat1" and an element cat1 under m_ParentNode yields cat1's
        /// text.
        /// </summary>
        private string GetValue()
        {
            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(m_Field.Name, m_TemplateParentNode);
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }

            // Without an alias, the object cannot have its own element for this field, so
            // m_FieldNode is left as it was.
            if (m_Alias != string.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);
            }

            if (m_FieldNode != null)
            {
                return m_FieldNode.InnerText;
            }
            else if (m_TemplateFieldNode != null)
            {
                return m_TemplateFieldNode.InnerText;
            }
            else
            {
                return m_Field.DefaultValue;
            }
        }



        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
                                                      DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The grid creates the editing control from EditType, so the cast is expected to yield
            // a TemplateCategoryRefEditor.
            m_Editor = DataGridView.EditingControl as TemplateCategoryRefEditor;
            m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
        }

        #region ## DataGridViewCell Methods ##
        /// <summary>
        /// True when the requested part is among the parts the grid asked to paint.
        /// </summary>
        static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
        {
            return ((paintParts & paintPart) != 0);
        }


        protected override void Paint(Graphics graphics,
            Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value,
            object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            if (!bDraw)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                    value, formattedValue, errorText, cellStyle,
                    advancedBorderStyle, paintParts);
            }
            else
            {
                // Nothing is painted while the cell is not attached to a grid.
                if (DataGridView == null)
                {
                    return;
                }

                // The DataGridViewCell class paints the cell using visual styles.
                // We do this here to ensure the cell is draw in the correct styles and that
                // all the cells are draw using visual styles.
                base.Paint(graphics, clipBounds, cellBounds, rowIndex,
                    cellState, value, formattedValue, errorText,
                    cellStyle, advancedBorderStyle, (paintParts & ~(DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon)));

                Point currentCell = DataGridView.CurrentCellAddress;
                bool cellCurrent = currentCell.X == ColumnIndex && currentCell.Y == rowIndex;
                // While this cell is being edited, the real editor sits over it, so the combo
                // image and error icon are skipped.
                bool cellEdited = cellCurrent && DataGridView.EditingControl != null;

                if (!cellEdited)
                {
                    if (PartPainted(paintParts, DataGridViewPaintParts.ContentForeground))
                    {
                        // Shrinks the cell rectangle by its borders so the image is drawn inside
                        // them.
                        Rectangle borderWidths = BorderWidths(advancedBorderStyle);
                        Rectangle imageBounds = cellBounds;
                        imageBounds.Offset(borderWidths.X, borderWidths.Y);
                        imageBounds.Width -= borderWidths.Right;
                        imageBounds.Height -= borderWidths.Bottom;
                        if (cellStyle.Padding != Padding.Empty)
                        {
                            // In right-to-left layout the right padding is the leading edge, so it
                            // supplies the horizontal offset.
                            if (DataGridView.RightToLeft == RightToLeft.Yes)
                            {
                                imageBounds.Offset(cellStyle.Padding.Right, cellStyle.Padding.Top);
                            }
                            else
                            {
                                imageBounds.Offset(cellStyle.Padding.Left, cellStyle.Padding.Top);
                            }
                            imageBounds.Width -= cellStyle.Padding.Horizontal;
                            imageBounds.Height -= cellStyle.Padding.Vertical;
                        }

                        // Applies the same adjustment used to place the real editor, so the
                        // painted image lines up with where the editor later appears.
                        imageBounds = GetAdjustedEditingControlBounds(imageBounds, cellStyle);

                        bool cellSelected = (cellState & DataGridViewElementStates.Selected) != 0;
                        // Only grows the bitmap when it is too small in either dimension, and
                        // Math.Max(1, …) keeps both sizes positive. For example, a 250x22 area
                        // against a 200x30 bitmap yields a new 250x22 bitmap, whose height is
                        // smaller than before.
                        if (sm_RenderingBitmap.Width < imageBounds.Width || sm_RenderingBitmap.Height < imageBounds.Height)
                        {
                            sm_RenderingBitmap.Dispose();
                            sm_RenderingBitmap = new Bitmap(Math.Max(1, imageBounds.Width), Math.Max(1, imageBounds.Height));
                        }
                        if (m_ComboBox.Parent != DataGridView)
                        {
                            m_ComboBox.Parent = DataGridView;
                        }
                        m_ComboBox.Width = imageBounds.Width;
                        m_ComboBox.RightToLeft = DataGridView.RightToLeft;
                        m_ComboBox.Location = new Point(0, -m_ComboBox.Height - 100);
                        // The text is re-read on every paint, so the image reflects the current
                        // XML even when Value is stale.
                        m_ComboBox.Text = GetValue();
                        // The combo box looks disabled when either the object or the template
                        // object is read-only.
                        m_ComboBox.Enabled = !m_Object.IsReadOnly && !m_TemplateObject.IsReadOnly;

                        Color backgroundColor;
                        if (PartPainted(paintParts, DataGridViewPaintParts.SelectionBackground) && cellSelected)
                        {
                            backgroundColor = cellStyle.SelectionBackColor;
                        }
                        else
                        {
                            backgroundColor = cellStyle.BackColor;
                        }

                        // Regardless of the selection colours computed above, the combo box
                        // background is set to white.
                        if (PartPainted(paintParts, DataGridViewPaintParts.Background))
                        {
                            //force to always paint a white background
                            m_ComboBox.BackColor = Color.White;
                        }
                        // The combo box is rendered at the bitmap's origin, and only that region
                        // is copied into the cell.
                        Rectangle bounds = new Rectangle(0, 0, imageBounds.Width, imageBounds.Height);
                        if (bounds.Width > 0 && bounds.Height > 0)
                        {
                            m_ComboBox.DrawToBitmap(sm_RenderingBitmap, bounds);
                            graphics.DrawImage(sm_RenderingBitmap, new Rectangle(imageBounds.Location, imageBounds.Size), bounds, GraphicsUnit.Pixel);
                        }
                    }

                    // The error icon was left out of the first base.Paint call, so it is drawn
                    // here afterwards, on top of the combo image.
                    if (PartPainted(paintParts, DataGridViewPaintParts.ErrorIcon))
                    {
                        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value,
                            formattedValue, errorText, cellStyle,
                            advancedBorderStyle, DataGridViewPaintParts.ErrorIcon);
                    }
                }
            }
        }

        /// <summary>
        /// Places the editor inside the panel the grid reserves for it, using the same adjustment
        /// as Paint so the editor matches the painted image.
        /// </summary>
        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds,
                                                    Rectangle cellClip,
                                                    DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded,
                                                    bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn,
                                                    bool isFirstDisplayedRow)
        {
            Rectangle location = PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded,
                singleHorizontalBorderAdded,
                isFirstDisplayedColumn, isFirstDisplayedRow);
            location = GetAdjustedEditingControlBounds(location, cellStyle);
            DataGridView.EditingControl.Location = new Point(location.X, location.Y);
            DataGridView.EditingControl.Size = new Size(location.Width, location.Height);
        }

        /// <summary>
        /// Insets one pixel on the left and two in total width, never below zero, then aligns the
        /// combo box vertically when it is shorter than the area. For example, X=10, W=100, H=30
        /// with a combo height of 21 and MiddleLeft becomes X=11, W=98 and Y+4 (9/2 rounds down).
        /// Top alignments, and areas no taller than the combo box, keep their Y.
        /// </summary>
        Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
        {
            // Add a 1 pixel padding on the left of the control
            // Placing the editing control on the right of the cell causes the control to get half an extra
            // pixel of padding.
            editingControlBounds.X += 1;
            editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

            // Adjust the vertical location of the editing control depending on its height.
            // Prevents the editing control from being mispositioned when the cell style has a big font.
            int controlHeight = m_ComboBox.Height;
            if (controlHeight < editingControlBounds.Height)
            {
                switch (cellStyle.Alignment)
                {
                    case DataGridViewContentAlignment.MiddleLeft:
                    case DataGridViewContentAlignment.MiddleCenter:
                    case DataGridViewContentAlignment.MiddleRight:
                        editingControlBounds.Y += (editingControlBounds.Height - controlHeight) / 2;
                        break;
                    case DataGridViewContentAlignment.BottomLeft:
                    case DataGridViewContentAlignment.BottomCenter:
                    case DataGridViewContentAlignment.BottomRight:
                        editingControlBounds.Y += (editingControlBounds.Height - controlHeight);
                        break;
                }
            }
            return editingControlBounds;
        }

        #endregion ## DataGridViewCell Methods ##

        #region ## IDataGridViewEditingControl Members ##
        /// <summary>
        /// Commits the editor's text to the XML while the editor is still attached, then re-reads
        /// Value so the cell shows what was written.
        /// </summary>
        public override void DetachEditingControl()
        {
            m_Editor.UpdateNode();
            base.DetachEditingControl();
            Value = GetValue();
        }
        #endregion ## IDataGridViewEditingControl Members ##


        #region ## IDisposable Members ##
        /// <summary>
        /// Clears the references to the object, nodes and field; the template references are left
        /// in place.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_Object = null;
            m_ParentNode = null;
            m_FieldNode = null;
            m_Field = null;
            m_Editor = null;
            // The hidden combo box painted from is parented to the grid, which would keep it.
            if (disposing && m_ComboBox != null)
            {
                m_ComboBox.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion ## IDisposable Members ##
    }

    /// <summary>
    /// Combo box used as the cell's editing control; its items are the keys of the CATEGORIES/BASE
    /// lookup table, and UpdateNode writes its text into the object's XML.
    /// </summary>
    [DesignerCategory("code")]
    class TemplateCategoryRefEditor : ComboBox,
        IDataGridViewEditingControl
    {
        string m_Alias;
        IFieldDefinition m_Field;
        XmlNode m_FieldNode;
        ITypedObjectInstance m_Object;
        XmlNode m_ParentNode;
        ITemplate m_Template;
        XmlNode m_TemplateFieldNode;
        ITypedObjectInstance m_TemplateObject;
        XmlNode m_TemplateParentNode;

        #region IDataGridViewEditingControl Members

        /// <summary>
        /// The setter ignores values from the grid; the text is set only by Init and the user.
        /// </summary>
        public object EditingControlFormattedValue
        {
            get { return Text; }
            set { }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
        }

        int m_RowIndex;
        public int EditingControlRowIndex
        {
            get { return m_RowIndex; }
            set { m_RowIndex = value; }
        }

        /// <summary>
        /// Returning true for every key makes the combo box handle keys such as arrows itself
        /// instead of letting the grid move the current cell.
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
            get { return false; }
        }

        DataGridView m_DataGridView;
        public DataGridView EditingControlDataGridView
        {
            get { return m_DataGridView; }
            set { m_DataGridView=value; }
        }

        bool m_ValueChanged;
        public bool EditingControlValueChanged
        {
            get { return m_ValueChanged; }
            set { m_ValueChanged=value; }
        }

        public Cursor EditingPanelCursor
        {
            get { return base.Cursor; }
        }

        #endregion IDataGridViewEditingControl Members

        /// <summary>
        /// Resolves the alias and nodes the same way the cell's GetValue does, loads the item list,
        /// and sets the text to the override, template or default value in that order.
        /// </summary>
        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject,
                         XmlNode parentNode, XmlNode templateParentNode, IFieldDefinition field)
        {
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parentNode;
            m_TemplateParentNode = templateParentNode;
            m_Field = field;
            m_Alias = string.Empty;
            m_FieldNode = null;

            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(field.Name, m_TemplateParentNode);
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }

            if (m_Alias != string.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);
            }

            // Clearing first means reinitializing the same control does not accumulate duplicate
            // items, and Sorted keeps them in alphabetical order.
            Sorted = true;
            Items.Clear();

            var lookup = new Rave.Types.Infrastructure.Structs.ObjectLookupId("CATEGORIES", "BASE");
            foreach (var category in RaveInstance.ObjectLookupTables[lookup])
            {
                Items.Add(category.Key);
            }

            if (m_FieldNode != null)
            {
                Text = m_FieldNode.InnerText;
            }
            else if (m_TemplateFieldNode != null)
            {
                Text = m_TemplateFieldNode.InnerText;
            }
            else
            {
                Text = m_Field.DefaultValue;
            }
        }

        /// <summary>
        /// When no override exists, this creates one. It chooses an alias unused among the
        /// template's exposed names, creates the template field element with the default text if it
        /// is absent, sets ExposeAs on it, and appends the aliased element under the object's
        /// parent node.
        /// </summary>
        public void UpdateNode()
        {
            if (m_FieldNode == null)
            {
                if (m_Alias == string.Empty)
                {
                    var aliases = m_Template.GetExposedFieldNames();
                    var alias = m_Field.Name.ToLower();

                    // For example, a field named "Category" with "category" and "category1"
                    // already exposed tries "category", then "category1", then settles on
                    // "category2".
                    int n = 1;
                    while (aliases.Contains(alias))
                    {
                        alias = m_Field.Name.ToLower() + n;
                        ++n;
                    }
                    m_Alias = alias;
                }

                if (m_TemplateFieldNode == null)
                {
                    m_TemplateFieldNode = m_TemplateParentNode.OwnerDocument.CreateElement(m_Field.Name);
                    m_TemplateParentNode.AppendChild(m_TemplateFieldNode);
                    m_TemplateFieldNode.InnerText = m_Field.DefaultValue;
                }
                ((XmlElement) m_TemplateFieldNode).SetAttribute("ExposeAs", m_Alias);
                m_FieldNode = m_ParentNode.OwnerDocument.CreateElement(m_Alias);
                m_ParentNode.AppendChild(m_FieldNode);
            }

            // A selected list item takes precedence; otherwise the typed text is stored as is,
            // even if it is empty or not in the list.
            if (SelectedItem != null && Text != "")
            {
                m_FieldNode.InnerText = SelectedItem.ToString();
            }
            else
            {
                m_FieldNode.InnerText = Text;
            }

            // Both objects are marked dirty on every call, since the template's XML may have
            // gained an element or an ExposeAs attribute.
            m_Object.MarkAsDirty();
            m_TemplateObject.MarkAsDirty();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter commits to the XML immediately, and returning true keeps the grid from also
            // handling the key.
            if (keyData == Keys.Return)
            {
                UpdateNode();
                return true;
            }
            // Ctrl+C copies the combo box text only when it is non-empty; otherwise the key goes
            // to the normal handling.
            if (keyData == (Keys.C | Keys.Control) && !string.IsNullOrEmpty(Text))
            {
                Clipboard.SetText(Text);
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
