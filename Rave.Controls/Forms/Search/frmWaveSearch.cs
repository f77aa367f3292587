/*
 * Searches built waves and lists the name of each result. Find passes the options panel's text and
 * arguments to a new WaveSearchProvider, and each result's Name becomes a list entry. A
 * double-click splits the selected entry into a folder path and a file name without extension, and
 * asks the wave browser's editor tree to select that node. The protected constructor takes the
 * list box from its caller; the public one creates a plain ListBox and sets the title.
 */
namespace Rave.Controls.Forms.Search
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    using Rave.Search.Model;
    using Rave.WaveBrowser.Infrastructure.Interfaces;

    /// <summary>
    /// Finds built waves by name, name hash or regular expression; double-clicking a result
    /// selects the wave in the wave browser.
    /// </summary>
    public class frmWaveSearch : Form
    {
        protected readonly IWaveBrowser m_waveBrowser;
        protected readonly SearchOptionsPanel m_options = new SearchOptionsPanel(false);
        protected readonly ListBox m_results;

        public frmWaveSearch(IWaveBrowser waveBrowser)
            : this(waveBrowser, new ListBox())
        {
            Text = "Find Waves";
        }

        protected frmWaveSearch(IWaveBrowser waveBrowser, ListBox results)
        {
            m_waveBrowser = waveBrowser;
            m_results = results;
            m_results.Dock = DockStyle.Fill;
            m_results.IntegralHeight = false;
            m_results.DoubleClick += OnResultDoubleClick;
            Size = new System.Drawing.Size(420, 480);
            Controls.Add(m_results);
            Controls.Add(m_options);
            m_options.Find += OnFind;
            // Pressing Enter anywhere in the form clicks the panel's find button, which raises
            // Find and runs OnFind.
            AcceptButton = m_options.FindButton;
        }

        private void OnFind()
        {
            // The list is cleared before the search runs, so a null result leaves it empty rather
            // than showing the previous results.
            m_results.Items.Clear();
            var results = new WaveSearchProvider().Search(m_options.SearchText, m_options.Arguments);
            if (results == null)
            {
                return;
            }
            foreach (SearchResult result in results)
            {
                m_results.Items.Add(result.Name);
            }
        }

        private void OnResultDoubleClick(object sender, EventArgs e)
        {
            var path = m_results.SelectedItem as string;
            if (path != null)
            {
                // The file name and its separator are cut off the end to get the folder path: for
                // "Sounds\Foo\bar.wav" (18 characters) the file name "bar.wav" has 7 characters,
                // so Substring(0, 10) gives "Sounds\Foo", and the node name is "bar".
                string nodePath = path.Substring(0, path.Length - Path.GetFileName(path).Length - 1);
                m_waveBrowser.GetEditorTreeView().SelectNode(nodePath, Path.GetFileNameWithoutExtension(path));
            }
        }
    }
}
