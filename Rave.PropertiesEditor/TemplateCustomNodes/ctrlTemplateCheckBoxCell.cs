/*
 * Shows a yes/no or tristate field of an object that inherits from a template as a check box grid
 * cell, backed by XML nodes. Init stores the object, template and their parent nodes, then
 * GetValue works out the state: the template's node named after the field may carry an ExposeAs
 * alias, the object's node under that alias wins, then the template node's text, then the field
 * default. GetValue runs again on every paint and after each edit, so the cell follows XML changes
 * made elsewhere. Edits go through TemplateCheckBoxEditor, which InitializeEditingControl binds to
 * the same data and DetachEditingControl asks to write back before the value is reloaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Rave.PropertiesEditor.CustomNodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Check box cell for a field from a template. "yes" means checked and any other text means
    /// unchecked. Tristate fields can also be indeterminate.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTemplateCheckBoxCell : DataGridViewCheckBoxCell, ITemplateFieldCell
    {
        /// <summary>
        /// Alias read from the template node's ExposeAs attribute, or empty when the template does
        /// not expose the field.
        /// </summary>
        string m_Alias;
        TemplateCheckBoxEditor m_Editor;
        IFieldDefinition m_Field;
        /// <summary>
        /// The object's own node found under the alias, or null when there is no alias or the
        /// object holds no value of its own.
        /// </summary>
        XmlNode m_FieldNode;
        ITypedObjectInstance m_Object;
        XmlNode m_ParentNode;
        ITemplate m_Template;
        /// <summary>
        /// The template's node named after the field, looked up under m_TemplateParentNode.
        /// </summary>
        XmlNode m_TemplateFieldNode;
        ITypedObjectInstance m_TemplateObject;
        XmlNode m_TemplateParentNode;

        public override Type EditType
        {
            get { return typeof(TemplateCheckBoxEditor); }
        }

        /// <summary>
        /// Value holds the CheckState that GetValue returns, so a tristate field can also be
        /// Indeterminate.
        /// </summary>
        public override Type ValueType
        {
            get { return typeof(CheckState); }
        }

        public override object DefaultNewRowValue
        {
            get { return false; }
        }

        #region ITemplateFieldCell Members

        public TemplateCellType Type
        {
            get { return TemplateCellType.CHECKBOX; }
        }

        public bool OverridesTemplate
        {
            get
            {
                // Same rule as the category cell: the template node is assumed present whenever an
                // object node exists.
                return m_FieldNode != null && m_FieldNode.InnerText != m_TemplateFieldNode.InnerText;
            }
        }

        /// <summary>
        /// Compares raw text, so "Yes" and "yes" count as different. Example: no object node,
        /// template text "yes", default "yes" gives true; an object node holding "no" then gives
        /// false even though the template is unchanged.
        /// </summary>
        public bool IsDefaultValue
        {
            get { return (m_FieldNode == null && m_TemplateFieldNode == null || m_FieldNode == null && m_TemplateFieldNode.InnerText == m_Field.DefaultValue || m_FieldNode != null && m_FieldNode.InnerText == m_Field.DefaultValue); }
        }

        /// <summary>
        /// Every field must be set before the ThreeState line and GetValue, because both read
        /// m_Field and the parent nodes.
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
            m_FieldNode = null;
            m_Alias = string.Empty;
            // Provisional setting. GetValue below sets ThreeState again from the type name alone.
            ThreeState = m_Field.TypeName == "tristate" &&
                         CheckBoxHelper.GetIndeterminateValue(m_Field.DefaultValue) == CheckState.Indeterminate;
            Value = GetValue();
        }

        #endregion ITemplateFieldCell Members

        /// <summary>
        /// Example: the template node has ExposeAs="loop" and text "yes", and the object has no
        /// "loop" node, so the result is Checked from the template. If the object later gains
        /// "loop" holding "no", the result becomes Unchecked.
        /// </summary>
        private CheckState GetValue()
        {
            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(m_Field.Name, m_TemplateParentNode);
            // The alias is cleared first so a template that stops exposing the field is not looked
            // up under a stale alias.
            m_Alias = string.Empty;
            m_FieldNode = null;
            if (m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null)
            {
                m_Alias = m_TemplateFieldNode.Attributes["ExposeAs"].Value;
            }

            if (m_Alias != string.Empty)
            {
                m_FieldNode = PropertyEditorUtil.FindXmlNode(m_Alias, m_ParentNode);
            }

            // Indeterminate can only come from the field default. Any stored text other than "yes"
            // reads as Unchecked.
            if (m_Field.TypeName == "tristate")
            {
                ThreeState = true;
                // With no object node the template text decides. An empty or unknown text reads as
                // Unchecked, not Indeterminate.
                if (m_FieldNode == null)
                {
                    if (m_TemplateFieldNode == null)
                    {
                        // Only when neither node exists does the field default decide, through the
                        // helper that Init also uses to test for Indeterminate.
                        return CheckBoxHelper.GetIndeterminateValue(m_Field.DefaultValue);
                    }
                    else if (m_TemplateFieldNode.InnerText == "yes")
                    {
                        return CheckState.Checked;
                    }
                    else
                    {
                        return CheckState.Unchecked;
                    }
                }
                else if (m_FieldNode.InnerText == "yes")
                {
                    return CheckState.Checked;
                }
                else
                {
                    return CheckState.Unchecked;
                }
            }
            else
            {
                ThreeState = false;
                // Two-state fields keep the same order of precedence: object node, then template
                // node, then default, and only "yes" counts as Checked.
                if (m_FieldNode == null)
                {
                    if (m_TemplateFieldNode == null)
                    {
                        if (m_Field.DefaultValue == "yes")
                        {
                            return CheckState.Checked;
                        }
                        else
                        {
                            return CheckState.Unchecked;
                        }
                    }
                    else
                    {
                        if (m_TemplateFieldNode.InnerText == "yes")
                        {
                            return CheckState.Checked;
                        }
                        else
                        {
                            return CheckState.Unchecked;
                        }
                    }
                }
                else
                {
                    if (m_FieldNode.InnerText == "yes")
                    {
                        return CheckState.Checked;
                    }
                    else
                    {
                        return CheckState.Unchecked;
                    }
                }
            }
        }

        /// <summary>
        /// The grid builds one editing control from EditType and reuses it, so it is bound again to
        /// this cell's object, template and field on every edit.
        /// </summary>
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
                                                      DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            m_Editor = DataGridView.EditingControl as TemplateCheckBoxEditor;
            m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
        }

        #region ## DataGridViewCell Methods ##

        static bool PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
        {
            return ((paintParts & paintPart) != 0);
        }


        /// <summary>
        /// base.Paint draws the value and formattedValue passed in, so a change picked up by the
        /// GetValue call shows from a later paint on.
        /// </summary>
        protected override void Paint(Graphics graphics,
                                     Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
                                     DataGridViewElementStates cellState, object value,
                                     object formattedValue, string errorText,
                                     DataGridViewCellStyle cellStyle,
                                     DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                     DataGridViewPaintParts paintParts)
        {
            // Re-reads the XML on every paint so resets and edits elsewhere show at once. This
            // assignment does change the cell's Value during painting.
            Value = GetValue();
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                       value, formattedValue, errorText, cellStyle,
                       advancedBorderStyle, paintParts);
        }

        /// <summary>
        /// PositionEditingPanel places the grid's editing panel and returns the bounds for the
        /// control inside it. Those bounds then get the same insets and vertical alignment as the
        /// painted content.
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
        /// Example: bounds at X 10 with width 100 become X 11 with width 98. A width of 1 becomes 0
        /// through Math.Max rather than going negative.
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
            int controlHeight = Size.Height;
            // Size here is the cell's own size, so the vertical shift happens only when the bounds
            // passed in are taller than the cell. Example: a cell 22 high with bounds 20 high
            // gives no shift.
            if (controlHeight < editingControlBounds.Height)
            {
                switch (cellStyle.Alignment)
                {
                    case DataGridViewContentAlignment.MiddleLeft:
                    case DataGridViewContentAlignment.MiddleCenter:
                    case DataGridViewContentAlignment.MiddleRight:
                        // Integer division. Bounds 25 high against a control 20 high move Y down
                        // by 2, which leaves the odd pixel below.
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
        /// m_Editor is set only in InitializeEditingControl, so this relies on the grid having
        /// started an edit on this cell first.
        /// </summary>
        public override void DetachEditingControl()
        {
            // Writes the edit to XML before detaching, then reloads the value from the nodes
            // UpdateNode may have created.
            m_Editor.UpdateNode();
            base.DetachEditingControl();
            Value = GetValue();
        }
        #endregion ## IDataGridViewEditingControl Members ##


        #region ## IDisposable Members ##

        /// <summary>
        /// Drops the cell's references to the object, its parent node, the field node, the field
        /// and the editor before the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_Object = null;
            m_ParentNode = null;
            m_FieldNode = null;
            m_Field = null;
            m_Editor = null;
            base.Dispose(disposing);
        }

        #endregion ## IDisposable Members ##
    }
}
