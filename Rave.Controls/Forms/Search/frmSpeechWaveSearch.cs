/*
 * Extends the wave search form with a plug-in drop-down and a Run button. The base search fills a
 * list whose items tick on click. Run matches the ticked result strings against the wave nodes in
 * the wave browser's tree and hands those nodes to the chosen speech search plug-in while a busy
 * window is shown.
 */
namespace Rave.Controls.Forms.Search
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Windows.Forms;

    using Rave.Instance;
    using Rave.Plugins.Infrastructure.Interfaces;
    using Rave.Utils.Popups;
    using Rave.WaveBrowser.Infrastructure.Nodes;
    using Rave.WaveBrowser.Infrastructure.Interfaces;
    using Rave.WaveBrowser.WaveBrowser;

    /// <summary>
    /// Finds speech waves like the wave search, and runs a speech search plug-in on the waves
    /// ticked in the results.
    /// </summary>
    public class frmSpeechWaveSearch : frmWaveSearch
    {
        private readonly ComboBox m_plugins = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };

        /// <summary>
        /// The base form is given a CheckedListBox as its results list, which OnRun relies on when
        /// it casts m_results.
        /// </summary>
        public frmSpeechWaveSearch(IWaveBrowser waveBrowser)
            : base(waveBrowser, new CheckedListBox { CheckOnClick = true })
        {
            Text = "Find Speech Waves";
            var run = new Button { Text = "Run" };
            run.Click += OnRun;
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.Add(m_plugins);
            bottom.Controls.Add(run);
            Controls.Add(bottom);
            // Each plug-in is wrapped so the drop-down shows its name; with no plug-ins nothing is
            // selected and Run returns at once.
            m_plugins.Items.AddRange(RaveInstance.PluginManager.SpeechSearchPlugins.Select(plugin => (object)new PluginItem(plugin)).ToArray());
            if (m_plugins.Items.Count > 0)
            {
                m_plugins.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Runs the chosen plug-in on the wave nodes of the ticked results.
        /// </summary>
        private void OnRun(object sender, EventArgs e)
        {
            var item = m_plugins.SelectedItem as PluginItem;
            if (item == null)
            {
                return;
            }

            // Ticked items are cast to string and compared with each wave node's upper-cased
            // object path, so a node is chosen only when its result text is exactly that
            // upper-case path.
            var paths = ((CheckedListBox)m_results).CheckedItems.Cast<string>().ToList();
            var nodes = new ArrayList(RaveDriveHelper.FlattenCollection(m_waveBrowser.GetEditorTreeView().GetNodes()).OfType<WaveNode>()
                                                     .Where(waveNode => paths.Contains(waveNode.GetObjectPath().ToUpper())).ToList());

            using (var busy = new frmBusy(false))
            {
                busy.SetStatusText("Running " + item.Plugin.GetName());
                busy.SetUnknownDuration(true);
                busy.Show(this);
                // Process runs on the UI thread; the using block disposes, and so closes, the busy
                // window once it returns.
                item.Plugin.Process(m_waveBrowser, m_waveBrowser.GetActionLog(), nodes, busy);
            }
        }

        private class PluginItem
        {
            public PluginItem(IRAVESpeechSearchPlugin plugin)
            {
                Plugin = plugin;
            }

            public IRAVESpeechSearchPlugin Plugin { get; private set; }

            public override string ToString()
            {
                return Plugin.GetName();
            }
        }
    }
}
