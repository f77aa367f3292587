using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Cell of a floating point field, edited through a NumericEditingControl.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlNumericCell : DataGridViewTextBoxCell, IFieldCell
    {
        private string m_alias;
        private NumericEditingControl m_editor;
        private IFieldDefinitionInstance m_fieldInstance;
        private IObjectInstance m_objectInstance;
        private XmlNode m_parentNode;

        public override Type EditType
        {
            get { return typeof(NumericEditingControl); }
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
            get { return CellType.NUMERIC; }
        }

        /// <summary>
        /// The text alignment of a cell alignment.
        /// </summary>
        internal static HorizontalAlignment TranslateAlignment(DataGridViewContentAlignment align)
        {
            switch (align)
            {
                case DataGridViewContentAlignment.TopRight:
                case DataGridViewContentAlignment.MiddleRight:
                case DataGridViewContentAlignment.BottomRight:
                    return HorizontalAlignment.Right;
                case DataGridViewContentAlignment.TopCenter:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.BottomCenter:
                    return HorizontalAlignment.Center;
                default:
                    return HorizontalAlignment.Left;
            }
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
            m_editor = DataGridView.EditingControl as NumericEditingControl;
            m_editor.Init(m_objectInstance, m_parentNode, m_fieldInstance, m_alias);
        }

        public override void DetachEditingControl()
        {
            if (m_editor != null)
            {
                m_editor.UpdateNode();
            }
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
