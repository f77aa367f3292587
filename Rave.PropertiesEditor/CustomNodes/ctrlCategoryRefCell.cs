/*
 * Grid cell for a category reference field. EditType makes the grid edit it with a
 * CategoryRefEditor. Init binds the cell to the object, parent node, field instance and alias, and
 * the same four values are passed to the editor when editing starts. Init therefore has to run
 * before the cell is edited.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Cell of a category reference, edited through a CategoryRefEditor listing the categories.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlCategoryRefCell : ctrlFieldTextCell
    {
        public override Type EditType
        {
            get { return typeof(CategoryRefEditor); }
        }

        public override CellType Type
        {
            get { return CellType.CATEGORYREF; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            Bind(objectInstance, parent, fieldInstance, fieldAlias);
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // The base call comes first so the grid's EditingControl exists and holds the value
            // before the cast. The cast relies on EditType having made that control a
            // CategoryRefEditor.
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            ((CategoryRefEditor)DataGridView.EditingControl).Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }
    }
}
