using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// A message above a list of objects; double-clicking one raises OnSelectObject with it.
    /// </summary>
    public class frmSimpleOutput : Form
    {
        private readonly Label m_info;
        private readonly ListBox m_objects;

        public frmSimpleOutput(string title)
        {
            Text = title;
            ClientSize = new Size(420, 300);
            m_info = new Label { Dock = DockStyle.Top, Height = 40 };
            m_objects = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            // A double-click with nothing selected, or with no handler attached, does nothing.
            m_objects.DoubleClick += (sender, e) =>
            {
                if (m_objects.SelectedItem != null && OnSelectObject != null)
                {
                    OnSelectObject(m_objects.SelectedItem);
                }
            };
            // The filling list is added before the top-docked label. WinForms docks the last-added
            // control first, so the label takes its 40 pixels and the list fills what remains.
            Controls.Add(m_objects);
            Controls.Add(m_info);
        }

        public event Action<object> OnSelectObject;

        public void DisplayInfo(string info)
        {
            m_info.Text = info;
        }

        public void AddObject(object item)
        {
            m_objects.Items.Add(item);
        }
    }
}
