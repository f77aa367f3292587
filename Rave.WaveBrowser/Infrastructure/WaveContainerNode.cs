using System.Collections;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node that holds waves: pack, bank folder, bank or wave folder.
    /// </summary>
    public abstract class WaveContainerNode : EditorTreeNode
    {
        protected WaveContainerNode(IActionLog actionLog, string objectName, IWaveBrowser waveBrowser)
            : base(actionLog, objectName, waveBrowser)
        {
        }

        /// <summary>
        /// The wave nodes at any depth below the node, in tree order.
        /// </summary>
        public ArrayList GetChildWaveNodes()
        {
            var waveNodes = new ArrayList();
            AddWaveNodes(Nodes, waveNodes);
            return waveNodes;
        }

        private static void AddWaveNodes(TreeNodeCollection nodes, ArrayList waveNodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node is WaveNode)
                {
                    waveNodes.Add(node);
                }
                else
                {
                    AddWaveNodes(node.Nodes, waveNodes);
                }
            }
        }
    }
}
