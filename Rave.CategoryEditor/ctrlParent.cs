using System;
using rage.ToolLib;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.PropertiesEditor;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.CategoryEditor
{
    /// <summary>
    /// A category above the edited one: its name and its value of the field the edited category
    /// shows. Enter (or a double click) makes it the edited category.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlParent : UserControl, ISelectable
    {
        private readonly IObjectInstance m_category;
        private readonly Label m_value;

        public ctrlParent(IObjectInstance category, ObjectNode node)
        {
            m_category = category;
            Size = new Size(420, 44);
            Padding = new Padding(2);
            m_value = new Label { Dock = DockStyle.Fill, BackColor = SystemColors.Window };
            var title = new Label { Text = category.Name, Dock = DockStyle.Top, Font = new Font(Font, FontStyle.Bold), Height = 18, BackColor = SystemColors.Window };
            foreach (Control control in new Control[] { title, m_value })
            {
                control.Click += (sender, e) => OnClickEvent.Raise(this);
                control.DoubleClick += (sender, e) => Open();
            }
            Controls.Add(m_value);
            Controls.Add(title);
        }

        public event Action<Control> OnClickEvent;

        /// <summary>
        /// Shows the category's value of the field (its default when the category has none).
        /// </summary>
        public void DisplayField(IFieldDefinition field)
        {
            XmlNode node = PropertyEditorUtil.FindXmlNode(field.Name, m_category.Node);
            m_value.Text = field.Name + ": " + (node != null ? node.InnerText : field.DefaultValue);
        }

        public void Select()
        {
            BackColor = SystemColors.Highlight;
        }

        public void Deselect()
        {
            BackColor = SystemColors.Control;
        }

        internal void HandleKeyInput(Keys keys)
        {
            if (keys == Keys.Enter)
            {
                Open();
            }
        }

        private void Open()
        {
            var editor = FindForm() as frmCategoryEditor;
            if (editor != null)
            {
                editor.ShowCategory(m_category);
            }
        }
    }
}
