using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Plain text cell of a field; the text is written to the field's element (created when
    /// missing) when the edit ends and differs from what is stored.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTextCell : DataGridViewTextBoxCell, IFieldCell
    {
        private string m_alias;
        private IFieldDefinitionInstance m_fieldInstance;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;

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
            get { return CellType.TEXT; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parent;
            m_fieldInstance = fieldInstance;
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            ISimpleFieldDefinitionInstance simpleField = fieldInstance.AsSimpleField();
            MaxInputLength = simpleField != null && simpleField.Length > 0 ? simpleField.Length - 1 : 32767;
            Value = GetValue();
        }

        private string GetValue()
        {
            XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            return node != null ? node.InnerText : m_fieldInstance.DefaultValue;
        }

        public override void DetachEditingControl()
        {
            Control editor = DataGridView.EditingControl;
            if (editor != null && !m_objectInstance.IsReadOnly && editor.Text != GetValue())
            {
                XmlNode node = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
                if (node == null)
                {
                    node = m_parentNode.OwnerDocument.CreateElement(m_alias);
                    m_parentNode.AppendChild(node);
                }
                node.InnerText = editor.Text;
                m_objectInstance.MarkAsDirty();
            }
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
