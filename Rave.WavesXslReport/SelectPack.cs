/*
 * Lists the distinct names of every pack in the built and pending wave lists, sorted, and returns
 * the one the user picks. The wave lists are drawn into a throwaway TreeView only so it can be
 * walked for pack nodes, and that view is disposed once the names are read.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WavesXslReport
{
    /// <summary>
    /// Asks which pack the report shows: the packs of the built and pending wave lists. Cancel
    /// leaves SelectedPack null (every pack).
    /// </summary>
    public class SelectPack : Form
    {
        private readonly ListBox m_packs;

        public SelectPack(IPendingWaveLists pendingWaveLists)
        {
            Text = "Select Pack";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 360);

            var waveTree = new TreeView();
            pendingWaveLists.ShowBuiltWaves(waveTree, null);
            pendingWaveLists.ShowPendingChanges(waveTree, null);
            var packNames = new List<string>();
            FindPacks(waveTree.Nodes, packNames);
            waveTree.Dispose();

            m_packs = new ListBox { Location = new Point(8, 8), Size = new Size(284, 308), Sorted = true };
            // A pack that appears in both the built and the pending lists is shown only once.
            m_packs.Items.AddRange(packNames.Distinct().ToArray<object>());
            m_packs.DoubleClick += (sender, e) => Choose();
            var ok = new Button { Text = "OK", Location = new Point(136, 326), Size = new Size(75, 26) };
            ok.Click += (sender, e) => Choose();
            var cancel = new Button { Text = "Cancel", Location = new Point(217, 326), Size = new Size(75, 26), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { m_packs, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The chosen pack's name, or null.
        /// </summary>
        public string SelectedPack { get; private set; }

        private void Choose()
        {
            // OK or a double-click with nothing selected does nothing, and the dialog stays open.
            // Only Cancel or closing the window leaves without a pack.
            if (m_packs.SelectedItem != null)
            {
                SelectedPack = (string)m_packs.SelectedItem;
                DialogResult = DialogResult.OK;
            }
        }

        private static void FindPacks(TreeNodeCollection nodes, List<string> packNames)
        {
            foreach (TreeNode node in nodes)
            {
                // The walk stops at a pack node and does not descend into it. Any other node is
                // searched recursively.
                var pack = node as PackNode;
                if (pack != null)
                {
                    packNames.Add(pack.GetObjectName());
                }
                else
                {
                    FindPacks(node.Nodes, packNames);
                }
            }
        }
    }
}
