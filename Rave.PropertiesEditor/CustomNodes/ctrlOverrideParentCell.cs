/*
 * Implements a grid check box cell whose value mirrors the overrideParent attribute of a field's
 * XML element, where only the exact text yes reads as checked. Init resolves the element by alias,
 * falling back to the field name. The cell reloads its value from the XML in Init, before every
 * paint and after editing ends. Editing is handed to an OverrideParentEditor:
 * InitializeEditingControl passes it the same object, parent node, field and alias, and the editor
 * writes changes into the XML as they happen. DetachEditingControl makes the editor write once
 * more before the cell reads the attribute back.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows;
using System.Drawing;
using System.Xml;
using Rave.ObjectBrowser;
using Rave.PropertiesEditor;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.Types.Infrastructure;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure;

namespace Rave.PropertiesEditor.CustomNodes
{
    [System.ComponentModel.DesignerCategory("code")]
    public class ctrlOverrideParentCell : DataGridViewCheckBoxCell, IFieldCell
    {

        private string m_alias = null;
        /// <summary>
        /// Editing control received in InitializeEditingControl; DetachEditingControl calls into
        /// it, so it is set only once editing has started.
        /// </summary>
        private OverrideParentEditor m_editor;
        private IFieldDefinitionInstance m_fieldInstance = null;
        /// <summary>
        /// Element cached at Init; IsDefaultValue() reads this, while GetValue searches the parent
        /// again on every call.
        /// </summary>
        private XmlNode m_fieldNode = null;
        private IObjectInstance m_object = null;

        private XmlNode m_parentNode = null;

        public ctrlOverrideParentCell()
            : base()
        {
        }

        /// <summary>
        /// Tells the grid to create an OverrideParentEditor as the editing control for this cell.
        /// </summary>
        public override System.Type EditType
        {
            get { return typeof(OverrideParentEditor); }
        }

        public override System.Type ValueType
        {
            get { return typeof(System.Windows.Forms.CheckState); }
        }

        public override Object DefaultNewRowValue
        {
            get { return false; }
        }

        /// <summary>
        /// Explicit IFieldCell implementation that reports true whatever the XML holds, unlike the
        /// public IsDefaultValue method below.
        /// </summary>
        bool IFieldCell.IsDefaultValue
        {
            get { return true; }
        }

        public CellType Type
        {
            get { return CellType.OVERRIDE; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_object = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            // An empty or null alias falls back to the field definition's name for locating the
            // XML element.
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            this.Value = this.GetValue();
        }

        /// <summary>
        /// Returns false only when the cached element has overrideParent set to exactly yes. No
        /// element, no attribute or any other text counts as default.
        /// </summary>
        public Boolean IsDefaultValue()
        {
            if (m_fieldNode == null)
            {
                return true;
            }
            if (m_fieldNode.Attributes["overrideParent"] != null)
            {
                if (m_fieldNode.Attributes["overrideParent"].Value == "yes")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Searches the parent node again on each call, so an element the editor created after Init
        /// is found. For example, an attribute of yes gives Checked, while no, a missing attribute
        /// or a missing element give Unchecked.
        /// </summary>
        private System.Windows.Forms.CheckState GetValue()
        {
            XmlNode fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            if (fieldNode != null)
            {
                if (fieldNode.Attributes["overrideParent"] != null)
                {
                    if (fieldNode.Attributes["overrideParent"].Value == "yes")
                    {
                        return System.Windows.Forms.CheckState.Checked;
                    }
                    else
                    {
                        return System.Windows.Forms.CheckState.Unchecked;
                    }
                }
                else
                {
                    return System.Windows.Forms.CheckState.Unchecked;
                }
            }
            return System.Windows.Forms.CheckState.Unchecked;
        }

        public override void InitializeEditingControl(int rowIndex, Object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue,
                dataGridViewCellStyle);
            // The grid builds its editing control from EditType, so this is the
            // OverrideParentEditor that is then bound to this cell's field.
            m_editor = this.DataGridView.EditingControl
                as OverrideParentEditor;

            m_editor.Init(m_object, m_parentNode, m_fieldInstance, m_alias);
        }

        private static Boolean PartPainted(DataGridViewPaintParts paintParts, DataGridViewPaintParts paintPart)
        {
            return (paintParts & paintPart) != 0;
        }

        /// <summary>
        /// Value is reloaded from the XML on every paint before base draws the check box.
        /// </summary>
        protected override void Paint(System.Drawing.Graphics graphics,
        System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex,
        DataGridViewElementStates cellState, Object value, Object formattedValue, string errorText,
        DataGridViewCellStyle cellStyle,
        DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            this.Value = this.GetValue();
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                value, formattedValue, errorText, cellStyle,
                advancedBorderStyle, paintParts);
        }

        public override void PositionEditingControl(Boolean setLocation, Boolean setSize,
            Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle,
            Boolean singleVerticalBorderAdded, Boolean singleHorizontalBorderAdded,
            Boolean isFirstDisplayedColumn, Boolean isFirstDisplayedRow)
        {

            // Starts from the panel area the base cell computes for the editor, then insets and
            // aligns it.
            Rectangle editingControlBounds = this.PositionEditingPanel(cellBounds, cellClip, cellStyle,
                            singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            editingControlBounds = GetAdjustedEditingControlBounds(editingControlBounds, cellStyle);
            this.DataGridView.EditingControl.Location = new System.Drawing.Point(editingControlBounds.X,
                editingControlBounds.Y);
            this.DataGridView.EditingControl.Size = new System.Drawing.Size(editingControlBounds.Width,
                editingControlBounds.Height);
        }

        /// <summary>
        /// Insets the box by one pixel on each side, clamping the width at zero, then moves it down
        /// when the cell's own height is below the bounds height. For example, bounds 100 by 31
        /// with a preferred height of 20 become X+1 and width 98. Middle alignment adds 5 to Y,
        /// since (31-20)/2 is 5 in integer division, and bottom alignment adds 11; top alignments
        /// keep Y.
        /// </summary>
        private Rectangle GetAdjustedEditingControlBounds(Rectangle editingControlBounds, DataGridViewCellStyle cellStyle)
        {
            editingControlBounds.X += 1;
            editingControlBounds.Width = Math.Max(0, editingControlBounds.Width - 2);

            int preferredHeight = this.Size.Height;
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

        /// <summary>
        /// The editor writes its state first, while it is still attached. Only after base detaches
        /// it is Value read back from the XML.
        /// </summary>
        public override void DetachEditingControl()
        {
            m_editor.UpdateNode();
            base.DetachEditingControl();
            this.Value = this.GetValue();
        }
    }

}
