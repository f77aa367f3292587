using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// Shows a report file: its text (HTML reports without their markup), with a button that opens
    /// the file in the system's browser.
    /// </summary>
    public class frmReport : Form
    {
        private readonly TextBox m_text;
        private string m_url;

        public frmReport(string title)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 600);

            m_text = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Location = new Point(0, 0), Size = new Size(800, 560),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Font = new Font(FontFamily.GenericMonospace, 9)
            };
            var openButton = new Button { Text = "Open in browser", Size = new Size(140, 28), Location = new Point(650, 566), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            openButton.Click += (sender, e) => Process.Start(m_url);
            Controls.Add(m_text);
            Controls.Add(openButton);
        }

        /// <summary>
        /// Loads the report at the path.
        /// </summary>
        public void SetURL(string url)
        {
            m_url = url;
            m_text.Text = ToPlainText(File.ReadAllText(url));
        }

        /// <summary>
        /// Drops styles, scripts and tags, ending a line at each row, paragraph and line break.
        /// </summary>
        private static string ToPlainText(string html)
        {
            string text = Regex.Replace(html, @"<(style|script)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(tr|p|div|h\d|li|table)>", Environment.NewLine, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]+>", string.Empty);
            text = Regex.Replace(text, @"\r?\n", Environment.NewLine);
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
