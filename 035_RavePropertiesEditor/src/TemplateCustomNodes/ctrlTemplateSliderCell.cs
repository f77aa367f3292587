using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Cell of an integer field of a template instance, showing the value in effect in display
    /// units; edited through a TemplateSliderCellEditingControl.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTemplateSliderCell : DataGridViewTextBoxCell, ITemplateFieldCell
    {
        private TemplateSliderCellEditingControl m_Editor;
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
            get { return typeof(TemplateSliderCellEditingControl); }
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
            get { return TemplateCellType.SLIDER; }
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
            long number;
            if (!long.TryParse(value, out number))
            {
                return value;
            }
            string displayValue;
            string units;
            PropertyEditorUtil.ConvertToDisplayValue(number, m_Field.Units, out displayValue, out units);
            return (displayValue + " " + units).Trim();
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            m_Editor = DataGridView.EditingControl as TemplateSliderCellEditingControl;
            m_Editor.Init(m_Template, m_Object, m_TemplateObject, m_ParentNode, m_TemplateParentNode, m_Field);
        }

        public override void DetachEditingControl()
        {
            // The editor writes each change as it is made (exposing the field in the template);
            // an unchanged value is left alone.
            if (m_Editor.EditingControlValueChanged)
            {
                m_Editor.UpdateNode();
            }
            base.DetachEditingControl();
            Value = GetValue();
        }
    }
}
