/*
 * Lays out a search text box, option check boxes and a Find button in one flowing row docked at
 * the top. Clicking Find raises the Find event, and its handler then reads SearchText and
 * Arguments, both taken from the controls at the moment they are read.
 */
namespace Rave.Controls.Forms.Search
{
    using System;
    using System.Windows.Forms;

    using Rave.SearchProvider.Infrastructure.Interfaces;

    /// <summary>
    /// The text and options of a find form, and its Find button.
    /// </summary>
    public class SearchOptionsPanel : FlowLayoutPanel
    {
        private readonly TextBox m_text = new TextBox { Width = 380 };
        /// <summary>
        /// Starts ticked and keeps that state when the constructor does not show it, so Arguments
        /// then reports names-only searching.
        /// </summary>
        private readonly CheckBox m_namesOnly = new CheckBox { Text = "Search names only", Checked = true, AutoSize = true };
        private readonly CheckBox m_nameHash = new CheckBox { Text = "Search name hash", AutoSize = true };
        private readonly CheckBox m_exact = new CheckBox { Text = "Exact name match", AutoSize = true };
        private readonly CheckBox m_caseSensitive = new CheckBox { Text = "Case sensitive", AutoSize = true };
        private readonly CheckBox m_multiTerm = new CheckBox { Text = "Multi term search", AutoSize = true };
        private readonly CheckBox m_regex = new CheckBox { Text = "Use regular expressions", AutoSize = true };

        /// <summary>
        /// The names-only option is offered where whole objects can be searched.
        /// </summary>
        public SearchOptionsPanel(bool offerNamesOnly)
        {
            Dock = DockStyle.Top;
            AutoSize = true;
            FindButton = new Button { Text = "Find" };
            // Find is invoked without a null check, so a handler must be subscribed before the
            // button can be clicked.
            FindButton.Click += (sender, e) => Find.Invoke();
            Controls.Add(m_text);
            if (offerNamesOnly)
            {
                Controls.Add(m_namesOnly);
            }
            // The button is added last so it follows the options in the flow.
            Controls.AddRange(new Control[] { m_nameHash, m_exact, m_caseSensitive, m_multiTerm, m_regex, FindButton });
        }

        public event Action Find;

        public Button FindButton { get; private set; }

        public string SearchText
        {
            get { return m_text.Text; }
        }

        public SearchArguments Arguments
        {
            get
            {
                // A new SearchArguments is built on each read, so callers get the options as they
                // stand at that moment.
                return new SearchArguments
                {
                    ShouldOnlySearchNames = m_namesOnly.Checked,
                    SearchNameHash = m_nameHash.Checked,
                    ExactNameMatch = m_exact.Checked,
                    IsCaseSensitive = m_caseSensitive.Checked,
                    MultiTermSearch = m_multiTerm.Checked,
                    RegexMode = m_regex.Checked
                };
            }
        }
    }
}
