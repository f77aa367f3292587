using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    /// <summary>
    /// Cell of an integer field of a template instance, showing the value in effect in display
    /// units; edited through a TemplateSliderCellEditingControl.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTemplateSliderCell : ctrlTemplateValueCell
    {
        private TemplateSliderCellEditingControl m_Editor;

        public override Type EditType
        {
            get { return typeof(TemplateSliderCellEditingControl); }
        }

        public override TemplateCellType Type
        {
            get { return TemplateCellType.SLIDER; }
        }

        protected override string FormatValue(string value)
        {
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
