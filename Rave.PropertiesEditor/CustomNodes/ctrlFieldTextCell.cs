using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// What the text, numeric, variable and category cells share: the cell shows the text of the
    /// field's element (found by the field's alias), else the field's default, and shows it again
    /// when the edit ends.
    /// </summary>
    [DesignerCategory("code")]
    public abstract class ctrlFieldTextCell : DataGridViewTextBoxCell, IFieldCell
    {
        protected string m_alias;
        protected IFieldDefinitionInstance m_fieldInstance;
        protected IObjectInstance m_objectInstance;
        protected XmlNode m_parentNode;

        public bool IsDefaultValue
        {
            get
            {
                XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                return node == null || node.InnerText == m_fieldInstance.DefaultValue;
            }
        }

        public abstract CellType Type { get; }

        protected void Bind(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            Value = GetValue();
        }

        protected string GetValue()
        {
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            return node != null ? node.InnerText : m_fieldInstance.DefaultValue;
        }

        /// <summary>
        /// Writes the editor's text to the field's element (created when missing) when the object
        /// can be changed and the text differs from what is stored.
        /// </summary>
        protected void WriteEditorText()
        {
            Control editor = DataGridView.EditingControl;
            if (editor == null || m_objectInstance.IsReadOnly || editor.Text == GetValue())
            {
                return;
            }
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            if (node == null)
            {
                node = m_parentNode.OwnerDocument.CreateElement(m_alias);
                m_parentNode.AppendChild(node);
            }
            node.InnerText = editor.Text;
            m_objectInstance.MarkAsDirty();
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
            base.Dispose(disposing);
        }
    }
}
