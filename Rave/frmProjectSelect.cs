/*
 * Shows the project list in a modal window with the first project preselected. It returns the
 * project opened, or null when the window is closed without opening one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using rage;

namespace Rave
{
    /// <summary>
    /// Asks which project of the project list to open.
    /// </summary>
    public class frmProjectSelect : Form
    {
        private readonly ListBox m_projects;

        private frmProjectSelect(IEnumerable<audProjectEntry> projects)
        {
            Text = "RAVE - Open Project";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 240);
            m_projects = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            foreach (audProjectEntry project in projects)
            {
                m_projects.Items.Add(project);
            }
            if (m_projects.Items.Count > 0)
            {
                m_projects.SelectedIndex = 0;
            }
            // A double-click sets the dialog result, which closes the modal dialog just as the
            // Open button does.
            m_projects.DoubleClick += (sender, e) => DialogResult = DialogResult.OK;
            var open = new Button { Text = "Open", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(m_projects);
            Controls.Add(open);
            AcceptButton = open;
        }

        /// <summary>
        /// The project picked, or null when the user closed the window.
        /// </summary>
        public static audProjectEntry Select(IEnumerable<audProjectEntry> projects)
        {
            using (var form = new frmProjectSelect(projects))
            {
                // The constructor is private, so this is the only way in. With an empty list Open
                // still returns OK, but SelectedItem is null, so the result is null too. The form
                // is disposed after the choice is read.
                return form.ShowDialog() == DialogResult.OK ? (audProjectEntry)form.m_projects.SelectedItem : null;
            }
        }
    }
}
