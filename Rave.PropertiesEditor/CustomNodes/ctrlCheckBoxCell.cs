/*
 * Implements a DataGridView check-box cell bound to one yes/no or tristate field in an object's
 * XML, using CheckBoxEditor as its editing control. Init stores the object, the parent node, the
 * field definition and the alias, then sets the cell value from the XML through GetValue. Paint
 * calls GetValue on every repaint, so the cell follows the XML even when other code changes it.
 * When editing starts, InitializeEditingControl hands the same binding to the editor. On detach,
 * the editor writes its state back through UpdateNode and the cell value is read again.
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
    public class ctrlCheckBoxCell : DataGridViewCheckBoxCell, IFieldCell
    {
        public override Type EditType
        {
            get
            {
                // The grid creates this editor type when the cell enters edit mode;
                // InitializeEditingControl then casts to it.
                return typeof(CheckBoxEditor);
            }
        }

        public override Type ValueType
        {
            get
            {
                return typeof(CheckState);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Falls back to the field name in Init and is passed unchanged to the editor, so both look
        /// up the same element.
        /// </summary>
        private string m_alias;
        private CheckBoxEditor m_editor;
        private IFieldDefinitionInstance m_fieldInstance;
        private XmlNode m_fieldNode;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;


        #region IFieldCell Members

        public bool IsDefaultValue
        {
            get
            {
                // Re-finds the node on each read. The result is true when the element is absent or
                // its text equals the default exactly: with default "yes", text "yes" gives true
                // and text "no" gives false.
                m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                return (m_fieldNode == null || m_fieldInstance.DefaultValue == m_fieldNode.InnerText);
            }
        }

        public CellType Type
        {
            get { return CellType.CHECKBOX; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance; 
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;

            // Value is set from the XML right away so the first paint shows the stored state.
            Value = GetValue();
        }

        #endregion

        /// <summary>
        /// Maps the XML onto a CheckState the same way CheckBoxEditor does, except that ThreeState
        /// is enabled for every tristate field, whatever its default.
        /// </summary>
        private CheckState GetValue()
        {
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            if (m_fieldInstance.TypeName == "tristate")
            {
                ThreeState = true;

                if (node == null)
                {
                    // A tristate field without an element shows the state CheckBoxHelper derives
                    // from the default text.
                    return CheckBoxHelper.GetIndeterminateValue(m_fieldInstance.DefaultValue);
                }

                if (node.InnerText == "yes")
                {
                    return CheckState.Checked;
                }

                return CheckState.Unchecked;
            }

            ThreeState = false;

            if (node == null)
            {
                if (m_fieldInstance.DefaultValue == "yes")
                {
                    return CheckState.Checked;
                }

                return CheckState.Unchecked;
            }

            return node.InnerText == "yes" ? CheckState.Checked : CheckState.Unchecked;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            
            // EditType makes the grid create a CheckBoxEditor, which is fetched here and given the
            // cell's own binding.
            m_editor = DataGridView.EditingControl as CheckBoxEditor;
            m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }
        
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // Reread before each paint, so the displayed state matches the XML even after edits
            // made outside the grid.
            Value = GetValue();

            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }
        
        public override void PositionEditingControl(bool setLocation, bool setSize, Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
        {
            // PositionEditingPanel places the grid's editing panel and returns the control bounds
            // inside it; these are then inset and aligned.
            Rectangle positionEditingControlBounds = this.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            positionEditingControlBounds = GetAdjustedEditingControlBounds(positionEditingControlBounds, cellStyle);
            DataGridView.EditingControl.Location = new Point(positionEditingControlBounds.X, positionEditingControlBounds.Y);
            DataGridView.EditingControl.Size = new Size(positionEditingControlBounds.Width, positionEditingControlBounds.Height);
        }

        private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
        {
            // Insets one pixel per side: width 100 becomes X+1 and width 98, and Math.Max keeps
            // widths under 2 at 0.
            editingControlBounds.X += 1;
            editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);
            int height = this.Size.Height;
            if (height < editingControlBounds.Height)
            {
                switch (cellStyle.Alignment)
                {
                    case DataGridViewContentAlignment.MiddleLeft:
                    case DataGridViewContentAlignment.MiddleCenter:
                    case DataGridViewContentAlignment.MiddleRight:
                        // Centres vertically: bounds height 30 and cell height 20 move Y down by
                        // 5; the bottom cases move it by the full 10.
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
            // The editor writes its state back before the base detaches it, and the value is
            // reread afterwards so the cell shows what was stored.
            m_editor.UpdateNode();

            base.DetachEditingControl();

            Value = GetValue();
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the references to the object, the XML and the editor so the disposed cell does
            // not hold them.
            m_objectInstance = null;
            m_parentNode = null;
            m_fieldNode = null;
            m_fieldInstance = null;
            m_editor = null;

            base.Dispose(disposing);
        }
    }    
}
