/*
 * Builds an error dialog in code. A read-only message box sits above a read-only stack-trace box
 * that scrolls both ways without wrapping. When shown modally, the dialog returns OK or Ignore as
 * its DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Utils.Popups
{
    /// <summary>
    /// Shows an error with its stack trace. OK closes it; Ignore also asks the caller to hold back
    /// the errors that follow straight after.
    /// </summary>
    public class frmError : Form
    {
        public frmError(string message, string stackTrace)
        {
            Text = "Error";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(520, 320);
            MinimizeBox = false;

            // The anchors let the message box widen with the window and the stack-trace box grow
            // both ways, while the buttons keep to the bottom right corner.
            var messageBox = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
                Location = new Point(10, 10), Size = new Size(500, 110),
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Text = message
            };
            // A null stack trace gives an empty box.
            var stackTraceBox = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Location = new Point(10, 130), Size = new Size(500, 140),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = stackTrace ?? string.Empty
            };
            // Each button sets its DialogResult, so a click closes a modal dialog with that result
            // without any handler.
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(350, 282), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var ignoreButton = new Button { Text = "Ignore", DialogResult = DialogResult.Ignore, Location = new Point(435, 282), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

            Controls.Add(messageBox);
            Controls.Add(stackTraceBox);
            Controls.Add(okButton);
            Controls.Add(ignoreButton);
            // Enter and Escape both map to OK, so only a click on Ignore returns
            // DialogResult.Ignore.
            AcceptButton = okButton;
            CancelButton = okButton;
        }
    }
}
