using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Rave.Utils;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// The about box: the editor's name and version, and the project open.
    /// </summary>
    public class frmAbout : Form
    {
        public frmAbout()
        {
            Text = "About RAVE";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 130);

            // The version is that of the assembly holding this form. The project name is read
            // once, when the box is built, so it won't change while the box is open.
            string text = "RAVE" + "\r\nVersion " + Assembly.GetExecutingAssembly().GetName().Version +
                          "\r\n\r\nProject: " + Configuration.ProjectName;
            Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(296, 70) });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(233, 95) };
            Controls.Add(ok);
            // Enter presses OK. The button's DialogResult then closes the box with OK.
            AcceptButton = ok;
        }
    }
}
