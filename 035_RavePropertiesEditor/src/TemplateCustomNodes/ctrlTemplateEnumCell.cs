using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Cell of an enum field of a template instance, showing the display name of the value in
    /// effect (the instance's, else the template's, else the default); edited through a
    /// TemplateEnumEditor.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTemplateEnumCell : DataGridViewTextBoxCell, ITemplateFieldCell
    {
        private TemplateEnumEditor m_Editor;
        private IFieldDefinition m_Field;
        private XmlNode m_FieldNode;
        private ITypedObjectInstance m_Object;
        private XmlNode m_ParentNode;
        private ITemplate m_Template;
        private XmlNode m_TemplateFieldNode;
        private ITypedObjectInstance m_TemplateObject;
        private XmlNode m_TemplateParentNode;

        public override Type EditType
        {
            get { return typeof(TemplateEnumEditor); }
        }

        public bool OverridesTemplate
        {
            get { return m_FieldNode != null && (m_TemplateFieldNode == null || m_FieldNode.InnerText != m_TemplateFieldNode.InnerText); }
        }

        public bool IsDefaultValue
        {
            get
            {
                XmlNode node = m_FieldNode ?? m_TemplateFieldNode;
                return node == null || node.InnerText == m_Field.DefaultValue;
            }
        }

        public TemplateCellType Type
        {
            get { return TemplateCellType.ENUM; }
        }

        public void Init(ITemplate template, ITypedObjectInstance o, ITypedObjectInstance templateObject, XmlNode parent, XmlNode templateParent, IFieldDefinition field)
        {
            m_Template = template;
            m_Object = o;
            m_TemplateObject = templateObject;
            m_ParentNode = parent;
            m_TemplateParentNode = templateParent;
            m_Field = field;
            Value = GetValue();
        }

        private string GetValue()
        {
            m_TemplateFieldNode = PropertyEditorUtil.FindXmlNode(m_Field.Name, m_TemplateParentNode);
            m_FieldNode = m_TemplateFieldNode != null && m_TemplateFieldNode.Attributes["ExposeAs"] != null
                ? PropertyEditorUtil.FindXmlNode(m_TemplateFieldNode.Attributes["ExposeAs"].Value, m_ParentNode)
                : null;
            XmlNode node = m_FieldNode ?? m_TemplateFieldNode;
            string value = node != null ? node.InnerText : m_Field.DefaultValue;
            var simpleField = m_Field as ISimpleFieldDefinition;
            IEnumDefinition enumDefinition = simpleField == null ? null : RaveInstance.AllTypeDefinitions[m_TemplateObject.Type].FindEnumDefinition(simpleField.EnumName);
            IEnumValueEntry entry = enumDefinition == null ? null : enumDefinition.FindEnumFromValue(value);
            return entry != null ? entry.DisplayName : value;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            m_Editor = DataGridView.EditingControl as TemplateEnumEditor;
            m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
        }

        public override void DetachEditingControl()
        {
            // Only a changed value is written: writing exposes the field in the template.
            if ((string)m_Editor.EditingControlFormattedValue != (string)Value)
            {
                m_Editor.UpdateNode();
            }
            base.DetachEditingControl();
            Value = GetValue();
        }
    }
}
