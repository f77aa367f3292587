using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.ContextSoundEditor;

namespace Rave.UIControls.AutoComplete
{
    /// <summary>
    /// A small box at the pointer for typing an object's name, completing the names of the objects
    /// of the base episode (of the given types, or of any type). Enter hands the name on; Escape
    /// or leaving the box drops it.
    /// </summary>
    public class ObjectNameBox : Form
    {
        private readonly TextBox m_text;
        private readonly Action<string> m_onName;

        private ObjectNameBox(IEnumerable<string> allowedTypes, Action<string> onName)
        {
            m_onName = onName;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = Cursor.Position;
            ClientSize = new Size(260, 22);

            var names = new AutoCompleteStringCollection();
            names.AddRange(AutoCompleteHelper.GetObjectNames(allowedTypes == null ? null : allowedTypes.ToList(), "BASE").ToArray());
            m_text = new TextBox
            {
                Dock = DockStyle.Fill,
                AutoCompleteMode = AutoCompleteMode.SuggestAppend,
                AutoCompleteSource = AutoCompleteSource.CustomSource,
                AutoCompleteCustomSource = names,
            };
            m_text.KeyDown += OnKeyDown;
            Controls.Add(m_text);
            Deactivate += (sender, e) => Close();
        }

        public static void Create(IEnumerable<string> allowedTypes, Action<string> onName)
        {
            new ObjectNameBox(allowedTypes, onName).Show();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                string name = m_text.Text.Trim();
                Close();
                if (name.Length > 0)
                {
                    m_onName(name);
                }
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                Close();
            }
        }
    }
}
