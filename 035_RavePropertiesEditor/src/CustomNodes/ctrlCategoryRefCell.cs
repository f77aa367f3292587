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
    public class ctrlCategoryRefCell : DataGridViewTextBoxCell, IFieldCell
    {
        private string m_alias;
        private CategoryRefEditor m_editor;
        private IFieldDefinitionInstance m_fieldInstance;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;

        public override Type EditType
        {
            get { return typeof(CategoryRefEditor); }
        }

        public bool IsDefaultValue
        {
            get
            {
                XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                return node == null || node.InnerText == m_fieldInstance.DefaultValue;
            }
        }

        public CellType Type
        {
            get { return CellType.CATEGORYREF; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias, bool draw)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            Value = GetValue();
        }

        private string GetValue()
        {
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            return node != null ? node.InnerText : m_fieldInstance.DefaultValue;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            m_editor = DataGridView.EditingControl as CategoryRefEditor;
            m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }

        public override void DetachEditingControl()
        {
            base.DetachEditingControl();
            Value = GetValue();
        }

        protected override void Dispose(bool disposing)
        {
            m_objectInstance = null;
            m_parentNode = null;
            m_fieldInstance = null;
            m_editor = null;
            base.Dispose(disposing);
        }
    }
}
