/*
 * Grid cell for an enum field of a template instance. It shows the enum display name of the stored
 * value and hands editing to a TemplateEnumEditor set up with the cell's template context. When
 * editing ends it writes back only a changed value and then reloads its value from the XML.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Rave.Instance;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces.EnumEntry;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Cell of an enum field of a template instance, showing the display name of the value in
    /// effect; edited through a TemplateEnumEditor.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTemplateEnumCell : ctrlTemplateValueCell
    {
        private TemplateEnumEditor m_Editor;

        public override Type EditType
        {
            get { return typeof(TemplateEnumEditor); }
        }

        public override TemplateCellType Type
        {
            get { return TemplateCellType.ENUM; }
        }

        protected override string FormatValue(string value)
        {
            var simpleField = m_Field as ISimpleFieldDefinition;
            // The enum comes from the template object's type definition, found by the field's
            // EnumName; a field that is not simple gets no enum lookup.
            IEnumDefinition enumDefinition = simpleField == null ? null : RaveInstance.AllTypeDefinitions[m_TemplateObject.Type].FindEnumDefinition(simpleField.EnumName);
            IEnumValueEntry entry = enumDefinition == null ? null : enumDefinition.FindEnumFromValue(value);
            // If the field has no enum, or the value has no entry, the raw stored text is shown.
            return entry != null ? entry.DisplayName : value;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            m_Editor = DataGridView.EditingControl as TemplateEnumEditor;
            // Passes the same template, instance, parent nodes and field that Init gave this cell,
            // so the editor finds the same elements.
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
            // Reread after detaching so the cell picks up any instance element that UpdateNode has
            // just created.
            Value = GetValue();
        }
    }
}
