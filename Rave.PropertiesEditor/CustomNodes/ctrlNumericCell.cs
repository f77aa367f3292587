/*
 * Gives a floating point field a grid cell whose editor is a NumericEditingControl. Init binds the
 * cell to the object, its XML parent node, the field and the alias. When editing starts,
 * InitializeEditingControl passes that same binding on to the grid's editor. When the grid
 * detaches the editor, the cell has it write its value back into the node before the base class
 * finishes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.PropertiesEditor.TemplateCustomNodes;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Cell of a floating point field, edited through a NumericEditingControl.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlNumericCell : ctrlFieldTextCell
    {
        /// <summary>
        /// The editor of the latest edit, kept so DetachEditingControl can have it write its value;
        /// the cell never clears it.
        /// </summary>
        private NumericEditingControl m_editor;

        /// <summary>
        /// The grid makes this cell's editing control from this type.
        /// </summary>
        public override Type EditType
        {
            get { return typeof(NumericEditingControl); }
        }

        public override CellType Type
        {
            get { return CellType.NUMERIC; }
        }

        /// <summary>
        /// The text alignment of a cell alignment.
        /// </summary>
        internal static HorizontalAlignment TranslateAlignment(DataGridViewContentAlignment align)
        {
            // Delegates to the template numeric cell, so both kinds of numeric cell translate
            // alignment the same way.
            return ctrlTemplateNumericCell.TranslateAlignment(align);
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            Bind(objectInstance, parent, fieldInstance, fieldAlias);
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // The grid hands its current editing control to every cell of this type, so the editor
            // is bound again to this cell's object, node and field on every edit.
            m_editor = (NumericEditingControl)DataGridView.EditingControl;
            m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }

        public override void DetachEditingControl()
        {
            if (m_editor != null)
            {
                // The editor writes its value into the node before the base call takes it away;
                // with no edit yet there is nothing to write.
                m_editor.UpdateNode();
            }
            base.DetachEditingControl();
        }
    }
}
