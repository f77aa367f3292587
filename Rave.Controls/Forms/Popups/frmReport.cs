using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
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
        /// Shows the report at the path. Like a browser, the window reads it once it is shown
        /// (reports may still be writing it when they call this).
        /// </summary>
        public void SetURL(string url)
        {
            m_url = url;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BeginInvoke(new Action(() => m_text.Text = ToPlainText(File.ReadAllText(m_url))));
        }

        /// <summary>
        /// HTML as a browser shows it, as lines: white space runs are one space; styles, scripts,
        /// the title and tags are dropped; rows, lists, list items, paragraphs and headings are
        /// lines, and cells are separated by tabs. Other text is kept as it is.
        /// </summary>
        private static string ToPlainText(string html)
        {
            if (html.IndexOf("<html", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return Regex.Replace(html, @"\r?\n", Environment.NewLine);
            }
            string text = Regex.Replace(html, @"\s+", " ");
            text = Regex.Replace(text, @"<(style|script|title)[^>]*>.*?</\1>", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</?(tr|p|div|h\d|li|table|ul)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @" *</t[dh]> *", "\t", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", string.Empty));
            return string.Join(Environment.NewLine, text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }
    }
}
