using System;
using rage.ToolLib;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.CategoryEditor
{
    /// <summary>
    /// A category beside the edited one; expanding it (Space, or a double click) makes it the
    /// edited category.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlSibling : UserControl, ISelectable, IExpandable
    {
        private readonly IObjectInstance m_category;

        public ctrlSibling(IObjectInstance category)
        {
            m_category = category;
            Size = new Size(140, 44);
            Padding = new Padding(2);
            var title = new Label { Text = category.Name, Dock = DockStyle.Fill, BackColor = SystemColors.Window, TextAlign = ContentAlignment.MiddleCenter };
            title.Click += (sender, e) => OnClickEvent.Raise(this);
            title.DoubleClick += (sender, e) => Expand();
            Controls.Add(title);
        }

        public event Action<Control> OnClickEvent;

        public void Select()
        {
            BackColor = SystemColors.Highlight;
        }

        public void Deselect()
        {
            BackColor = SystemColors.Control;
        }

        public void Expand()
        {
            var editor = FindForm() as frmCategoryEditor;
            if (editor != null)
            {
                editor.ShowCategory(m_category);
            }
        }
    }
}
