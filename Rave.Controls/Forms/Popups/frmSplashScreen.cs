/*
 * A borderless startup window kept as one static instance: ShowSplashScreen creates and shows it
 * only when none exists, SetText writes the loading status into its label, and CloseSplashScreen
 * closes it and clears the instance, so a later ShowSplashScreen builds a new window.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// The window shown while the editor starts: its name and what it is loading (SetText).
    /// </summary>
    public class frmSplashScreen : Form
    {
        /// <summary>
        /// Null before ShowSplashScreen and after CloseSplashScreen; each static method checks it
        /// first.
        /// </summary>
        private static frmSplashScreen ms_instance;
        private readonly Label m_text;

        private frmSplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(45, 45, 48);
            ClientSize = new Size(420, 120);
            Controls.Add(new Label { Text = "RAVE", ForeColor = Color.White, Font = new Font(Font.FontFamily, 24), Location = new Point(16, 16), AutoSize = true });
            // AutoEllipsis cuts a status longer than the 388-pixel label with an ellipsis instead
            // of wrapping.
            m_text = new Label { ForeColor = Color.White, Location = new Point(16, 84), Size = new Size(388, 20), AutoEllipsis = true };
            Controls.Add(m_text);
        }

        public static void ShowSplashScreen()
        {
            if (ms_instance == null)
            {
                ms_instance = new frmSplashScreen();
                ms_instance.Show();
                // Refresh paints the window at once, not when the message loop next gets to it.
                ms_instance.Refresh();
            }
        }

        /// <summary>
        /// Shows what is being loaded; does nothing while the window is not shown.
        /// </summary>
        public static void SetText(string text)
        {
            if (ms_instance != null)
            {
                ms_instance.m_text.Text = text;
                // Repaints only the label so the new text shows immediately.
                ms_instance.m_text.Refresh();
            }
        }

        public static void CloseSplashScreen()
        {
            if (ms_instance != null)
            {
                ms_instance.Close();
                ms_instance = null;
            }
        }
    }
}
