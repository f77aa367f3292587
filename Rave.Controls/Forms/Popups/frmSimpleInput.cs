using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// Asks for one line of text.
    /// </summary>
    public class frmSimpleInput : Form
    {
        private readonly TextBox m_input;

        /// <summary>
        /// Private, so a box is only built by GetInput, which disposes it after reading the answer.
        /// </summary>
        private frmSimpleInput(string prompt, string defaultText)
        {
            Text = "Input";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 100);

            var label = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(340, 20) };
            // A null default becomes empty text.
            m_input = new TextBox { Text = defaultText ?? string.Empty, Location = new Point(10, 35), Size = new Size(340, 20) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(194, 68) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 68) };
            Controls.AddRange(new Control[] { label, m_input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public static InputResult GetInput(string prompt)
        {
            return GetInput(null, prompt, null, false);
        }

        public static InputResult GetInput(string prompt, string defaultText)
        {
            return GetInput(null, prompt, defaultText, false);
        }

        public static InputResult GetInput(IWin32Window owner, string prompt)
        {
            return GetInput(owner, prompt, null, false);
        }

        public static InputResult GetInput(IWin32Window owner, string prompt, string defaultText)
        {
            return GetInput(owner, prompt, defaultText, false);
        }

        /// <summary>
        /// With topMost the box stays above every window (for callers with no owner to give).
        /// </summary>
        public static InputResult GetInput(IWin32Window owner, string prompt, bool topMost)
        {
            return GetInput(owner, prompt, null, topMost);
        }

        /// <summary>
        /// Every public overload ends here, with null for whichever of owner, default text or
        /// topMost it doesn't take.
        /// </summary>
        private static InputResult GetInput(IWin32Window owner, string prompt, string defaultText, bool topMost)
        {
            using (var form = new frmSimpleInput(prompt, defaultText) { TopMost = topMost })
            {
                // The default text is selected first, so typing replaces it rather than appending
                // to it.
                form.m_input.SelectAll();
                bool ok = form.ShowDialog(owner) == DialogResult.OK;
                // The text is read before the using block disposes the form. Any result other than
                // OK counts as cancelled, closing the window included, and then data is null.
                return new InputResult { HasBeenCancelled = !ok, data = ok ? form.m_input.Text : null };
            }
        }

        /// <summary>
        /// The text entered, unless the box was cancelled.
        /// </summary>
        public class InputResult
        {
            /// <summary>
            /// True for every result but OK.
            /// </summary>
            public bool HasBeenCancelled { get; set; }
            /// <summary>
            /// Null only when cancelled. An accepted empty box gives an empty string, not null.
            /// </summary>
            public string data { get; set; }
        }
    }
}
